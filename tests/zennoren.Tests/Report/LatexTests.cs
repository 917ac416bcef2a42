/*
 * Checks the report side of the program. CLatexDocument writes LaTeX into the StringBuilder it
 * hands out, with sections and tables closed by their using blocks. CLatexExtentions.Str formats a
 * property for the report, while a project file round trip keeps the full value. Utils.Qd turns a
 * probit into a probability.
 */
using System.Text;
using LaTeX;
using Xunit;

namespace zennoren.Tests.Report
{
    public class LatexTests
    {
        [Fact]
        public void ADocumentWithASectionATableAndAnEquationRendersToText()
        {
            StringBuilder latex;
            // The text is read only after the outer using has ended, once disposal has written
            // \end{document}.
            using (var document = new CLatexDocument(out latex))
            {
                using (document.NewSection("Tank"))
                {
                    using (var table = document.NewTable("Results", 0.5, 0.5))
                    {
                        table.AddRow("Parameter", "Value");
                        table.AddRow("Volume", "50");
                    }
                    document.AddEquation("Q = 1");
                }
            }
            var text = latex.ToString();
            Assert.Contains(@"\section{Tank}", text);
            Assert.Contains(@"Volume & 50 \\", text);
            Assert.Contains("Q = 1", text);
            Assert.EndsWith(@"\end{document}" + System.Environment.NewLine, text);
        }

        [Fact]
        public void TheReportShowsAPropertyInItsFormatAndTheProjectFileKeepsItExactly()
        {
            var m = new zennoren.Tests.Executors.ExecutorsModel();
            ((zennoren.BaseClasses.IClimate)m.Factory).Tmean = 12.3456;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under ru-RU the decimal comma is written as {,} for LaTeX, and 12.3456 is shown as
            // 12{,}3.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                Assert.Equal("12{,}3", zennoren.BaseClasses.LaTeX.CLatexExtentions.Str(m.Factory, "Tmean"));
            }
            finally
            {
                // Restores the thread's culture so that later tests run under the culture they
                // started with.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".zrp");
            m.Model.saveProject(file);
            m.Model.openProject(file);
            Assert.Equal(12.3456, m.Model.getFirstObject<zennoren.BaseClasses.IClimate>().Tmean);
        }

        [Fact]
        public void TheProbitIsTurnedIntoAProbability()
        {
            // The expected values follow the normal distribution of probit minus 5: Qd(5) is 0.5,
            // Qd(6) is about 0.841345, and Qd(-3) lies far down in the tail.
            Assert.Equal(0.5, Utils.Qd(5), 6);
            Assert.Equal(0.841345, Utils.Qd(6), 5);
            Assert.True(Utils.Qd(-3) < 1e-6);
        }
    }
}
