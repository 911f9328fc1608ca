using ImageMagick;
using Newtonsoft.Json;
using SelvaTro.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SelvaTro.Tests
{
    /// <summary>
    /// what the slicing server (not rebuilt) writes into its inkzone_sliced_jobs for one job
    /// </summary>
    internal static class SlicedJob
    {
        internal const string Spot = "PANTONE 185 C";
        internal static readonly string[] Inks = { "Cyan", "Magenta", "Yellow", "Black", Spot };
        // 760 x 600 mm at 12.7 dpi: 380 x 300 pixels; the process inks cover the right half, the spot the left half
        private const int width = 380, height = 300;

        internal static void EnsureCalibration()
        {
            if (Couch.Get("inkzone-calibration-curves/pantone185c") == null)
            {
                Couch.Put("inkzone-calibration-curves/pantone185c", new { color = Spot, rgb = new[] { 228, 0, 43 } });
            }
        }

        internal static byte[] Png(int _inkFrom, int _inkWidth)
        {
            using (var image = new MagickImage(MagickColors.White, width, height))
            {
                if (_inkWidth > 0)
                {
                    using (var ink = new MagickImage(MagickColors.Black, (uint)_inkWidth, height))
                    {
                        image.Composite(ink, _inkFrom, 0);
                    }
                }
                return image.ToByteArray(MagickFormat.Png);
            }
        }

        private static object Separation(string _ink)
        {
            bool spot = _ink == Spot;
            var slices = Enumerable.Range(0, 38).Select(s => new { coverage = Enumerable.Repeat((s < 19) == spot ? 50.0 : 0.0, 30).ToList() });
            return new
            {
                Name = _ink, DPI = 12.7, Keys = new List<double>(), ImageWidth = 760, ImageHeight = 600, ImageResolutionWidth = 12.7,
                ImageResolutionHeight = 12.7, SlicePixelWidth = 10, SlicePixelDivision = 10, Slices = slices
            };
        }

        /// <summary>
        /// puts a job doc for this client, its attachments and its EndServer log; returns the sliced doc id
        /// </summary>
        internal static string Put(string _jobName, bool _withSides = true, string _inputType = "TIFF")
        {
            EnsureCalibration();
            string id = "cfg" + _jobName + "_" + _jobName;
            string rev = Couch.Put(CouchDbName + "/" + id, new
            {
                JobName = _jobName, ClientIP = "127.0.0.1", TypeDoc = "job", LogID = "Log_" + _jobName, InputType = _inputType,
                Config = new { calculate_coverage = _inputType != "PDF", pdf4preview = false, input_format = _inputType },
                SheetNumber = "1", Side = "front", Date = DateTime.Now.ToString("yyyyMMdd_HHmmss"), Customer = "Press1",
                PSExtentWidth = 760, PSExtentHeight = 600
            });
            if (_withSides)
            {
                var side = new { separations = Inks.Select(Separation).ToList() };
                rev = Couch.Attach(CouchDbName + "/" + id, rev, "sides.zip", MyZip.Create("sides", JsonConvert.SerializeObject(new { Front = side, Back = side })), "application/zip");
            }
            foreach (string sideName in new[] { "front", "back" })
            {
                foreach (string ink in Inks)
                {
                    rev = Couch.Attach(CouchDbName + "/" + id, rev, "1_" + sideName + "_" + Tools.GetCode(ink) + ".png", ink == Spot ? Png(0, width / 2) : Png(width / 2, width / 2));
                }
                rev = Couch.Attach(CouchDbName + "/" + id, rev, "1_" + sideName + ".png", Png(0, 0));
            }
            Couch.Put(CouchDbName + "/Log_" + _jobName, new { status = "EndServer" });
            return id;
        }

        internal const string CouchDbName = "inkzone_sliced_jobs";

        internal static string LogStatus(string _jobName)
        {
            return (string)Couch.Get(CouchDbName + "/Log_" + _jobName)?.status;
        }

        internal static string NewName()
        {
            return "job" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>
        /// waits for a condition that another thread brings about
        /// </summary>
        internal static bool WaitFor(Func<bool> _condition, int _seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(_seconds);
            while (!_condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(250);
            }
            return true;
        }
    }
}
