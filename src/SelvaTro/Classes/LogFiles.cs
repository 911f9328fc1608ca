/*
 * Appends timestamped log lines to one file per day in a folder set through the constructor or
 * m_LogPath. Every entry point does nothing unless ConfigFile.LogActive is true. The two
 * SaveLogFile overloads format a text message or a byte dump, then both go through WriteFile,
 * which serialises appends under a lock. CreatNewLogFile renames today's file and removes dated
 * files older than ten days, and DeleteAllLogs removes files of any extension by the date in their
 * names.
 */
using System;
using System.IO;

namespace SelvaTro.Classes
{
    class LogFiles
    {
        private static string m_strLogPath;
        /// <summary>
        /// Private and set only here, so in this class the text branch is taken and files end in
        /// .txt.
        /// </summary>
        private static bool logTypeText = true;
        /// <summary>
        /// WriteFile locks on this so lines written from several threads, such as the config
        /// watcher, do not interleave.
        /// </summary>
        private static object csFileLock = new object();
        
        /// <summary>
        /// The constructor only sets the shared static path; the instance holds no state of its
        /// own.
        /// </summary>
        public LogFiles(string filePath)
        {
            m_strLogPath = filePath;
        }

        public static string m_LogPath
        {
            get
            {
                return m_strLogPath;
            }
            set
            {
                m_strLogPath = value;
            }
        }

        /// <summary>
        /// Logs the first _size bytes of _cmd as hex; _color picks the type prefix.
        /// </summary>
        public static void SaveLogFile(byte[] _cmd, int _size, int _color)
        {
            if (!ConfigFile.LogActive) return;
            string strContent;
            string strFile;
            DateTime now = DateTime.Now;
            now = now.ToLocalTime();
            strContent = now.ToString("yyyy-MM-dd HH:mm:ss # ");
            // BitConverter writes pairs joined by hyphens, so the bytes 0x1B and 0x02 with _size 2
            // become "1B-02".
            strContent += BitConverter.ToString(_cmd, 0, _size);
            strFile = m_strLogPath + "/" + now.ToString("yyyyMMdd") + "_log.html";

            if (logTypeText)
            {
                strFile = m_strLogPath + "/" + now.ToString("yyyyMMdd") + "_log.txt";
                // Failed, message and info1 get their own prefixes; any other value is logged as
                // "info".
                strContent = (_color == (int)Constants.eLogType.failed ? "failed:  " : _color == (int)Constants.eLogType.message ? "message: " : _color == (int)Constants.eLogType.info1 ? "info1:  " : "info:  ") + strContent;
                strContent += "\n";
            }
            else
            {
                string strColor = _color == (int)Constants.eLogType.failed ? "red" : _color == (int)Constants.eLogType.message ? "blue" : _color == (int)Constants.eLogType.info1 ? "yellow" : "green";

                strContent = "<span style='color:" + strColor + "'>" + strContent + "</span>";
                strContent += "</BR>";
            }
            WriteFile(strFile, strContent);
        }

        public static void SaveLogFile(string _message, int _color)
        {
            if (!ConfigFile.LogActive) return;
            string strContent;
            string strFile;
            DateTime now = DateTime.Now;
            now = now.ToLocalTime();
            strContent = now.ToString("yyyy-MM-dd HH:mm:ss ");
            strContent += _message;
            strFile = m_strLogPath + "/" + now.ToString("yyyyMMdd") + "_log.html";

            if (logTypeText)
            {
                strFile = m_strLogPath + "/" + now.ToString("yyyyMMdd") + "_log.txt";
                strContent = (_color == (int)Constants.eLogType.failed ? "failed:  " : _color == (int)Constants.eLogType.message ? "message: " : _color == (int)Constants.eLogType.info1 ? "info1:  " : "info:  ") + strContent;
                strContent += "\n";
            }
            else
            {
                string strColor = _color == (int)Constants.eLogType.failed ? "red" : _color == (int)Constants.eLogType.message ? "blue" : _color == (int)Constants.eLogType.info1 ? "yellow" : "green";

                strContent = "<span style='color:" + strColor + "'>" + strContent + "</span>";
                strContent += "</BR>";
            }
            WriteFile(strFile, strContent);
        }


        /// <summary>
        /// Opens the file in append mode for each entry, which creates it if needed, and closes it
        /// before the lock is released.
        /// </summary>
        private static void WriteFile(String _path, String _content)
        {
            if (!ConfigFile.LogActive) return;
            lock (csFileLock)
            {
                try
                {
                    StreamWriter sw = new StreamWriter(_path, true);
                    sw.Write(_content);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Renames today's file to a name with the time in it, so later entries start a new file,
        /// then deletes files of the same extension dated more than ten days back.
        /// </summary>
        public static void CreatNewLogFile()
        {
            if (!ConfigFile.LogActive) return;
            string strFileCurrent = m_strLogPath + "/" + DateTime.Now.ToLocalTime().ToString("yyyyMMdd") + "_log." + (logTypeText ? "txt" : "html");
            string strFileMoveTo = m_strLogPath + "/" + DateTime.Now.ToLocalTime().ToString("yyyyMMdd_HHmmss") + "_log." + (logTypeText ? "txt" : "html");
            if (File.Exists(strFileCurrent))
            {
                File.Move(strFileCurrent, strFileMoveTo);
                File.Delete(strFileCurrent);
            }
            DateTime past = DateTime.Now.AddDays(-10);
            long pastDate;
            // Dates as yyyyMMdd numbers sort in date order, so a plain numeric comparison of file
            // dates works.
            long.TryParse(past.ToString("yyyyMMdd"), out pastDate);
            string[] fileList = Directory.GetFiles(m_strLogPath, (logTypeText ? "*.txt" : "*.html"));
            foreach (var file in fileList)
            {
                string fileName = Path.GetFileName(file);
                try
                {
                    if (fileName.Length > 8)
                    {
                        long fileDate;
                        long.TryParse(fileName.Substring(0, 8), out fileDate);
                        // A name whose first eight characters are not digits parses to 0, so this
                        // check skips such files, such as unrelated text files in the folder.
                        if (fileDate > 2000)
                        {
                            if (pastDate > fileDate)
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    SaveLogFile(ex.Message, (int)Constants.eLogType.info);
                }
   
            }
        }

        /// <summary>
        /// Delete all logs older then desired number of days
        /// Put 0 to delete all logs
        /// </summary>
        /// <param name="_olderThenDays"></param>
        public static void DeleteAllLogs(int _olderThenDays)
        {
            // Takes every file in the folder, whatever its extension, and reads the date from the
            // first eight characters of its name.
            string[] fileList = Directory.GetFiles(m_strLogPath, "*.*");
            foreach (var file in fileList)
            {
                string fileName = Path.GetFileName(file);
                if (fileName.Length > 8)
                {
                    DateTime dtNow = DateTime.Now;

                    DateTime fileDate;
                    // A name that does not parse leaves fileDate at DateTime.MinValue, which gives
                    // a very large age, so such files are deleted.
                    DateTime.TryParse(string.Format("{0}/{1}/{2}", fileName.Substring(0, 4), fileName.Substring(4, 2), fileName.Substring(6, 2)), out fileDate);

                    // Days counts whole days from midnight of the file's date, so with 0 a file
                    // dated today is kept and files from earlier days are deleted.
                    if (dtNow.Subtract(fileDate).Days > _olderThenDays)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged into the same folder that is being cleaned.
                            SaveLogFile(string.Format("Error df - {0}", ex.ToString()), (int)Constants.eLogType.failed);
                        }
                    }
                }
            }
        }
    }
}
