namespace SelvaTro.Models.FromServer
{
    internal class Config
    {
        public bool calculate_coverage { get; set; }
        public bool pdf4preview { get; set; }
        public string input_format { get; set; }
    }
}
