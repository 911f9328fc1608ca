/*
 * Holds one plate-processing job document as it maps to and from JSON: job metadata, curve data,
 * sheet and size values, and the Front and Back sides. The computed properties read the first
 * separation of Front, fall back to Back when Front has none, and return a fixed default when
 * neither side has any. Json.NET serializes these get-only values along with the stored fields.
 * Dispose releases both sides when they are present.
 */
using SelvaTro.Models;
using SelvaTro.Models.FromServer;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelvaTro.Classes
{
    internal class PPF
    {
        public string _id { get; set; }
        public string _rev { get; set; }
        public dynamic _attachments { get; set; }
        public string LogID { get; set; }
        public string FileName { get; set; }
        public string InputType { get; set; }
        public List<double> TransferPlateCurveData { get; set; }
        public List<double> TransferFilmCurveData { get; set; }
        public string JobName { get; set; }
        public string JobCode { get; set; }
        public string Customer { get; set; }
        public string Artist { get; set; }
        public string Copyright { get; set; }
        public string CreationTime { get; set; }
        public string SheetLay { get; set; }
        public double PSExtentWidth { get; set; }
        public double PSExtentHeight { get; set; }
        public double AdmPlateWidth { get; set; }
        public double AdmPlateHeight { get; set; }
        public List<string> SeparationNames { get; set; } //With *.idpp4 it could have Plate Letter
        public string SheetName { get; set; }
        public string SheetNumber { get; set; }
        public string Side { get; set; }
        public Side Front { get; set; }
        public Side Back { get; set; }
        /// <summary>
        /// Counts separations on both sides, e.g. 4 on Front and 4 on Back gives 8; a missing side
        /// or list adds nothing.
        /// </summary>
        public int Units
        {
            get
            {
                int ret = 0;
                if (Front != null)
                {
                    if (Front.separations != null) ret = ret + Front.separations.Count;
                }
                if (Back != null)
                {
                    if (Back.separations != null) ret = ret + Back.separations.Count;
                }
                return ret;
            }
        }
        /// <summary>
        /// Number of Perfector
        /// </summary>
        public int Perfector
        {
            // Counts only Front separations, so the example above gives 4; Back is ignored.
            get
            {
                int ret = 0;
                if (Front != null)
                {
                    if (Front.separations != null) ret = Front.separations.Count;
                }
                return ret;
            }
        }
        public double FirstDPI
        {
            get
            {
                if (Front?.separations?.Count > 0) return Front.separations[0].DPI;
                if (Back?.separations?.Count > 0) return Back.separations[0].DPI;
                // 50 is the fallback when neither side has any separations.
                return 50;
            }
        }
        public int Keys
        {
            get
            {
                // Takes the key count of the first available separation, and 0 when there is none.
                if (Front?.separations?.Count > 0) return Front.separations[0].Keys.Count;
                if (Back?.separations?.Count > 0) return Back.separations[0].Keys.Count;
                return 0;
            }
        }
        public List<int> resolution
        {
            get
            {
                // Returns [width, height] from the first available separation, or an empty list
                // rather than null when there is none, so callers must check Count before
                // indexing.
                if (Front?.separations?.Count > 0) return new List<int> { Front.separations[0].ImageResolutionWidth.ToInt(), Front.separations[0].ImageResolutionHeight.ToInt() };
                if (Back?.separations?.Count > 0) return new List<int> { Back.separations[0].ImageResolutionWidth.ToInt(), Back.separations[0].ImageResolutionHeight.ToInt() };
                return new List<int>();
            }
        }
        public List<int> size
        {
            get
            {
                // Same fallback order as resolution, but for image width and height.
                if (Front?.separations?.Count > 0) return new List<int> { Front.separations[0].ImageWidth.ToInt(), Front.separations[0].ImageHeight.ToInt() };
                if (Back?.separations?.Count > 0) return new List<int> { Back.separations[0].ImageWidth.ToInt(), Back.separations[0].ImageHeight.ToInt() };
                return new List<int>();
            }
        }
        /// <summary>
        /// JsonIgnore keeps these three out of JSON, so they hold runtime-set values only and are
        /// lost on serialization.
        /// </summary>
        [JsonIgnore]
        public int OriginalImageWidth4Plate { get; set; }
        [JsonIgnore]
        public int OriginalImageHeight4Plate { get; set; }
        [JsonIgnore]
        public int OriginalImageKeyWidth { get; set; }
        public double FirstSliceDivision
        {
            get
            {
                if (Front?.separations?.Count > 0) return Front.separations[0].SlicePixelDivision;
                if (Back?.separations?.Count > 0) return Back.separations[0].SlicePixelDivision;
                // A division of 1 is the fallback when no separation exists.
                return 1;
            }
        }
        public string Date { get; set; }
        public Config Config { get; set; }
        public string SchemeName { get; set; }
        public string SchemeFormat { get; set; }
        public string Pdf4PreviewPath { get; set; }
        /// <summary>
        /// Releases Front and Back through their own Dispose and skips a side that is null.
        /// </summary>
        public void Dispose()
        {
            Front?.Dispose();
            Back?.Dispose();
        }
    }
}
