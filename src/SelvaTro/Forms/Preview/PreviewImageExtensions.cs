using ImageMagick;
using SelvaTro.Classes;

namespace SelvaTro.Forms.Preview
{
    internal static class PreviewImageExtensions
    {
        /// <summary>
        /// grayscale spot separation to its colour where there is ink, see-through where there is none
        /// </summary>
        public static void ConvertGray2Color(this MagickImage _image, MagickColor _color, bool _transparent)
        {
            _image.Grayscale();
            _image.Negate();
            _image.Alpha(AlphaOption.Copy);
            _image.ColorSpace = ColorSpace.sRGB;
            _image.Evaluate(Channels.Red, EvaluateOperator.Set, _color.R);
            _image.Evaluate(Channels.Green, EvaluateOperator.Set, _color.G);
            _image.Evaluate(Channels.Blue, EvaluateOperator.Set, _color.B);
            if (!_transparent)
            {
                _image.BackgroundColor = MagickColors.White;
                _image.Alpha(AlphaOption.Remove);
            }
        }

        /// <summary>
        /// lays the image on a LightGray plate, as ConvertJob.CreatePlate
        /// </summary>
        public static MagickImage CreatePlate(this MagickImage _image, string _typeSetup)
        {
            uint height = (uint)ConfigFile.PlateHeight.ToInt();
            uint width = (uint)ConfigFile.PlateWidth.ToInt();
            if (_typeSetup.ToUpper() != "SHEET")
            {
                if (height <= _image.Height)
                {
                    height = _image.Height + 10;
                }
                if (width <= _image.Width)
                {
                    width = _image.Width + 10;
                }
            }
            MagickImage plate = new MagickImage(MagickColors.LightGray, width, height);
            plate.Composite(_image, Gravity.South, 0, 5);
            return plate;
        }
    }
}
