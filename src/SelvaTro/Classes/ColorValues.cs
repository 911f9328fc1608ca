using ColorMine.ColorSpaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaTro.Classes
{
    /// <summary>
    /// The class convert color name so that is RGB and CYMK values.
    /// </summary>
    internal class ColorValues
    {
        /// <summary>
        /// Color contain values from 0 to 1. 1 mean that color from main profile is 100% and others colors of the same position is 0.
        /// </summary>
        public string[] CMYKColor { get; private set; }

        /// <summary>
        /// RGB color contains values from 0 to 255. This is values for convert client color to original RGB values. Ths some of this values from DB and on static defined values.
        /// </summary>
        public string[] RGBColor { get; private set; }

        public ColorValues(string currColor)
        {
            string checkColorAsStatic = currColor.ToUpper();
            if (checkColorAsStatic.Equals("CYAN") ||
                checkColorAsStatic.Equals("MAGENTA") ||
                checkColorAsStatic.Equals("YELLOW") ||
                checkColorAsStatic.Equals("BLACK"))
            {
                switch (checkColorAsStatic)
                {
                    case "CYAN":
                        CMYKColor = new[] { "1", "0", "0", "0" };
                        RGBColor = new[] { "0", "152", "219" };
                        return;

                    case "MAGENTA":
                        CMYKColor = new[] { "0", "1", "0", "0" };
                        RGBColor = new[] { "213", "20", "121" };
                        return;

                    case "YELLOW":
                        CMYKColor = new[] { "0", "0", "1", "0" };
                        RGBColor = new[] { "253", "216", "40" };
                        return;

                    case "BLACK":
                        CMYKColor = new[] { "0", "0", "0", "1" };
                        RGBColor = new[] { "40", "40", "40" };
                        return;

                    default:
                        return;
                }
            }
            CMYKColor = new[] { "0", "0", "0", "0" };
            RGBColor = new[] { "254", "216", "177" };
            try
            {
                stTargets targets = JsonConvert.DeserializeObject<stTargets>(DataBase.CouchDB.GetJson_AllSpots4RGB(DataBase.CouchDB.enumTypeConnection.Client));

                currColor = RemoveEndStringTillNumber(currColor.Replace(" ", "").ToUpper());

                var best = targets.rows.OrderByDescending(x => CalculateSimilarity(x.key, currColor)).First();
                var difference = CalculateSimilarity(best.key, currColor);
                LogFiles.SaveLogFile("similarity: " + difference, (int)Constants.eLogType.info);
                if (best.value.Length == 3 && difference > 0.30)
                {
                    RGBColor[0] = best.value[0].ToString();
                    RGBColor[1] = best.value[1].ToString();
                    RGBColor[2] = best.value[2].ToString();
                    LogFiles.SaveLogFile(currColor + " RGB: " + RGBColor[0] + " " + RGBColor[1] + " " + RGBColor[2] + difference.ToString(), (int)Constants.eLogType.info);
                    CMYKColor = ConvertSimpleRGB2CMYK(best.value);
                }
            }
            catch
            {
            }
        }

        private string RemoveEndStringTillNumber(string value)
        {
            for (int i = value.Length - 1; i >= 0; i--)
            {
                if (Char.IsDigit(value[i]))
                    if (i < value.Length - 1)
                        return value.Substring(0, i + 2);
            }
            return value;
        }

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

            int[,] distance = new int[sourceWordCount + 1, targetWordCount + 1];

            // Step 2
            for (int i = 0; i <= sourceWordCount; distance[i, 0] = i++)
            {
            }

            for (int j = 0; j <= targetWordCount; distance[0, j] = j++)
            {
            }

            for (int i = 1; i <= sourceWordCount; i++)
            {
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
            return (1.0 - ((double)stepsToSame / (double)Math.Max(source.Length, target.Length)));
        }

        private string[] ConvertSimpleRGB2CMYK(double[] _rgb)
        {
            byte R = (byte)_rgb[0];
            byte G = (byte)_rgb[1];
            byte B = (byte)_rgb[2];

            double red = R / 255d;
            double green = G / 255d;
            double blue = B / 255d;
            double K = Math.Min((1 - red), Math.Min((1 - green), (1 - blue)));

            double C = (1 - red - K) / (1 - K);
            double M = (1 - green - K) / (1 - K);
            double Y = (1 - blue - K) / (1 - K);
            return new[] { C.ToString("0.00"), M.ToString("0.00"), Y.ToString("0.00"), K.ToString("0.00") };
        }

        private string[] ConvertRGBArrayToCMYK(int[] RGBColor)
        {
            var rgb = new Rgb { R = RGBColor[0], G = RGBColor[1], B = RGBColor[2] };
            Cmyk cmyk = rgb.To<Cmyk>();
            string cyan = Math.Round(cmyk.C, 2).ToString();
            string magenta = Math.Round(cmyk.M, 2).ToString();
            string yellow = Math.Round(cmyk.Y, 2).ToString();
            string black = Math.Round(cmyk.K, 2).ToString();

            return new[] { cyan, magenta, yellow, black };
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

        private struct stTarget
        {
            public string id;
            public string key;
            public double[] value;
        }

        private struct stTargets
        {
            public int total_rows;
            public int offset;
            public List<stTarget> rows;
        }
    }
}
