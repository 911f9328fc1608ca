using System.Collections.Generic;

namespace SelvaTro.Classes
{
    internal class JobsList
    {
        public List<string> TypeDocument;
        public List<string> TypePDF4Preview;

        public JobsList()
        {
            TypeDocument = new List<string>();
            TypePDF4Preview = new List<string>();
        }
    }
}
