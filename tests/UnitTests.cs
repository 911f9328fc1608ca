using ImageMagick;
using SelvaTro.Classes;
using SelvaTro.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace SelvaTro.Tests
{
    public class CoverageCalculatorTests
    {
        // 1 pixel a mm; slices of 5 px, keys of 10 px
        private static List<Slice> Slices(int _count, int _rows, Func<int, int, double> _value)
        {
            return Enumerable.Range(0, _count).Select(s => new Slice { coverage = Enumerable.Range(0, _rows).Select(r => _value(s, r)).ToList() }).ToList();
        }

        [Fact]
        public void KeyValuesAreTheMeanOfTheSlicesUnderEachKey()
        {
            var cc = new CoverageCalculator(Slices(8, 4, (s, r) => s * 10), 5, 1, 4, 10, 40, 4, 4, 0, 25.4);
            Assert.Equal(new double[] { 5, 25, 45, 65 }, cc.KeyValues);
        }

        [Fact]
        public void RowsAboveAndBelowThePrintAreaAreNotCounted()
        {
            // 10 rows, print height 6 starting 2 from the bottom: 2 rows off at each end
            var cc = new CoverageCalculator(Slices(8, 10, (s, r) => 1), 5, 1, 4, 10, 40, 10, 6, 2, 25.4);
            Assert.All(cc.KeyValues, v => Assert.Equal(0.6, v, 6));
        }

        [Fact]
        public void MoreKeysThanSlicesCentresTheSlices()
        {
            var cc = new CoverageCalculator(Slices(8, 4, (s, r) => s * 10), 5, 1, 6, 10, 40, 4, 4, 0, 25.4);
            Assert.Equal(new double[] { 0, 5, 25, 45, 65, 0 }, cc.KeyValues);
        }

        [Fact]
        public void AFailedCalculationIsLogged()
        {
            string dir = TestSetup.ResetConfig();
            ConfigFile.LogActive = true;

            // slices as wide as the keys and on their edges: no key finds a slice
            new CoverageCalculator(Slices(4, 1, (s, r) => 1), 10, 1, 4, 10, 40, 1, 1, 0, 25.4);
            ConfigFile.LogActive = false;

            Assert.StartsWith("failed:  ", File.ReadAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + "_log.txt")));
        }
    }

    public class ConfigFileTests : IDisposable
    {
        private readonly string dir = TestSetup.ResetConfig();
        private readonly string pressConnection = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/DI/InkzonePerfect8/pressconnection.xml";

        public void Dispose()
        {
            File.Delete(pressConnection);
            TestSetup.ResetConfig();
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            string ini = Path.Combine(dir, "SelvaTro.ini");
            ConfigFile.ServerIPAddress = "127.0.0.7";
            ConfigFile.PlateWidth = 800.5;
            ConfigFile.Running = false;
            ConfigFile.SaveFile();

            TestSetup.ResetConfig();
            ConfigFile.LoadFile(ini);

            Assert.Equal("127.0.0.7", ConfigFile.ServerIPAddress);
            Assert.Equal(800.5, ConfigFile.PlateWidth);
            Assert.False(ConfigFile.Running);
        }

        [Fact]
        public void MissingKeysTakeTheirDefaults()
        {
            string ini = Path.Combine(dir, "partial.ini");
            File.WriteAllText(ini, "[GENERAL]\r\nServerPort=6000\r\n");
            ConfigFile.LoadFile(ini);

            Assert.Equal("6000", ConfigFile.ServerPort);
            Assert.Equal("127.0.0.1", ConfigFile.ClientIPAddress);
            Assert.Equal(59.5, ConfigFile.StartPrintBottom);
            Assert.Equal(745, ConfigFile.PlateWidth);
            Assert.True(ConfigFile.Running);
        }

        private void LoadPressConnection(string _layout)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pressConnection));
            File.WriteAllText(pressConnection, "<PressConnection><PressName> Speedmaster </PressName><Keys>20</Keys><KeyWidth>30.5</KeyWidth>"
                + "<PrepressLayout>" + _layout + "</PrepressLayout><PlateWidth>800</PlateWidth><PlateHeight>650</PlateHeight>"
                + "<PrintHeight>480</PrintHeight><PrintStart>40.5</PrintStart><CutOffPaper>12</CutOffPaper></PressConnection>");
            ConfigFile.LoadFile(Path.Combine(dir, "SelvaTro.ini"));
        }

        [Fact]
        public void PressConnectionGivesThePress()
        {
            LoadPressConnection("plate");

            Assert.Equal("Speedmaster", ConfigFile.PressName);
            Assert.Equal(20, ConfigFile.KeysNumber);
            Assert.Equal(30.5, ConfigFile.KeyWidth);
            Assert.Equal(800, ConfigFile.PlateWidth);
            Assert.Equal(650, ConfigFile.PlateHeight);
            Assert.Equal(480, ConfigFile.PrintHeight);
            Assert.Equal(40.5, ConfigFile.StartPrintBottom);
            Assert.Equal(12, ConfigFile.CutOffPaperBottom);
        }

        [Fact]
        public void SheetLayoutMakesThePlateThePrintArea()
        {
            LoadPressConnection("sheet");

            Assert.Equal(480, ConfigFile.PlateHeight);
            Assert.Equal(610, ConfigFile.PlateWidth);
        }
    }

    public class LogFilesTests : IDisposable
    {
        private readonly string dir = TestSetup.ResetConfig();
        private readonly string today = DateTime.Now.ToString("yyyyMMdd");

        public LogFilesTests()
        {
            ConfigFile.LogActive = true;
        }

        public void Dispose()
        {
            ConfigFile.LogActive = false;
        }

        [Fact]
        public void EachLevelHasItsPrefix()
        {
            LogFiles.SaveLogFile("broken", 1);
            LogFiles.SaveLogFile("job", 2);
            LogFiles.SaveLogFile("note", 3);

            string[] lines = File.ReadAllLines(Path.Combine(dir, today + "_log.txt"));
            Assert.StartsWith("failed:  ", lines[0]);
            Assert.StartsWith("message: ", lines[1]);
            Assert.StartsWith("info:  ", lines[2]);
            Assert.EndsWith(" note", lines[2]);
        }

        [Fact]
        public void NewLogFileMovesTodaysAsideAndDropsOldOnes()
        {
            LogFiles.SaveLogFile("first run", 3);
            File.WriteAllText(Path.Combine(dir, "20000101_log.txt"), "old");

            LogFiles.CreatNewLogFile();

            string[] files = Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName).ToArray();
            Assert.DoesNotContain(today + "_log.txt", files);
            Assert.DoesNotContain("20000101_log.txt", files);
            Assert.Contains(files, f => f.StartsWith(today + "_") && f.Length > (today + "_log.txt").Length);
        }

        [Fact]
        public void DeleteAllLogsKeepsTheRecentOnes()
        {
            string old = DateTime.Now.AddDays(-3).ToString("yyyyMMdd") + "_log.txt";
            File.WriteAllText(Path.Combine(dir, old), "old");
            LogFiles.SaveLogFile("today", 3);

            LogFiles.DeleteAllLogs(1);

            Assert.False(File.Exists(Path.Combine(dir, old)));
            Assert.True(File.Exists(Path.Combine(dir, today + "_log.txt")));
        }
    }

    public class ImageAndDataTests
    {
        [Fact]
        public void SliceLinesEveryKeyAndAtTheRightEdge()
        {
            using (Bitmap white = new Bitmap(50, 20))
            {
                using (Graphics g = Graphics.FromImage(white))
                {
                    g.Clear(Color.White);
                }
                var lines = new InsertSliceLinesInPicture(white, 10);
                using (var pixels = lines.ConvertedImage.GetPixels())
                {
                    Assert.Equal(129, pixels.GetValue(10, 0)[0]);
                    Assert.Equal(129, pixels.GetValue(40, 3)[0]);
                    Assert.Equal(129, pixels.GetValue(49, 6)[0]);
                    Assert.Equal(255, pixels.GetValue(10, 1)[0]);
                    Assert.Equal(255, pixels.GetValue(5, 0)[0]);
                }
            }
        }

        [Fact]
        public void ZipGivesBackItsText()
        {
            byte[] zip = MyZip.Create("sides", "{\"Front\":null}");
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                Assert.Equal("{\"Front\":null}", MyZip.Open(archive, "sides"));
                Assert.Equal("", MyZip.Open(archive, "missing"));
            }
        }

        [Fact]
        public void LicenceRecordDecodesToItsFields()
        {
            DateTime until = new DateTime(2027, 5, 1), creation = new DateTime(2025, 1, 2);
            string record = Tools.dngL(9, 1234, until, creation, "Permanent license", 3);

            int server = 0, valid = 0, dongle = 0, installation = 0;
            DateTime u = DateTime.MinValue, c = DateTime.MinValue, written = DateTime.MinValue;
            string message = "";
            Tools.dngL(record, ref server, ref valid, ref dongle, ref u, ref c, ref written, ref message, ref installation);

            Assert.Equal(new object[] { 9, 1234, until, creation, "Permanent license", 3 }, new object[] { valid, dongle, u, c, message, installation });
            Assert.True((DateTime.Now - written).TotalMinutes < 1);
            Assert.True(server % 2 != 0, "a record the client wrote must not pass for the server's");
        }
    }
}
