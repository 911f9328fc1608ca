using System.Collections.Generic;

namespace SelvaTro.Models
{
    internal class Unit
    {
        public string name { get; set; }
        public List<double> cmyk { get; set; }
        public List<double> rgb { get; set; }
        public string code { get; set; }
        public byte[] zonesettingsx { get; set; }
    }
}
