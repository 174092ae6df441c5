using System.IO;
using GarneVan;
using Xunit;

namespace Tests
{
    public class DongleInfoTests
    {
        static DongleInfo sample()
        {
            DongleInfo info = new DongleInfo();
            info.DongleSerial = "1A2B3C4D";
            info.ActivatedModules.Add(DongleModule.getDongleModul(20, "Nesting", true));
            return info;
        }

        [Fact]
        public void SaveThenLoadGivesSerialAndModules()
        {
            string file = Path.GetTempFileName();
            sample().Save(file);
            DongleInfo loaded = DongleInfo.Load(file);
            Assert.Equal("1A2B3C4D", loaded.DongleSerial);
            Assert.Equal(20, loaded.ActivatedModules[0].Id);
            Assert.Equal("Nesting", loaded.ActivatedModules[0].Name);
            Assert.True(loaded.ActivatedModules[0].Active);
            // Save must not leave the module name readable, so the raw file text is checked as
            // well.
            Assert.DoesNotContain("Nesting", File.ReadAllText(file));
        }

        [Fact]
        public void LoadRefusesPlainAndMissingFiles()
        {
            string file = Path.GetTempFileName();
            sample().SaveForDongleTool(file);
            // Load gives null, not an exception, for a file in the dongle tool's format and for a
            // missing file.
            Assert.Null(DongleInfo.Load(file));
            Assert.Null(DongleInfo.Load(file + ".missing"));
        }

        [Fact]
        public void SaveForDongleToolThenLoadFromDongleToolRoundTrips()
        {
            string file = Path.GetTempFileName();
            sample().SaveForDongleTool(file);
            DongleInfo loaded = DongleInfo.LoadFromDongleTool(file);
            Assert.Equal("1A2B3C4D", loaded.DongleSerial);
            Assert.Equal("Nesting", loaded.ActivatedModules[0].Name);
            // Overwriting the same file with Save makes LoadFromDongleTool give null, so neither
            // loader accepts the other's format.
            sample().Save(file);
            Assert.Null(DongleInfo.LoadFromDongleTool(file));
        }
    }
}
