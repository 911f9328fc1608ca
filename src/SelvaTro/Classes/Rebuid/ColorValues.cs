/*
 * ColorValues turns a color name into matching CMYK and RGB string arrays. The four process color
 * names get fixed values. Any other name is normalized and compared against spot-color rows loaded
 * from CouchDB using a Levenshtein-based similarity score. The closest row's RGB triple fills
 * RGBColor and is converted by a simple formula into CMYKColor. Any exception leaves the preset
 * defaults in place.
 */
using ColorMine.ColorSpaces;
using SelvaTro.DataBase;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaTro.Classes.Rebuid
{
    class ColorValues
    {
        public string[] CMYKColor { get; private set; }
        public string[] RGBColor { get; private set; }

        public ColorValues(string currColor)
        {
            string upperColor = currColor.ToUpper();
            // The comparison uses the uppercased copy, so it ignores case. Only these four names
            // reach the switch, and each gets a fixed CMYK/RGB pair.
            if (upperColor.Equals("CYAN") || upperColor.Equals("MAGENTA") || upperColor.Equals("YELLOW") || upperColor.Equals("BLACK"))
            {
                switch (upperColor)
                {
                    case "CYAN":
                        CMYKColor = new string[] { "1", "0", "0", "0" };
                        RGBColor = new string[] { "0", "255", "255" };
                        break;
                    case "MAGENTA":
                        CMYKColor = new string[] { "0", "1", "0", "0" };
                        RGBColor = new string[] { "255", "0", "255" };
                        break;
                    case "YELLOW":
                        CMYKColor = new string[] { "0", "0", "1", "0" };
                        RGBColor = new string[] { "255", "255", "0" };
                        break;
                    case "BLACK":
                        CMYKColor = new string[] { "0", "0", "0", "1" };
                        RGBColor = new string[] { "0", "0", "0" };
                        break;
                    default:

                        break;
                }
            }
            else
            {
                // These defaults are set before the lookup, so they remain if loading, matching or
                // the length check fails.
                CMYKColor = new string[] { "0", "0", "0", "0" };
                RGBColor = new string[] { "254", "216", "177" };
                try
                {
                    //Read values RGB
                    stTargets Rgbs = JsonConvert.DeserializeObject<stTargets>(CouchDB.GetJson_AllSpots4RGB(CouchDB.enumTypeConnection.Client));
                    //Check value

                    currColor = RemoveEndStringTillNumber(currColor.Replace(" ", "").ToUpper());
                    // The row whose key scores highest against the normalized name wins.
                    // OrderByDescending is stable, so among tied rows the earliest one is kept. An
                    // empty rows list makes First throw, which the catch absorbs.
                    stTarget res = Rgbs.rows.OrderByDescending(x => CalculateSimilarity(x.key, currColor)).First();
                    // Only rows with exactly three RGB components are applied.
                    if (res.value.Length == 3)
                    {
                        //Bỏ màu nền trắng
                        if (res.value[0] != 255 || res.value[1] != 255 || res.value[2] != 255)
                        {
                            RGBColor[0] = res.value[0].ToString();
                            RGBColor[1] = res.value[1].ToString();
                            RGBColor[2] = res.value[2].ToString();
                        }
                        // CMYK is computed even for pure white, giving all "0.00", while RGBColor
                        // keeps its default.
                        CMYKColor = ConvertSimpleRGB2CMYK(res.value);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Scans from the end for the last digit that is not the final character and cuts the
        /// string one character after it. "PANTONE186CV" gives "PANTONE186C". "ABC12" is kept
        /// whole, and text without digits comes back unchanged.
        /// </summary>
        private string RemoveEndStringTillNumber(string value)
        {
            for (int i = value.Length - 1; i >= 0; i--)
            {
                if (Char.IsDigit(value[i]) && i < (value.Length - 1))
                {
                    return value.Substring(0, i + 2);
                }
            }
            return value;
        }
        /// <summary>
        /// Null or empty inputs return 0, and identical strings return their length.
        /// CalculateSimilarity handles these cases before calling, so from there only the matrix
        /// path runs.
        /// </summary>
        private int ComputeLevenshteinDistance(string source, string target)
        {
            if ((source == null) || (target == null)) return 0;
            if ((source.Length == 0) || (target.Length == 0)) return 0;
            if (source == target) return source.Length;

            int sourceWordCount = source.Length;
            int targetWordCount = target.Length;

            // Step 1
            if (sourceWordCount == 0)
                return targetWordCount;

            if (targetWordCount == 0)
                return sourceWordCount;

            // distance[i, j] is the edit count between the first i characters of source and the
            // first j characters of target.
            int[,] distance = new int[sourceWordCount + 1, targetWordCount + 1];

            // Step 2
            for (int i = 0; i <= sourceWordCount; distance[i, 0] = i++) ;
            // The first row and column hold the cost of building a prefix purely by insertions or
            // deletions.
            for (int j = 0; j <= targetWordCount; distance[0, j] = j++) ;

            for (int i = 1; i <= sourceWordCount; i++)
            {
                // Each cell takes the cheapest of a deletion, an insertion, or a substitution that
                // is free when the characters are equal.
                for (int j = 1; j <= targetWordCount; j++)
                {
                    // Step 3
                    int cost = (target[j - 1] == source[i - 1]) ? 0 : 1;

                    // Step 4
                    distance[i, j] = Math.Min(Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1), distance[i - 1, j - 1] + cost);
                }
            }

            return distance[sourceWordCount, targetWordCount];
        }
        private double CalculateSimilarity(string source, string target)
        {
            if ((source == null) || (target == null)) return 0.0;
            if ((source.Length == 0) || (target.Length == 0)) return 0.0;
            if (source == target) return 1.0;

            int stepsToSame = ComputeLevenshteinDistance(source, target);
            // The distance is normalized by the longer length, so the result ranges from 0 to 1.
            // "KITTEN" versus "SITTING" has distance 3 and length 7, which gives about 0.571.
            return (1.0 - ((double)stepsToSame / (double)Math.Max(source.Length, target.Length)));
        }
        private string[] ConvertSimpleRGB2CMYK(int[] _rgb)
        {
            byte r = (byte)_rgb[0];// value of Red is 0 to 255 
            byte g = (byte)_rgb[1];// value of Green is 0 to 255 
            byte b = (byte)_rgb[2];// value of Blue is 0 to 255 

            // Key is 1 minus the brightest channel fraction. RGB (255,128,0) gives Key 0, so CMYK
            // is "0.00","0.50","1.00","0.00".
            double Key = Math.Min(1 - r / 255d, Math.Min(1 - g / 255d, 1 - b / 255d));
            double Cyan = (1 - r / 255d - Key) / (1 - Key);
            double Magenta = (1 - g / 255d - Key) / (1 - Key);
            double Yellow = (1 - b / 255d - Key) / (1 - Key);

            // Formatting uses the current culture, so the decimal separator can vary.
            return new string[] { Cyan.ToString("0.00"), Magenta.ToString("0.00"), Yellow.ToString("0.00"), Key.ToString("0.00") };
        }
        /// <summary>
        /// Uses the ColorMine library's Rgb-to-Cmyk conversion instead of the hand formula,
        /// rounding each component to two places without fixed formatting.
        /// </summary>
        private string[] ConvertRGBArrayToCMYK(int[] RGBColor)
        {
            var Rgb = new Rgb() { R = RGBColor[0], G = RGBColor[1], B = RGBColor[2] };
            var Cmyk = Rgb.To<Cmyk>();

            String C = Math.Round(Cmyk.C, 2).ToString();
            String M = Math.Round(Cmyk.M, 2).ToString();
            String Y = Math.Round(Cmyk.Y, 2).ToString();
            String K = Math.Round(Cmyk.K, 2).ToString();

            return new string[] { C, M, Y, K };
        }

        /// <summary>
        /// Mirrors the shape of the deserialized spot list; only rows is read.
        /// </summary>
        private struct stTargets
        {
            public int total_rows;
            public int offset;
            public List<stTarget> rows;
        }
        /// <summary>
        /// key is the color name compared with the input, and value is its RGB triple.
        /// </summary>
        private struct stTarget
        {
            public string id;
            public string key;
            public int[] value;
        }
        private struct stValue
        {
            public string _id;
            public string color;
            public string color_id;
            public string color_type;
            public string hex;
            public int[] rgb;
        }

    }
}
