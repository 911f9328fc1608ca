using ImageMagick;

namespace SelvaTro.Models
{
    internal class MyImage
    {
        public string Name { get; set; }
        public MagickImage Image { get; set; }
    }
}
