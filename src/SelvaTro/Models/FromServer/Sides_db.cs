namespace SelvaTro.Models.FromServer
{
    internal class Sides_db
    {
        public Side Front { get; set; }
        public Side Back { get; set; }
    }
}
