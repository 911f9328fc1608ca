namespace SelvaTro.Models
{
    internal class Job4Display
    {
        public string FullName { get; set; }
        public string JobName { get; set; }
        public string SheetNumber { get; set; }
        public string Side { get; set; }

        /// <summary>
        /// the part of the job id before the first _
        /// </summary>
        public string ConfigName
        {
            get { return FullName.Split('_')[0]; }
        }

        public Job4Display(string _fullName)
        {
            FullName = _fullName;
        }
    }
}
