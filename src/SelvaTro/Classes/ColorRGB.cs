namespace SelvaTro.Classes
{
    internal class ColorRGB
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public ColorRGB(byte _r, byte _g, byte _b)
        {
            R = _r;
            G = _g;
            B = _b;
        }
    }
}
