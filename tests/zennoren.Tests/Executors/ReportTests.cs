/*
 * Tests report output through executor queries. The title-page tests fill and save the Report
 * settings buffer, ask CREATE_REPORT_TITLEPAGE for a .docx at a temporary path, and read
 * word/document.xml out of the zip. They check that the entered values appear, that the field name
 * does not, and that an ampersand still yields well-formed XML. The preview test builds and
 * evaluates an event tree, asks CREATE_REPORT_PREVIEW for HTML of one event, and checks the
 * probability it shows and that the LaTeX file is gone afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using telrara.Buses;
using telrara.Info;
using zennoren.BaseClasses;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Info;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class ReportTests
    {
        [Fact]
        public void TheTitlePageCarriesTheValuesEnteredInTheReportSettings()
        {
            var m = new ExecutorsModel();
            ParameterBus.setParameter("ProjectFileName", string.Empty); // a new project, not saved yet
            // The buffer of the Report settings dialog, as its boxes set it and its button saves it.
            var settings = new ConfigBusBuffer();
            settings.initialize();
            settings.StoredInProject.FactoryName = "Нефтебаза Северная";
            settings.Report.ReportApproveName = "П.С. Орлов";
            settings.Report.ReportCity = "Тверь, 2031";
            // The settings object is not passed with the query, so the values must be saved first
            // for the executor to find them.
            settings.Save();
            // A GUID file name keeps repeated runs from sharing a file; the file is deleted once
            // read.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CREATE_REPORT_TITLEPAGE), "FileName", file);

            string xml;
            // A .docx is a zip archive whose body text sits in the word/document.xml entry.
            using (var docx = ZipFile.OpenRead(file))
            using (var reader = new StreamReader(docx.GetEntry("word/document.xml").Open()))
                xml = reader.ReadToEnd();
            File.Delete(file);
            Assert.Contains("Нефтебаза Северная", xml);
            Assert.Contains("П.С. Орлов", xml);
            // Matching the closing w:t tag checks that the city value is written whole, up to the
            // end of its text run.
            Assert.Contains("Тверь, 2031</w:t>", xml);
            Assert.DoesNotContain("FactoryName", xml);
        }

        [Fact]
        public void ATitlePageValueWithAnAmpersandLeavesTheDocumentReadable()
        {
            var m = new ExecutorsModel();
            ParameterBus.setParameter("ProjectFileName", string.Empty);
            var settings = new ConfigBusBuffer();
            settings.initialize();
            settings.StoredInProject.FactoryName = "Нефть & Газ";
            settings.Save();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CREATE_REPORT_TITLEPAGE), "FileName", file);

            // XmlDocument.Load throws on an unescaped ampersand, so reaching the assertion shows
            // the XML is well formed, and InnerText gives the ampersand back decoded.
            var xml = new System.Xml.XmlDocument();
            using (var docx = ZipFile.OpenRead(file))
            using (var stream = docx.GetEntry("word/document.xml").Open())
                xml.Load(stream);
            File.Delete(file);
            Assert.Contains("Нефть & Газ", xml.InnerText);
        }

        [Fact]
        public void ThePreviewOfAnEventIsHtmlHoldingItsProbability()
        {
            var m = new ExecutorsModel();
            var tank = m.add<zennoren.Objects.IObjectWithSetSubstance>("CTankFixedCoverLiquid", m.manager<zennoren.BaseClasses.Apparates.IApparatesManager>());
            tank.CreateDefaultSubstance();
            var incident = m.add("CDepressurizationIncident", tank);
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.ADDINCIDENTEVENTSTREE), "Incident", incident);
            // This query fills in the probabilities, which stay zero before it.
            ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE), "CurrentObject", incident);
            // The first event under the root branching of the incident's tree.
            var fire = incident.getChildCast<ITreeElement>().getChildsCast<ITreeEvent>().First();
            // GetTempFileName creates both files empty; the final check shows the LaTeX file no
            // longer exists after the executor writes the HTML.
            var html = Path.GetTempFileName();
            var latex = Path.GetTempFileName();

            var query = ExecutorsModel.send(ExecutorsModel.code(ZennoRenQueryCode.CREATE_REPORT_PREVIEW),
                "ReportingObject", fire, "LatexFileName", latex, "HtmlFileName", html);

            Assert.Equal(ResultCode.SUCCESS, query.ResultCode);
            var text = File.ReadAllText(html);
            Assert.Contains("<html", text);
            Assert.Contains("Условная вероятность", text);
            // P is formatted with up to six decimals and a dot separator, whatever the current
            // culture.
            Assert.Contains(fire.P.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture), text);
            Assert.False(File.Exists(latex));
            File.Delete(html);
        }
    }
}
