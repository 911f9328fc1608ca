using System.Collections.Generic;

namespace SelvaTro.Models.FromServer
{
    internal class Separation
    {
        public string Name { get; set; }
        public double DPI { get; set; }
        public List<double> Keys { get; set; } = new List<double>();
        public double ImageWidth { get; set; }
        public double ImageHeight { get; set; }
        public double ImageResolutionWidth { get; set; }
        public double ImageResolutionHeight { get; set; }
        public double SlicePixelWidth { get; set; }
        public double SlicePixelDivision { get; set; }
        public List<Slice> Slices { get; set; } = new List<Slice>();
    }
}
