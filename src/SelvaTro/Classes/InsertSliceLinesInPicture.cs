using Emgu.CV;
using Emgu.CV.Structure;
using ImageMagick;
using System;
using System.Drawing;
using System.IO;

namespace SelvaTro.Classes
{
    internal class InsertSliceLinesInPicture : IDisposable
    {
        private ColorRGB finalColor;
        public MagickImage ConvertedImage { get; set; }

        public InsertSliceLinesInPicture(Bitmap _image, int _slicePixelWidth, ColorRGB _finalColor)
        {
            this.finalColor = _finalColor;
            ConvertImage(_image, _slicePixelWidth);
        }

        public InsertSliceLinesInPicture(Bitmap _image, int _slicePixelWidth)
        {
            ConvertedImage = InsertLines(_image, _slicePixelWidth, 3);
        }

        public void Dispose()
        {
            ConvertedImage.Dispose();
        }

        private void ConvertImage(Bitmap _image, int _slicePixelWidth)
        {
            ConvertedImage = InsertLines(_image, _slicePixelWidth, 3);
        }

        private MagickImage InsertLines(Bitmap _img, int _pixelsVertical, int _interuptLine)
        {
            if (_interuptLine <= 0) _interuptLine = 1;

            Image<Bgr, byte> img = new Image<Bgr, byte>(_img);
            byte[,,] dataColor = img.Data; // storage for 3 channel color

            // Vertical Lines
            byte value = 129;
            int dasher = 0;
            for (int k = 0; k < img.Cols; k = k + _pixelsVertical)
            {
                if (dasher == 10)
                {
                    value = 90;
                    dasher = 1;
                }
                else
                {
                    value = 129;
                    ++dasher;
                }

                for (int i = 0; i < img.Rows; i = i + _interuptLine)
                {
                    dataColor[i, k, 0] = value;
                    dataColor[i, k, 1] = value;
                    dataColor[i, k, 2] = value;
                }
            }

            for (int i = 0; i < img.Rows; i = i + _interuptLine)
            {
                dataColor[i, img.Cols - 1, 0] = 129;
                dataColor[i, img.Cols - 1, 1] = 129;
                dataColor[i, img.Cols - 1, 2] = 129;
            }

            img.Data = dataColor;
            return ConvertMatToMagickImage(img.Mat);
        }

        private double FormatValue(double _value)
        {
            return Math.Round(Math.Round(_value, 2, MidpointRounding.ToEven) / 100, 3, MidpointRounding.ToEven);
        }

        private int calcPixel(double _min, double _max, double proc)
        {
            return (_min + ((proc / 100) * (_max - _min))).ToInt();
        }

        private MagickImage GetGradient(ColorRGB _color)
        {
            ColorRGB rgbWhite = new ColorRGB(255, 255, 255);
            ColorRGB rgbColor = _color;

            MagickImage img = new MagickImage(MagickColors.Cyan, 10, 100);

            IPixelCollection<byte> pixels = img.GetPixels();
            for (int i = 0; i < 100; i++)
            {
                byte[] colPixel = new byte[3];
                colPixel[0] = (byte)(calcPixel(rgbColor.R, rgbWhite.R, i));
                colPixel[1] = (byte)(calcPixel(rgbColor.G, rgbWhite.G, i));
                colPixel[2] = (byte)(calcPixel(rgbColor.B, rgbWhite.B, i));

                for (int j = 0; j < 10; j++)
                {
                    pixels[j, i].SetValues(colPixel);
                }
            }
            return img;
        }

        private MagickImage ChangeImage(MagickImage _img, ColorRGB _color)
        {
            MagickImage gradient = GetGradient(_color);
            _img.Clut(gradient);

            return _img;
        }

        private MagickImage ChangeImage(Bitmap _img, ColorRGB _color)
        {
            ColorRGB rgbWhite = new ColorRGB(255, 255, 255);
            ColorRGB rgbColor = _color;

            Image<Rgb, byte> img = new Image<Rgb, byte>(_img);
            byte[,,] data = img.Data;

            int h = img.Rows;
            int w = img.Cols;

            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    data[j, i, 0] = (byte)(calcPixel(rgbColor.B, rgbWhite.B, data[j, i, 0] * 100 / 255));
                    data[j, i, 1] = (byte)(calcPixel(rgbColor.G, rgbWhite.G, data[j, i, 1] * 100 / 255));
                    data[j, i, 2] = (byte)(calcPixel(rgbColor.R, rgbWhite.R, data[j, i, 2] * 100 / 255));
                }
            }
            img.Data = data;
            return ConvertMatToMagickImage(img.Mat);
        }

        private MagickImage BuildMatPicture(byte[] tmpArr, int width, int height, bool rle)
        {
            IntPtr ptr = Tools.GetIntPtr(tmpArr);
            Emgu.CV.Mat dst = new Emgu.CV.Mat(height, width, Emgu.CV.CvEnum.DepthType.Cv8U, 1, ptr, width);

            return ConvertMatToMagickImage(dst);
        }

        private MagickImage ConvertMatToMagickImage(Mat input)
        {
            string tempFile = Path.GetTempFileName();
            string tifFile = Path.Combine(Path.GetDirectoryName(tempFile), Path.GetFileNameWithoutExtension(tempFile) + ".tif");
            input.Save(tifFile);

            MagickImage image = new MagickImage(tifFile);

            File.Delete(tempFile);
            File.Delete(tifFile);
            return image;
        }
    }
}
