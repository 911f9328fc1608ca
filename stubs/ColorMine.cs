// Stand-in for the ColorMine package (not served by NuGet here): only the members SelvaTro calls.
namespace ColorMine.ColorSpaces
{
    public class Cmyk
    {
        public double C { get; set; }
        public double M { get; set; }
        public double Y { get; set; }
        public double K { get; set; }
    }

    public class Rgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }

        // Only RGB (0..255) -> CMYK (0..1) is supported.
        public T To<T>() where T : Cmyk, new()
        {
            double r = R / 255, g = G / 255, b = B / 255;
            double k = 1 - System.Math.Max(r, System.Math.Max(g, b));
            var cmyk = new T { K = k };
            if (k < 1)
            {
                cmyk.C = (1 - r - k) / (1 - k);
                cmyk.M = (1 - g - k) / (1 - k);
                cmyk.Y = (1 - b - k) / (1 - k);
            }
            return cmyk;
        }
    }
}
