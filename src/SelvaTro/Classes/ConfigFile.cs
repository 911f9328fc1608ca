/*
 * Keeps the program's settings in a case-insensitive section/key table read from a simple
 * INI-style text file, and copies the values it uses into static fields with defaults. LoadFile
 * parses the file into keyPairs, then LoadItems fills each field, storing the default for any key
 * that is absent. Last, it reads the press connection XML, which can override layout and plate
 * sizes. Property setters update both the field and keyPairs, and SaveFile writes the fields back
 * to the file LoadFile was given. A background thread polls the XML file's write time and re-reads
 * it whenever that time changes, then raises RefreshPressConnectionFile.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace SelvaTro.Classes
{
    class ConfigFile
    {
        /// <summary>
        /// Maps a SectionPair (section and key, both upper-cased) to the raw string value, which is
        /// null for a line without '='; every lookup and update goes through this table.
        /// </summary>
        private static Hashtable keyPairs = new Hashtable();
        /// <summary>
        /// Press connection XML watched by the polling thread; ReadPressConnectionFile reads a copy
        /// of it, not this file.
        /// </summary>
        private static string strPressConnectionPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/DI/InkzonePerfect8/pressconnection.xml";
        /// <summary>
        /// Copy of the press connection file, overwritten on each read; its content is what gets
        /// parsed.
        /// </summary>
        private static string strPressConnectionCopyPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/DI/InkzonePerfect8/pressconnection.sil";
        /// <summary>
        /// Set by LoadFile even when that file does not exist, so SaveFile later creates the file
        /// at this path.
        /// </summary>
        private static string m_strCfgPathFile;
        private static string m_strClientIPAddress = "127.0.0.1";
        private static string m_strClientPort = "5984";
        private static string m_strServerIPAddress = "127.0.0.1";
        private static string m_strServerPort = "5984";
        private static double m_StartPrintBottom = 59.5; //mm
        private static double m_PrintHeight = 510; //mm
        private static double m_PlateHeight = 605; //mm
        private static double m_PlateWidth = 745; //mm
        private static double m_CutOffPaper = 0; //mm
        private static string m_PrepressLayout = "plate";//plate or sheet - b2 or t3
        private static string m_PrintPosition = "centered";//centered or variable
        private static bool m_UseIZPerfectSetup = true;
        private static int iErrorState;

        private static bool m_LogActive;
        private static bool m_Running = true;
        /// <summary>
        /// Supplies the section name, key names and default values used by LoadItems and SaveFile.
        /// </summary>
        private static Constants m_const = new Constants();

        /// <summary>
        /// Runs forever on the thread started by StartThreadForFiles, comparing the XML file's last
        /// write time with the last one seen, once per second.
        /// </summary>
        private static void ThreadFilesChanges()
        {
            DateTime d1 = DateTime.Now;
            // d2 starts at the current time, so the first pass nearly always sees a difference and
            // reads the XML file once at startup.
            DateTime d2 = DateTime.Now;

            while (true)
            {
                try
                {
                    // For a missing file File.GetLastWriteTime returns a fixed time instead of
                    // throwing, so the loop reads once, logs the missing file and then stays idle
                    // until the file appears.
                    d1 = File.GetLastWriteTime(strPressConnectionPath);
                    if (d2 != d1)
                    {
                        d2 = d1;
                        // Runs on this background thread, so any RefreshPressConnectionFile
                        // handler is called here and not on the caller's thread.
                        ReadPressConnectionFile();

                    }
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    LogFiles.SaveLogFile("Failed PPF thread: " + ex.Message, (int)Constants.eLogType.info);
                }
            }
        }

        public static event EventHandler RefreshPressConnectionFile;

        /// <summary>
        /// Resets every static field to its built-in value; keyPairs is not cleared and nothing is
        /// read from disk.
        /// </summary>
        public ConfigFile()
        {
            m_strCfgPathFile = "";
            m_strClientIPAddress = "127.0.0.1";
            m_strClientPort = "5984";
            m_strServerIPAddress = "127.0.0.1";
            m_strServerPort = "5984";
            m_StartPrintBottom = 59.5;
            m_PrintHeight = 510;
            m_PlateHeight = 605;
            m_PlateWidth = 745;
            m_CutOffPaper = 0;
            m_PrepressLayout = "plate";
            m_PrintPosition = "centered";
            m_UseIZPerfectSetup = true;
            m_Running = true;
            m_LogActive = false;
            iErrorState = 16;
        }

        /// <summary>
        /// Each call starts another polling thread; nothing here keeps a second call from starting
        /// a duplicate watcher.
        /// </summary>
        public static void StartThreadForFiles()
        {
            Thread t = new Thread(ThreadFilesChanges);
            t.IsBackground = true;// the watch never ends by itself: it must not keep the program alive
            t.Start();
        }

        /// <summary>
        /// Parses the file line by line into keyPairs, then calls LoadItems to turn the entries
        /// into fields. If the file is missing, the table stays empty and every field takes its
        /// default.
        /// </summary>
        public static void LoadFile(string _FilePath)
        {
            TextReader tr = null;
            string line = null;
            string groupName = null;
            string[] parts = null;

            // Cleared first so a reload starts fresh; otherwise keys from the previous load would
            // make the Add calls below throw on duplicates.
            keyPairs.Clear();
            m_strCfgPathFile = _FilePath;
            if (File.Exists(m_strCfgPathFile))
            {
                try
                {
                    tr = new StreamReader(m_strCfgPathFile);

                    line = tr.ReadLine();
                    while (line != null)
                    {
                        line = line.Trim();

                        if (!line.Equals(""))
                        {
                            // A trimmed line such as "[General]" becomes the current section, and
                            // every following key belongs to it until the next header.
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                groupName = line.Substring(1, line.Length - 2);
                            }
                            else
                            {
                                // Splits on the first '=' only, so "a=b=c" gives key "A" and value
                                // "b=c"; neither side is trimmed around the '='.
                                parts = line.Split(new char[] { '=' }, 2);

                                SectionPair sectionPair;
                                string settingValue = null;

                                // Keys that come before any section header are filed under ROOT.
                                if (groupName == null)
                                {
                                    groupName = "ROOT";
                                }


                                sectionPair.Section = groupName.ToUpper();
                                sectionPair.Key = parts[0].ToUpper();

                                if (parts.Length > 1)
                                {
                                    settingValue = parts[1];
                                }

                                // Hashtable.Add throws on a key already in the same section; the
                                // exception is logged and rethrown, and LoadItems is then skipped.
                                keyPairs.Add(sectionPair, settingValue);
                            }
                        }
                        line = tr.ReadLine();
                    }

                }

                catch (Exception ex)
                {
                    LogFiles.SaveLogFile("Error read config file! " + ex.Message, (int)Constants.eLogType.info);
                    throw ex;
                }
                finally
                {
                    if (tr != null) tr.Close();
                }
            }

            // Runs whether or not the file existed, so missing keys get their defaults and are
            // stored in keyPairs.
            LoadItems();
        }

        /// <summary>
        /// The four GetSetting overloads look up the upper-cased section and key; on a miss they
        /// return the default and store it through AddSetting, so the next SaveFile writes it out.
        /// </summary>
        private static string GetSetting(string sectionName, string settingName, string Default)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();
            string retVal = "";

            if (keyPairs.ContainsKey(sectionPair))
            {
                // A key written without '=' is stored with a null value, which is returned as null
                // here.
                retVal = (string)keyPairs[sectionPair];
            }
            else
            {
                retVal = Default;
                AddSetting(sectionName, settingName, retVal);
            }

            return retVal;
        }

        private static int GetSetting(string sectionName, string settingName, int Default)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();
            int retVal = 0;

            if (keyPairs.ContainsKey(sectionPair))
            {
                // If the stored text does not parse, retVal becomes 0, not the default.
                int.TryParse((string)keyPairs[sectionPair], out retVal);
            }
            else
            {
                retVal = Default;
                AddSetting(sectionName, settingName, retVal.ToString());
            }

            return retVal;
        }

        private static double GetSetting(string sectionName, string settingName, double Default)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();
            double retVal = 0;

            if (keyPairs.ContainsKey(sectionPair))
            {
                // Parsed in the current culture, which matches how SaveFile formats doubles; text
                // that fails to parse gives 0.
                double.TryParse((string)keyPairs[sectionPair], out retVal);
            }
            else
            {
                retVal = Default;
                AddSetting(sectionName, settingName, retVal.ToString());
            }

            return retVal;
        }

        private static bool GetSetting(string sectionName, string settingName, bool Default)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();
            bool retVal = Default;

            if (keyPairs.ContainsKey(sectionPair))
            {
                // Only "1", after trimming, counts as true; "true" or "yes" read as false.
                retVal = ((string)keyPairs[sectionPair]).Trim() == "1";
            }
            else
            {
                AddSetting(sectionName, settingName, retVal ? "1" : "0");
            }

            return retVal;
        }

        /// <summary>
        /// Inserts a new entry or overwrites an existing one, so callers need not check whether the
        /// key exists.
        /// </summary>
        private static void AddSetting(string sectionName, string settingName, string settingValue)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();

            if (keyPairs.ContainsKey(sectionPair))
            {
                keyPairs[sectionPair] = settingValue;
            }
            else
                keyPairs.Add(sectionPair, settingValue);
        }

        /// <summary>
        /// Does nothing when the section and key are not in the table.
        /// </summary>
        private static void DeleteSetting(string sectionName, string settingName)
        {
            SectionPair sectionPair;
            sectionPair.Section = sectionName.ToUpper();
            sectionPair.Key = settingName.ToUpper();
            if (keyPairs.ContainsKey(sectionPair))
            {
                keyPairs.Remove(sectionPair);
            }
        }

        /// <summary>
        /// The lines below fill the fields from keyPairs, or from m_const defaults, in a set order.
        /// </summary>
        private static void LoadItems()
        {
            m_strClientIPAddress = GetSetting(m_const.GENERAL, m_const.CLIENTIPADDRESS, m_const.strClientIPAddress);
            m_strClientPort = GetSetting(m_const.GENERAL, m_const.CLIENTPORT, m_const.strClientPort);
            m_PrepressLayout = GetSetting(m_const.GENERAL, m_const.PREPRESSLAYOUT, m_const.strPrepressLayout);
            m_PrintPosition = GetSetting(m_const.GENERAL, m_const.PRINTPOSITION, m_const.strPrintPosition);
            m_PlateWidth = GetSetting(m_const.GENERAL, m_const.PLATEWIDTH, m_const.iPlateWidth);
            m_PlateHeight = GetSetting(m_const.GENERAL, m_const.PLATEHEIGHT, m_const.iPlateHeight);
            m_PrintHeight = GetSetting(m_const.GENERAL, m_const.PRINTHEIGHT, m_const.iPrintHeight);
            m_CutOffPaper = GetSetting(m_const.GENERAL, m_const.CUTOFFPAPER, m_const.iCutOffPaper);
            m_StartPrintBottom = GetSetting(m_const.GENERAL, m_const.STARTPRINTBOTTOM, m_const.iStartPrintBottom);
            // UseIZPerfectSetup must be loaded before ReadPressConnectionFile below, because that
            // method checks it to decide whether the XML may override the layout and sizes.
            m_UseIZPerfectSetup = GetSetting(m_const.GENERAL, m_const.USEIZPREFECTSETTUP, m_const.bUseIZPerfectSettup);
            m_Running = GetSetting(m_const.GENERAL, m_const.RUNNING, m_const.bRunning);
            m_strServerIPAddress = GetSetting(m_const.GENERAL, m_const.SERVERIPADDRESS, m_const.strServerIPAddress);
            m_strServerPort = GetSetting(m_const.GENERAL, m_const.SERVERPORT, m_const.strServerPort);
            m_LogActive = GetSetting(m_const.GENERAL, m_const.LOGACTIVE, m_const.bLogActive);
            // Called last so values from the press connection XML replace those from the config
            // file.
            ReadPressConnectionFile();
        }

        /// <summary>
        /// Rebuilds the file from the current field values under the GENERAL section only; other
        /// sections and keys held in keyPairs are not written.
        /// </summary>
        public static void SaveFile()
        {

            string strline = "";
            strline = strline + "[" + m_const.GENERAL + "]" + "\r\n";
            strline += String.Format("{0}={1}" + "\r\n", m_const.CLIENTIPADDRESS, m_strClientIPAddress);
            strline += String.Format("{0}={1}" + "\r\n", m_const.CLIENTPORT, m_strClientPort);
            strline += String.Format("{0}={1}" + "\r\n", m_const.PREPRESSLAYOUT, m_PrepressLayout);
            strline += String.Format("{0}={1}" + "\r\n", m_const.PRINTPOSITION, m_PrintPosition);
            strline += String.Format("{0}={1}" + "\r\n", m_const.PLATEWIDTH, m_PlateWidth);
            strline += String.Format("{0}={1}" + "\r\n", m_const.PLATEHEIGHT, m_PlateHeight);
            strline += String.Format("{0}={1}" + "\r\n", m_const.PRINTHEIGHT, m_PrintHeight);
            strline += String.Format("{0}={1}" + "\r\n", m_const.STARTPRINTBOTTOM, m_StartPrintBottom);
            // Doubles are formatted in the current culture, so the decimal separator in the file
            // follows the machine settings.
            strline += String.Format("{0}={1}" + "\r\n", m_const.CUTOFFPAPER, m_CutOffPaper);
            strline += String.Format("{0}={1}" + "\r\n", m_const.USEIZPREFECTSETTUP, m_UseIZPerfectSetup ? "1" : "0");
            strline += String.Format("{0}={1}" + "\r\n", m_const.RUNNING, m_Running ? "1" : "0");
            strline += String.Format("{0}={1}" + "\r\n", m_const.SERVERIPADDRESS, m_strServerIPAddress);
            strline += String.Format("{0}={1}" + "\r\n", m_const.SERVERPORT, m_strServerPort);
            strline += String.Format("{0}={1}" + "\r\n", m_const.LOGACTIVE, m_LogActive ? "1" : "0");

            try
            {
                // Needs m_strCfgPathFile from an earlier LoadFile; the file is overwritten, not
                // appended to.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(m_strCfgPathFile);
                sw.Write(strline);
                sw.Close();
            }
            catch (Exception ex)
            {
                LogFiles.SaveLogFile("Error save config file! " + ex.Message, (int)Constants.eLogType.info);
                throw ex;
            }
        }

        /// <summary>
        /// ClientIPAddress
        /// </summary>
        public static string ClientIPAddress
        {
            get { return m_strClientIPAddress; }
            // Like every setter below, this updates the field and mirrors the value into keyPairs;
            // that matters when ReadPressConnectionFile assigns through these setters.
            set
            {
                m_strClientIPAddress = value;
                AddSetting(m_const.GENERAL, m_const.CLIENTIPADDRESS, m_strClientIPAddress);
            }
        }
        /// <summary>
        /// ClientPort
        /// </summary>
        public static string ClientPort
        {
            get { return m_strClientPort; }
            set
            {
                m_strClientPort = value;
                AddSetting(m_const.GENERAL, m_const.CLIENTPORT, m_strClientPort);
            }
        }

        /// <summary>
        /// ServerIPAddress
        /// </summary>
        public static string ServerIPAddress
        {
            get { return m_strServerIPAddress; }
            set
            {
                m_strServerIPAddress = value;
                AddSetting(m_const.GENERAL, m_const.SERVERIPADDRESS, m_strServerIPAddress);
            }
        }
        /// <summary>
        /// ServerPort
        /// </summary>
        public static string ServerPort
        {
            get { return m_strServerPort; }
            set
            {
                m_strServerPort = value;
                AddSetting(m_const.GENERAL, m_const.SERVERPORT, m_strServerPort);
            }
        }

        /// <summary>
        /// PrepressLayout
        /// </summary>
        public static string PrepressLayout
        {
            get { return m_PrepressLayout; }
            set
            {
                m_PrepressLayout = value;
                AddSetting(m_const.GENERAL, m_const.PREPRESSLAYOUT, m_PrepressLayout);
            }
        }

        /// <summary>
        /// PrintPosition
        /// </summary>
        public static string PrintPosition
        {
            get { return m_PrintPosition; }
            set
            {
                m_PrintPosition = value;
                AddSetting(m_const.GENERAL, m_const.PRINTPOSITION, m_PrintPosition);
            }
        }

        /// <summary>
        /// PlateWidth mm
        /// </summary>
        public static double PlateWidth
        {
            get { return m_PlateWidth; }
            // Stored with double.ToString in the current culture, matching how GetSetting parses
            // it.
            set
            {
                m_PlateWidth = value;
                AddSetting(m_const.GENERAL, m_const.PLATEWIDTH, m_PlateWidth.ToString());
            }
        }

        /// <summary>
        /// PlateHeight mm
        /// </summary>
        public static double PlateHeight
        {
            get { return m_PlateHeight; }
            set
            {
                m_PlateHeight = value;
                AddSetting(m_const.GENERAL, m_const.PLATEHEIGHT, m_PlateHeight.ToString());
            }
        }

        /// <summary>
        /// PrintHeight mm
        /// </summary>
        public static double PrintHeight
        {
            get { return m_PrintHeight; }
            set
            {
                m_PrintHeight = value;
                AddSetting(m_const.GENERAL, m_const.PRINTHEIGHT, m_PrintHeight.ToString());
            }
        }

        /// <summary>
        /// StartPrintBottom mm
        /// </summary>
        public static double StartPrintBottom
        {
            get { return m_StartPrintBottom; }
            set
            {
                m_StartPrintBottom = value;
                AddSetting(m_const.GENERAL, m_const.STARTPRINTBOTTOM, m_StartPrintBottom.ToString());
            }
        }

        /// <summary>
        /// Cut off Paper bottom mm
        /// </summary>
        public static double CutOffPaperBottom
        {
            get { return m_CutOffPaper; }
            set
            {
                m_CutOffPaper = value;
                AddSetting(m_const.GENERAL, m_const.CUTOFFPAPER, m_CutOffPaper.ToString());
            }
        }

        /// <summary>
        /// Loaded from and saved to the config file as "1" or "0", like the other flags.
        /// </summary>
        public static bool Running
        {
            get { return m_Running; }
            set
            {
                m_Running = value;
                AddSetting(m_const.GENERAL, m_const.RUNNING, m_Running ? "1" : "0");
            }
        }


        /// <summary>
        /// UseIZPerfectSetup
        /// </summary>
        public static bool UseIZPerfectSetup
        {
            get { return m_UseIZPerfectSetup; }
            set
            {
                m_UseIZPerfectSetup = value;
                AddSetting(m_const.GENERAL, m_const.USEIZPREFECTSETTUP, m_UseIZPerfectSetup ? "1" : "0");
            }
        }

        /// <summary>
        /// LogActive
        /// </summary>
        public static bool LogActive
        {
            get { return m_LogActive; }
            set
            {
                m_LogActive = value;
                AddSetting(m_const.GENERAL, m_const.LOGACTIVE, m_LogActive ? "1" : "0");
            }
        }

        /// <summary>
        /// ErrorState
        /// </summary>
        static int ErrorState
        {
            get { return iErrorState; }
            set
            {
                iErrorState = value;
            }
        }

        /// <summary>
        /// Reads the press connection XML into the key, press and plate settings through the public
        /// setters, then raises RefreshPressConnectionFile. The event is not raised when the file
        /// is missing.
        /// </summary>
        private static void ReadPressConnectionFile()
        {
            // Reset before each read so that a missing or non-positive KeyWidth element falls back
            // to this value; KeysNumber has no such reset and keeps its previous value.
            KeyWidth = 32.5;
            if (File.Exists(strPressConnectionPath))
            {
                // The XML is copied over the .sil file and then read from that copy.
                File.Copy(strPressConnectionPath, strPressConnectionCopyPath, true);
                string content = File.ReadAllText(strPressConnectionCopyPath);
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(content);
                    System.Xml.XmlNodeList oList = doc.GetElementsByTagName("Keys");

                    if (oList != null && oList.Count > 0)
                    {
                        int num;
                        // Text that fails to parse gives 0, which the num > 0 check rejects, so
                        // KeysNumber keeps its old value.
                        int.TryParse(oList[0].InnerText, out num);
                        if (num > 0)
                        {
                            KeysNumber = num;
                        }
                    }

                    oList = doc.GetElementsByTagName("KeyWidth");

                    if (oList != null && oList.Count > 0)
                    {
                        // The XML uses '.' as the decimal point; replacing it with the culture's
                        // separator lets TryParse read it, so "32.5" becomes "32,5" where the
                        // separator is a comma.
                        char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                        double num;
                        double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                        if (num > 0)
                        {
                            KeyWidth = num;
                        }
                    }

                    oList = doc.GetElementsByTagName("PressName");
                    if (oList != null && oList.Count > 0)
                    {
                        PressName = oList[0].InnerText.Trim();
                    }

                    // The layout, position and size elements apply only when UseIZPerfectSetup is
                    // true; otherwise the config file values stand.
                    if (UseIZPerfectSetup)
                    {
                        oList = doc.GetElementsByTagName("PrepressLayout");

                        if (oList != null && oList.Count > 0)
                        {
                            // Assigning through the property also writes the value into keyPairs,
                            // so a later SaveFile keeps values taken from the XML.
                            PrepressLayout = oList[0].InnerText;
                        }

                        oList = doc.GetElementsByTagName("PrintPosition");

                        if (oList != null && oList.Count > 0)
                        {
                            PrintPosition = oList[0].InnerText;
                        }

                        oList = doc.GetElementsByTagName("PlateWidth");

                        if (oList != null && oList.Count > 0)
                        {
                            char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            double num;
                            double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                            if (num > 0)
                            {
                                PlateWidth = num;
                            }
                        }

                        oList = doc.GetElementsByTagName("PlateHeight");

                        if (oList != null && oList.Count > 0)
                        {
                            char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            double num;
                            double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                            if (num > 0)
                            {
                                PlateHeight = num;
                            }
                        }

                        oList = doc.GetElementsByTagName("PrintHeight");

                        if (oList != null && oList.Count > 0)
                        {
                            char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            double num;
                            double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                            if (num > 0)
                            {
                                PrintHeight = num;
                            }
                        }

                        oList = doc.GetElementsByTagName("PrintStart");

                        if (oList != null && oList.Count > 0)
                        {
                            char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            double num;
                            double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                            // Zero is accepted here, unlike the sizes above, so printing may start
                            // at the bottom edge; negative or unparsable values are ignored.
                            if (num >= 0)
                            {
                                StartPrintBottom = num;
                            }
                        }

                        oList = doc.GetElementsByTagName("CutOffPaper");

                        if (oList != null && oList.Count > 0)
                        {
                            char sep = System.Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            double num;
                            double.TryParse(oList[0].InnerText.Replace('.', sep), out num);
                            if (num >= 0)
                            {
                                CutOffPaperBottom = num;
                            }
                        }
                    }

                    // In sheet layout the plate size is derived rather than read: the plate is as
                    // tall as the print and as wide as all keys together.
                    if (PrepressLayout.ToLower() == "sheet")
                    {
                        PlateHeight = PrintHeight;
                        // For example, 23 keys of 32.5 mm give 747.5, which ToInt turns into an
                        // integer width.
                        PlateWidth = (KeysNumber * KeyWidth).ToInt();
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors are logged, and control still falls through to raise the event
                    // below.
                    LogFiles.SaveLogFile("Error pressconnection: " + ex.Message, (int)Constants.eLogType.failed);
                }
            }
            else
            {
                // Returns before the event, so subscribers hear nothing while the file is absent.
                LogFiles.SaveLogFile("PressConnection do not exist!", (int)Constants.eLogType.info);
                return;
            }
            if (RefreshPressConnectionFile != null) RefreshPressConnectionFile(null, EventArgs.Empty);
        }

        public static string PressName { get; set; }
        /// <summary>
        /// Both key values are given defaults so the sheet-layout width can be computed even before
        /// any XML has been read.
        /// </summary>
        public static int KeysNumber { get; set; } = 23;
        public static double KeyWidth { get; set; } = 32.5;
        public static double SlideWidth { get; set; } = 5;
        public static string LocalPC_IP { get; set; }
        public static string ClientIPAddress_Local
        {
            get
            {
                if (ClientIPAddress != "127.0.0.1" && ClientIPAddress == LocalPC_IP)
                {
                    return "127.0.0.1";
                }
                return ClientIPAddress;
            }
        }

        public static int UsePrepress { get; set; } = 1;

        /// <summary>
        /// Used as the keyPairs key; a struct's default Equals and GetHashCode compare field
        /// values, so two pairs with equal strings find the same entry.
        /// </summary>
        struct SectionPair
        {
            public String Section;
            public String Key;
        }
    }
}
