using ImageMagick;
using System;

namespace SelvaTro.Classes
{
    internal static class ExtendedMethods
    {
        public static int ToInt(this double _value)
        {
            return (int)Math.Round(_value);
        }

        public static int ToInt(this string _value)
        {
            int.TryParse(_value, out int result);
            return result;
        }

        public static int ToInt(this int _value)
        {
            return _value;
        }

        public static int ToInt(this uint _value)
        {
            return (int)_value;
        }

        public static double MmToPixel(this double _mm, double _dpi)
        {
            return _mm / 25.4 * _dpi;
        }

        public static int MmToPixel(this int _mm, double _dpi)
        {
            return ((double)_mm).MmToPixel(_dpi).ToInt();
        }

        public static string RemoveExtraEnd(this string _value, string _end)
        {
            return _value.EndsWith(_end) ? _value.Substring(0, _value.Length - _end.Length) : _value;
        }

        public static bool IsSolid(this string _name)
        {
            string name = _name.ToUpper();
            return name == "CYAN" || name == "MAGENTA" || name == "YELLOW" || name == "BLACK";
        }

        public static string ReplaceSpecialCharacters(this string _dbName)
        {
            return Uri.EscapeDataString(_dbName);
        }

        public static void ForEach(this MagickImageCollection _images, Action<IMagickImage<byte>> _action)
        {
            foreach (IMagickImage<byte> image in _images)
            {
                _action(image);
            }
        }

        /// <summary>
        /// turns a combined CMYK image into an sRGB image of the given format
        /// </summary>
        public static void ConvertTIFFtoPNG(this MagickImage _image, MagickFormat _format = MagickFormat.Png)
        {
            _image.ColorSpace = ColorSpace.sRGB;
            _image.Format = _format;
        }
    }
}
