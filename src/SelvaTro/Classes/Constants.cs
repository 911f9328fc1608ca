namespace SelvaTro.Classes
{
    class Constants
    {
        public enum eLogType
        {
            failed = 1,
            message = 2,
            info = 3,
            info1 = 4
        }

        public string GENERAL = "GENERAL";
        public string CLIENTIPADDRESS = "ClientIPAddress";
        public string CLIENTPORT = "ClientPort";
        public string PREPRESSLAYOUT = "PrepressLayout";
        public string PRINTPOSITION = "PrintPosition";
        public string PLATEWIDTH = "PlateWidth";
        public string PLATEHEIGHT = "PlateHeight";
        public string PRINTHEIGHT = "PrintHeight";
        public string CUTOFFPAPER = "CutOffPaper";
        public string STARTPRINTBOTTOM = "StartPrintBottom";
        public string USEIZPREFECTSETTUP = "UseIZPerfectSetup";
        public string RUNNING = "Running";
        public string SERVERIPADDRESS = "ServerIPAddress";
        public string SERVERPORT = "ServerPort";
        public string LOGACTIVE = "LogActive";

        public string strClientIPAddress = "127.0.0.1";
        public string strClientPort = "5984";
        public string strServerIPAddress = "127.0.0.1";
        public string strServerPort = "5984";
        public string strPrepressLayout = "plate";
        public string strPrintPosition = "centered";
        public double iPlateWidth = 745;
        public double iPlateHeight = 605;
        public double iPrintHeight = 510;
        public double iCutOffPaper = 0;
        public double iStartPrintBottom = 59.5;
        public bool bUseIZPerfectSettup = true;
        public bool bRunning = true;
        public bool bLogActive = false;
    }
}
