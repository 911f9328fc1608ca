using ImageMagick;
using SelvaTro.Classes;
using SelvaTro.Classes.CommandsDB;
using SelvaTro.Classes.Rebuid;
using SelvaTro.DataBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace SelvaTro.Tests
{
    public class CommandsDBTests : IDisposable
    {
        private IDisposable commands;

        public CommandsDBTests()
        {
            TestSetup.ResetConfig();
            CouchDB.CheckInsert_Design();
        }

        public void Dispose()
        {
            // the command thread never ends by itself
            commands?.Dispose();
        }

        private static List<dynamic> Answers(string _job)
        {
            dynamic all = Couch.Get("inkzone-commands/_all_docs?include_docs=true");
            return ((IEnumerable<dynamic>)all.rows).Select(r => r.doc).Where(d => ((string)d._id).StartsWith("IZLoop_") && (string)d.job_name == _job).ToList();
        }

        /// <summary>
        /// a RebuildImage command from the Inkzone front end, answered by SelvaTro on the server
        /// </summary>
        private string Rebuild(string _job, int _prepress)
        {
            commands = new CommandsDB();
            Thread.Sleep(2000);
            string id = "Inkzone_" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "_RebuildImage";
            Couch.Put("inkzone-commands/" + id, new { app = "ValneRio", job_name = _job, prepress = _prepress });
            Assert.True(SlicedJob.WaitFor(() => Answers(_job).Count > 0), "no answer to " + id);
            return (string)Answers(_job)[0].status;
        }

        private static string ConvertedJob(int _prepress)
        {
            ConfigFile.UsePrepress = _prepress;
            string job = SlicedJob.NewName();
            SlicedJob.Put(job);
            new ConvertJobs((type, message) => { });
            return job;
        }

        private static string[] Digests(string _doc)
        {
            dynamic doc = Couch.Get(_doc);
            return new[] { (string)doc._attachments["1_front.png"].digest, (string)doc._attachments["1_back.png"].digest };
        }

        // the spot (a warm colour) covers the left half, the process inks the right half
        private static void AssertSpotVisible(string _image)
        {
            using (var image = new MagickImage(Couch.GetBytes(_image)))
            {
                image.ColorSpace = ColorSpace.sRGB;
                var pixels = image.GetPixels().ToArray();
                int channels = (int)image.ChannelCount, warm = 0;
                for (int i = 0; i + 2 < pixels.Length; i += channels)
                {
                    if (pixels[i] - pixels[i + 2] > 40)
                    {
                        warm++;
                    }
                }
                Assert.True(warm > 1000, _image + ": " + warm + " spot pixels");
            }
        }

        [Fact]
        public void RebuildForPrepressReplacesBothPreviews()
        {
            string job = ConvertedJob(1);
            string[] before = Digests("inkzone-prepress/" + job);

            Assert.Equal("ok", Rebuild(job, 1));

            string[] after = Digests("inkzone-prepress/" + job);
            Assert.NotEqual(before[0], after[0]);
            Assert.NotEqual(before[1], after[1]);
            AssertSpotVisible("inkzone-prepress/" + job + "/1_front.png");
            AssertSpotVisible("inkzone-prepress/" + job + "/1_back.png");
        }

        [Fact]
        public void RebuildForPrepress2ReplacesBothPreviewsOfTheSheet()
        {
            string job = ConvertedJob(2);
            string sheet = "inkzone-prepress-2/" + job + "_1";
            string[] before = Digests(sheet);

            Assert.Equal("ok", Rebuild(job, 2));

            string[] after = Digests(sheet);
            Assert.NotEqual(before[0], after[0]);
            Assert.NotEqual(before[1], after[1]);
            AssertSpotVisible(sheet + "/1_front.png");
            AssertSpotVisible(sheet + "/1_back.png");
        }

        // no cyan and black ink on the right half of pages 1, 2 and 10: page 10 keeps its number, the ink stays black on white
        private static void AssertPagesByNumberInBlack(string _page1, string _page10)
        {
            Assert.NotNull(Couch.Get(_page10)._attachments["10_front.png"]);
            using (var image = new MagickImage(Couch.GetBytes(_page1 + "/1_front.png")))
            {
                image.ColorSpace = ColorSpace.sRGB;
                var pixels = image.GetPixels();
                var ink = pixels.GetPixel(300, 150).ToColor();
                var paper = pixels.GetPixel(50, 150).ToColor();
                Assert.True(ink.R < 80 && ink.G < 80 && paper.G > 200, "ink " + ink + ", paper " + paper);
            }
        }

        [Fact]
        public void RebuildPlacesPagesByNumberAndInksInTheirChannels()
        {
            string job = SlicedJob.NewName(), doc = "inkzone-prepress/" + job;
            string rev = Couch.Put(doc, new { sheetnumber = 1 });
            foreach (int page in new[] { 1, 2, 10 })
            {
                rev = Couch.Attach(doc, rev, page + "_front_cyan.png", SlicedJob.Png(0, 0));
                rev = Couch.Attach(doc, rev, page + "_front_black.png", SlicedJob.Png(190, 190));
            }

            using (var rebuild = new RebuidComposition(job))
            {
                Assert.Equal("", rebuild.Error);
            }
            AssertPagesByNumberInBlack(doc, doc);
        }

        [Fact]
        public void RebuildForPrepress2PlacesSheetsByNumberAndInksInTheirChannels()
        {
            string job = SlicedJob.NewName(), doc = "inkzone-prepress-2/" + job;
            Couch.Put(doc, new { sheetnumber = 1 });
            foreach (int page in new[] { 1, 2, 10 })
            {
                string rev = Couch.Attach(doc + "_" + page, Couch.Put(doc + "_" + page, new { job }), page + "_front_cyan.png", SlicedJob.Png(0, 0));
                Couch.Attach(doc + "_" + page, rev, page + "_front_black.png", SlicedJob.Png(190, 190));
            }

            using (var rebuild = new RebuidComposition2(job))
            {
                Assert.Equal("", rebuild.Error);
            }
            AssertPagesByNumberInBlack(doc + "_1", doc + "_10");
        }

        [Fact]
        public void RebuildOfAMissingJobAnswersNotOkOnce()
        {
            string job = SlicedJob.NewName();

            Assert.Equal("notok", Rebuild(job, 1));

            Thread.Sleep(3000);
            Assert.Single(Answers(job));
        }
    }
}
