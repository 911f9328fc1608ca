using ImageMagick;
using Newtonsoft.Json;
using SelvaTro.Classes;
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SelvaTro.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// as Program.Main: Magick's native library before System.Drawing, and connections
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            MagickNET.Initialize();
            ServicePointManager.DefaultConnectionLimit = int.MaxValue; // as Program.Main
        }

        /// <summary>
        /// default settings in a fresh ini, on this machine
        /// </summary>
        internal static string ResetConfig()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selvatro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ConfigFile.LoadFile(Path.Combine(dir, "SelvaTro.ini"));
            ConfigFile.KeysNumber = 23;
            ConfigFile.LocalPC_IP = "127.0.0.1";
            ConfigFile.UsePrepress = 1;
            LogFiles.m_LogPath = dir;
            return dir;
        }
    }

    /// <summary>
    /// plain requests to the CouchDB stand-in, for what the tests put in and read back
    /// </summary>
    internal static class Couch
    {
        private static WebClient Client(string _contentType = "application/json")
        {
            WebClient wc = new WebClient();
            wc.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("USERNAME:PASSWORD")));
            wc.Headers.Add("Content-Type", _contentType);
            return wc;
        }

        internal static string Url(string _path)
        {
            return "http://127.0.0.1:5984/" + _path;
        }

        internal static dynamic Get(string _path)
        {
            try
            {
                return JsonConvert.DeserializeObject(Client().DownloadString(Url(_path)));
            }
            catch (WebException)
            {
                return null;
            }
        }

        internal static byte[] GetBytes(string _path)
        {
            return Client().DownloadData(Url(_path));
        }

        internal static string Put(string _path, object _doc)
        {
            dynamic res = JsonConvert.DeserializeObject(Client().UploadString(Url(_path), "PUT", JsonConvert.SerializeObject(_doc)));
            return (string)res.rev;
        }

        internal static void Delete(string _path)
        {
            Client().UploadString(Url(_path), "DELETE", "");
        }

        internal static string Attach(string _docPath, string _rev, string _name, byte[] _data, string _type = "image/png")
        {
            dynamic res = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Client(_type).UploadData(Url(_docPath + "/" + _name + "?rev=" + _rev), "PUT", _data)));
            return (string)res.rev;
        }
    }
}
