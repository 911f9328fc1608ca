using System.Collections.Generic;

namespace SelvaTro.Models
{
    internal class Slice
    {
        public List<double> coverage { get; set; } = new List<double>();
        public double startPoint { get; set; }
        public double endPoint { get; set; }
    }
}
