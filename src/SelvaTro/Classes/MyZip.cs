using System;
using System.IO;
using System.IO.Compression;

namespace SelvaTro.Classes
{
    internal class MyZip
    {
        public static byte[] Create(string _name, string _contain)
        {
            byte[] compressedBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    try
                    {
                        var zipEntry = zipArchive.CreateEntry(_name);
                        using (var writer = new StreamWriter(zipEntry.Open()))
                        {
                            writer.Write(_contain);
                        }
                    }
                    catch (Exception x)
                    {
                        LogFiles.SaveLogFile("failed create slice zip: " + x.Message, (int)Constants.eLogType.info);
                        return null;
                    }
                }
                compressedBytes = ms.ToArray();
            }
            return compressedBytes;
        }

        public static string Open(ZipArchive zip, string _name)
        {
            string result;
            try
            {
                using (var reader = new StreamReader(zip.GetEntry(_name).Open()))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (Exception x)
            {
                LogFiles.SaveLogFile("failed extract slice zip: " + x.Message, (int)Constants.eLogType.info);
                result = "";
            }
            return result;
        }
    }
}
