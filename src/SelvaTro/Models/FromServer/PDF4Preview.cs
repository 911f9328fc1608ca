using SelvaTro.Classes;

namespace SelvaTro.Models.FromServer
{
    internal class PDF4Preview
    {
        public string JobName { get; set; }
        public string SheetNumber { get; set; }
        public string Side { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// yyyyMMdd_HHmmss
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// hours
        /// </summary>
        public double WaitingTime4JobName { get; set; }
        public string LogID { get; set; }

        public PDF4Preview()
        {
        }

        public PDF4Preview(PPF _ppf)
        {
            JobName = _ppf.JobName;
            SheetNumber = _ppf.SheetNumber;
            Side = _ppf.Side;
            FilePath = _ppf.Pdf4PreviewPath;
            Date = _ppf.Date;
            LogID = _ppf.LogID;
        }
    }
}
