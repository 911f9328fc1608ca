using ImageMagick;
using SelvaTro.Classes;
using SelvaTro.DataBase;
using SelvaTro.Models;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace SelvaTro.Tests
{
    public class ConvertJobsTests
    {
        public ConvertJobsTests()
        {
            TestSetup.ResetConfig();
            CouchDB.CheckInsert_Design();
        }

        private static void Convert()
        {
            new ConvertJobs((type, message) => { });
        }

        private static double[] ZoneSettings(dynamic _unit)
        {
            byte[] plain = Tools.Encipher(System.Convert.FromBase64String((string)_unit.zonesettingsx), Encoding.ASCII.GetBytes("ZONE_SETTINGS_KEY_PLACEHOLDER"));
            return Encoding.ASCII.GetString(plain).Split(',').Select(double.Parse).ToArray();
        }

        [Fact]
        public void SlicedJobBecomesAPrepressJob()
        {
            string job = SlicedJob.NewName();
            string sliced = SlicedJob.Put(job);

            Convert();

            dynamic doc = Couch.Get("inkzone-prepress/" + job);
            Assert.NotNull(doc);
            Assert.Equal("Press1", (string)doc.pressname);
            Assert.Equal(5, (int)doc.front.Count);
            dynamic cyan = doc.front[0], spot = doc.front[4];
            Assert.Equal(new double[] { 1, 0, 0, 0 }, cyan.cmyk.ToObject<double[]>());
            Assert.Equal(new double[] { 228, 0, 43 }, spot.rgb.ToObject<double[]>());
            Assert.Equal("PANTONE185C", (string)spot.code);
            double[] cyanKeys = ZoneSettings(cyan), spotKeys = ZoneSettings(spot);
            Assert.Equal(23, cyanKeys.Length);
            Assert.True(cyanKeys[20] > 0 && cyanKeys[2] == 0, string.Join(",", cyanKeys));
            Assert.True(spotKeys[2] > 0 && spotKeys[20] == 0, string.Join(",", spotKeys));

            Assert.NotNull(doc._attachments["1_front_pantone185c.png"]);
            Assert.NotNull(doc._attachments["1_back_cyan.png"]);
            using (var plate = new MagickImage(Couch.GetBytes("inkzone-prepress/" + job + "/1_front_cyan.png")))
            {
                Assert.True(plate.Width >= 745 && plate.Height >= 605);
                Assert.Equal(MagickColors.LightGray, plate.GetPixels().GetPixel(1, 1).ToColor());
                // cropped to the print start and height: (59.5 + 510) mm at 12.7 dpi, of the 600 mm sheet
                var pixels = plate.GetPixels();
                int rows = Enumerable.Range(0, (int)plate.Height).Count(y => !MagickColors.LightGray.Equals(pixels.GetPixel((int)plate.Width / 2, y).ToColor()));
                Assert.InRange(rows, 284, 286);
            }
            Assert.Contains(Items4Display.Items, i => i.name == job && i.image?.Height == 65);
            Assert.Equal("EndClient", SlicedJob.LogStatus(job));
            Assert.Null(Couch.Get(SlicedJob.CouchDbName + "/" + sliced));
        }

        [Fact]
        public void WithPrepress2TheJobHasSheetDocuments()
        {
            ConfigFile.UsePrepress = 2;
            string job = SlicedJob.NewName();
            SlicedJob.Put(job);

            Convert();

            Assert.NotNull(Couch.Get("inkzone-prepress-2/" + job));
            dynamic sheet = Couch.Get("inkzone-prepress-2/" + job + "_1");
            Assert.Equal(job, (string)sheet.job);
            Assert.NotNull(sheet._attachments["1_front.png"]);
            Assert.NotNull(sheet._attachments["1_back_pantone185c.png"]);
            Assert.Equal(2, (int)Couch.Get("inkzone-prepress-2/_design/jobs/_view/timestamps?key=\"" + job + "\"").rows.Count);
            Assert.Equal("EndClient", SlicedJob.LogStatus(job));
        }

        [Fact]
        public void SlicedJobWithoutSidesOrWorkEndsInError()
        {
            string noSides = SlicedJob.NewName(), pdfWithoutCoverageOrPreview = SlicedJob.NewName(), brokenImage = SlicedJob.NewName();
            SlicedJob.Put(noSides, false);
            SlicedJob.Put(pdfWithoutCoverageOrPreview, true, "PDF");
            string broken = SlicedJob.CouchDbName + "/" + SlicedJob.Put(brokenImage);
            Couch.Attach(broken, (string)Couch.Get(broken)._rev, "1_front_cyan.png", Encoding.ASCII.GetBytes("not a png"));

            Convert();

            Assert.Equal("EndError", SlicedJob.LogStatus(noSides));
            Assert.Equal("EndError", SlicedJob.LogStatus(pdfWithoutCoverageOrPreview));
            Assert.Equal("EndError", SlicedJob.LogStatus(brokenImage));
            Assert.Null(Couch.Get("inkzone-prepress/" + noSides));
            Assert.Null(Couch.Get("inkzone-prepress/" + pdfWithoutCoverageOrPreview));
        }

        private static string PutPreview(string _jobName, string _date, double _waitingHours)
        {
            string id = "cfg_" + _jobName + "_preview";
            Couch.Put(SlicedJob.CouchDbName + "/" + id, new
            {
                JobName = _jobName, ClientIP = "127.0.0.1", TypeDoc = "pdf4preview", LogID = "Log_" + id, SheetNumber = "1", Side = "Front",
                FilePath = "/previews/" + _jobName + ".pdf", Date = _date, WaitingTime4JobName = _waitingHours
            });
            Couch.Put(SlicedJob.CouchDbName + "/Log_" + id, new { status = "EndServer" });
            return id;
        }

        [Fact]
        public void PdfPreviewGoesOnItsJobOrWaitsOrExpires()
        {
            string job = SlicedJob.NewName(), missing = SlicedJob.NewName(), late = SlicedJob.NewName();
            Couch.Put("inkzone-prepress/" + job, new { sheetnumber = 1 });
            string now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string found = PutPreview(job, now, 1), waiting = PutPreview(missing, now, 1), expired = PutPreview(late, "20200101_000000", 1);

            Convert();

            Assert.Equal("/previews/" + job + ".pdf", (string)Couch.Get("inkzone-prepress/" + job)["1_front"]);
            Assert.Equal("EndClient", SlicedJob.LogStatus(found));
            Assert.Null(Couch.Get(SlicedJob.CouchDbName + "/" + found));

            Assert.Equal("EndError", SlicedJob.LogStatus(expired));
            Assert.Null(Couch.Get(SlicedJob.CouchDbName + "/" + expired));

            Assert.Equal("EndServer", SlicedJob.LogStatus(waiting));
            Assert.NotNull(Couch.Get(SlicedJob.CouchDbName + "/" + waiting));
        }

        [Fact]
        public void SpotColourIsFoundBySimilarName()
        {
            SlicedJob.EnsureCalibration();

            var similar = new ColorValues("Pantone 185 CV");
            var unknown = new ColorValues("Varnish");

            Assert.Equal(new[] { "228", "0", "43" }, similar.RGBColor);
            Assert.Equal(new[] { "0.00", "1.00", "0.81", "0.11" }, similar.CMYKColor);
            Assert.Equal(new[] { "254", "216", "177" }, unknown.RGBColor);
        }
    }
}
