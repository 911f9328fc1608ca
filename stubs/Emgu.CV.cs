// Stand-in for the Emgu.CV package (not served by NuGet here): only the members SelvaTro calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using ImageMagick;

namespace Emgu.CV.Structure
{
    public struct Bgr
    {
    }

    public struct Rgb
    {
    }
}

namespace Emgu.CV.CvEnum
{
    public enum DepthType
    {
        Cv8U
    }
}

namespace Emgu.CV
{
    // Colour image held as Data[row, col, channel]; only TDepth = byte and 3 channels are supported.
    public class Image<TColor, TDepth>
    {
        private static readonly bool IsRgb = typeof(TColor) == typeof(Structure.Rgb);

        public TDepth[,,] Data { get; set; }

        public int Rows
        {
            get { return Data.GetLength(0); }
        }

        public int Cols
        {
            get { return Data.GetLength(1); }
        }

        public Image(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            var data = new byte[h, w, 3];
            var row = new byte[w * 3];
            BitmapData bd = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length); // memory order is B, G, R
                    Buffer.BlockCopy(row, 0, data, y * row.Length, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(bd);
            }
            if (IsRgb)
            {
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        byte b = data[y, x, 0];
                        data[y, x, 0] = data[y, x, 2];
                        data[y, x, 2] = b;
                    }
                }
            }
            Data = (TDepth[,,])(object)data;
        }

        public Mat Mat
        {
            get
            {
                var data = (byte[,,])(object)Data;
                var pixels = new byte[data.Length];
                Buffer.BlockCopy(data, 0, pixels, 0, pixels.Length);
                return new Mat(Rows, Cols, IsRgb ? "RGB" : "BGR", pixels);
            }
        }
    }

    // 8-bit pixel matrix (only DepthType.Cv8U): 1 channel = gray, 3 channels = BGR (as in OpenCV).
    public class Mat
    {
        private readonly int rows, cols;
        private readonly string map;
        private readonly byte[] pixels;

        internal Mat(int rows, int cols, string map, byte[] pixels)
        {
            this.rows = rows;
            this.cols = cols;
            this.map = map;
            this.pixels = pixels;
        }

        public Mat(int rows, int cols, DepthType depth, int channels, IntPtr data, int step)
            : this(rows, cols, channels == 1 ? "I" : "BGR", new byte[rows * cols * channels])
        {
            int rowBytes = cols * channels;
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(data + y * step, pixels, y * rowBytes, rowBytes);
            }
        }

        // Writes the image; the file format follows the path's extension.
        public void Save(string path)
        {
            var settings = new PixelReadSettings((uint)cols, (uint)rows, StorageType.Char, map);
            using (var image = new MagickImage())
            {
                image.ReadPixels(pixels, settings);
                image.Write(path);
            }
        }
    }
}
