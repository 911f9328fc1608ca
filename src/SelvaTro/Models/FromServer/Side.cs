using System.Collections.Generic;

namespace SelvaTro.Models.FromServer
{
    internal class Side
    {
        public List<Separation> separations { get; set; }

        public void Dispose()
        {
            separations?.Clear();
        }
    }
}
