using System.Collections.Generic;

namespace SelvaTro.Models
{
    /// <summary>
    /// the prepress job document
    /// </summary>
    internal class DBStruct
    {
        public string _id { get; set; }
        public int sheetnumber { get; set; }
        public string plotdlg { get; set; }
        public string pressname { get; set; }
        public string pressid { get; set; }
        public List<double> paperextent { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string timestamp { get; set; }
        public string status { get; set; }
        public List<int> resolution { get; set; }
        public List<int> size { get; set; }
        public string eversion { get; set; }
        public int keys { get; set; }
        public List<Unit> front { get; set; }
        public List<Unit> back { get; set; }
        public string previewfront { get; set; }
        public string previewback { get; set; }
    }
}
