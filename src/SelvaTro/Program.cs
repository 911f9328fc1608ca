using SelvaTro.Classes;
using SelvaTro.Classes.CommandsDB;
using SelvaTro.DataBase;
using SelvaTro.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace SelvaTro
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            ImageMagick.MagickNET.Initialize(); // before System.Drawing: both bring GLib under Mono
            ServicePointManager.DefaultConnectionLimit = int.MaxValue; // Mono keeps a connection for each response CouchDB.cs leaves open
            if (new ProcessLimit("SelvaTro", 1).ExceedLimit)
            {
                return;
            }

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DI", "SelvaTro");
            LogFiles.m_LogPath = Directory.CreateDirectory(Path.Combine(folder, "Logs")).FullName;
            ConfigFile.LoadFile(Path.Combine(folder, "SelvaTro.ini"));
            LogFiles.CreatNewLogFile();
            ConfigFile.StartThreadForFiles();

            ConfigFile.LocalPC_IP = Dns.GetHostAddresses(Dns.GetHostName()).First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            IPRecognition.StartIPRecognition(ConfigFile.ClientIPAddress);

            List<string> license = License.License.GetStatus(false);
            MainForm form = new MainForm(license[2]);
            if (license[1] != "" && license[3] == "false")
            {
                StartLicensed(form);
            }
            Application.Run(form);
            Environment.Exit(0);
        }

        /// <summary>
        /// the work that runs only with a valid licence
        /// </summary>
        internal static (CommandsDB commands, Thread convert) StartLicensed(MainForm _form)
        {
            PrepareDatabase();
            CommandsDB commands = new CommandsDB();
            Thread convert = new Thread(() =>
            {
                while (ConfigFile.Running)
                {
                    new ConvertJobs(_form.ShowAddProgress);
                    ExistingJobs jobs = new ExistingJobs();
                    jobs.FillJobs();
                    _form.ShowExistingJobs(jobs);
                    Thread.Sleep(5000);
                }
            });
            convert.IsBackground = true;
            convert.Start();
            return (commands, convert);
        }

        /// <summary>
        /// the client's sliced jobs database with its views, and the prepress version in use
        /// </summary>
        internal static void PrepareDatabase()
        {
            string slicedJobs = string.Format("http://{0}:{1}/{2}", ConfigFile.ClientIPAddress_Local, ConfigFile.ClientPort, CouchDB.SlicedJobsName);
            if (CouchDB.ExistsDB(slicedJobs) < 0 && CouchDB.CreateDB(slicedJobs))
            {
                CouchDB.SecurityDB(slicedJobs);
            }
            CouchDB.CheckInsert_Design();
            CouchDB.SET_RevLimit_Couch(10);

            string prepress2 = string.Format("http://{0}:{1}/{2}", ConfigFile.ClientIPAddress_Local, ConfigFile.ClientPort, "inkzone-prepress-2");
            ConfigFile.UsePrepress = CouchDB.ExistsDB(prepress2) >= 0 ? 2 : 1;
        }
    }
}
