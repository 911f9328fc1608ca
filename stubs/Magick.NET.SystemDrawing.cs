// Stand-in for the Magick.NET.SystemDrawing package (not served by NuGet here): only the members SelvaTro calls.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageMagick.Factories;

namespace ImageMagick
{
    public static class SystemDrawingExtensions
    {
        public static Bitmap ToBitmap<TQuantumType>(this IMagickImage<TQuantumType> self)
            where TQuantumType : struct, System.IConvertible
        {
            var stream = new MemoryStream(); // stays open: a Bitmap needs its stream for its lifetime
            self.Write(stream, MagickFormat.Png);
            stream.Position = 0;
            return new Bitmap(stream);
        }

        public static IMagickImage<TQuantumType> Create<TQuantumType>(this IMagickImageFactory<TQuantumType> self, Bitmap bitmap)
            where TQuantumType : struct, System.IConvertible
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return self.Create(stream);
            }
        }
    }
}
