/*
 * Checks that sample keys of four resource classes (program, objects, executors and telrara)
 * resolve to non-blank text, including one key read by name through ResourceManager.
 */
using Xunit;

namespace zennoren.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void SampleKeysOfEachResourceClassResolveToText()
        {
            var texts = new[]
            {
                zennoren.Properties.Resources.DeletingObjectHeader,
                zennoren.Properties.Resources.BDCloseButton,
                zennoren.Properties.Resources.muM3,
                string.Format(zennoren.Properties.Resources.ZonesNotSeparatedError, "A", "B"),
                zennoren.Objects.Properties.Resources.BoilingPoint,
                zennoren.Objects.Properties.Resources.WindDirection,
                zennoren.Executors.Properties.Resources.CalculatingProgress,
                zennoren.Executors.Properties.Resources.Intro,
                telrara.Properties.Resources.Model3D,
                telrara.Properties.Resources.muKgPerM3,
                telrara.Properties.Resources.ResourceManager.GetString("AddCistern"),
            };
            Assert.All(texts, text => Assert.False(string.IsNullOrWhiteSpace(text)));
            // ZonesNotSeparatedError is a format string, so its result must contain the
            // substituted "A".
            Assert.Contains("A", texts[3]);
            // The unit text muM3 is expected as plain "m3".
            Assert.Equal("m3", texts[2]);
        }
    }
}
