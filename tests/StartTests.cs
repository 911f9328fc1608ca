using SelvaTro.Classes;
using SelvaTro.Controls;
using SelvaTro.DataBase;
using SelvaTro.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SelvaTro.Tests
{
    public class StartTests
    {
        private readonly string dir = TestSetup.ResetConfig();

        [Fact]
        public void WithoutDongleOrServerRecordTheLicenceIsRefused()
        {
            List<string> status = License.License.GetStatus(false);

            Assert.Contains("Dongle missing", status[2]);
            Assert.False(status[1] != "" && status[3] == "false", "the start must not count it valid");
        }

        [Fact]
        public void ARecordTheClientWroteDoesNotPassForTheServers()
        {
            License.License.CreateCouch("plotdngs", 9, 1234, DateTime.Now.AddYears(1), DateTime.Now, "Permanent license", 1);
            Assert.NotNull(Couch.Get(SlicedJob.CouchDbName + "/_local/plotdngs")?.value);

            List<string> status = License.License.GetStatus(false);

            Assert.Equal("", status[1]);
            Assert.Equal("Dongle missing or license error", status[2]);
        }

        [Fact]
        public void ServerAnnouncementBecomesTheServerAddress()
        {
            ConfigFile.ClientIPAddress = "127.0.0.2";
            IPRecognition.StartIPRecognition(ConfigFile.ClientIPAddress);

            // one datagram once the listener is up: a later one would change the address in another test
            Assert.True(SlicedJob.WaitFor(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(l => l.Port == 60020), 30));
            byte[] announce = Encoding.ASCII.GetBytes("ValneRioServer-127.0.0.9");
            using (UdpClient server = new UdpClient())
            {
                server.Send(announce, announce.Length, "127.0.0.1", 60020);
            }
            Assert.True(SlicedJob.WaitFor(() => ConfigFile.ServerIPAddress == "127.0.0.9", 30));
            Assert.Contains("ServerIPAddress=127.0.0.9", File.ReadAllText(Path.Combine(dir, "SelvaTro.ini")));
        }

        [Fact]
        public void StartPreparesTheClientDatabase()
        {
            Couch.Delete(SlicedJob.CouchDbName);

            Program.PrepareDatabase();

            Assert.NotNull(Couch.Get(SlicedJob.CouchDbName + "/_design/config"));
            Assert.NotNull(Couch.Get(SlicedJob.CouchDbName + "/_design/config/_view/Jobs")?.rows);
            Assert.NotNull(Couch.Get(SlicedJob.CouchDbName + "/_design/config/_view/Logs")?.rows);
            Assert.Equal(2, ConfigFile.UsePrepress);
        }

        [Fact]
        public void WaitingJobsAreThoseOfThisClientByConfig()
        {
            CouchDB.CheckInsert_Design();
            string mine = SlicedJob.NewName(), other = SlicedJob.NewName();
            Couch.Put(SlicedJob.CouchDbName + "/press" + mine + "_" + mine, new { JobName = mine, ClientIP = "127.0.0.1" });
            Couch.Put(SlicedJob.CouchDbName + "/press" + other + "_" + other, new { JobName = other, ClientIP = "127.0.0.5" });

            ExistingJobs jobs = new ExistingJobs();
            jobs.FillJobs();

            Assert.Contains("press" + mine, jobs.GetConfigs());
            Assert.Equal(mine, jobs.GetJobNames("press" + mine).Single().JobName);
            Assert.DoesNotContain(jobs.GetJobNames(), j => j.JobName == other);
        }

        [Fact]
        public void ServerAddressEntryShowsAndSavesTheAddress()
        {
            using (MainForm form = new MainForm("test"))
            {
                IPTextBox box = form.Controls.OfType<IPTextBox>().Single();
                Assert.Equal("127.0.0.1", box.Text);

                box.Text = "127.0.0.6";
                typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
            }
            Assert.Equal("127.0.0.6", ConfigFile.ServerIPAddress);
            Assert.Contains("ServerIPAddress=127.0.0.6", File.ReadAllText(Path.Combine(dir, "SelvaTro.ini")));
        }

        [Fact]
        public void LicensedStartConvertsAndShowsTheThumbnail()
        {
            string job = SlicedJob.NewName();
            SlicedJob.Put(job);
            using (MainForm form = new MainForm("test"))
            {
                form.CreateControl();
                var started = Program.StartLicensed(form);
                try
                {
                    Assert.True(SlicedJob.WaitFor(() =>
                    {
                        Application.DoEvents();
                        return form.lvConverted.Items.Cast<ListViewItem>().Any(i => i.Text == job && i.ImageKey == job);
                    }));
                }
                finally
                {
                    ConfigFile.Running = false;
                    started.convert.Join();
                    ((IDisposable)started.commands).Dispose();
                }
            }
        }
    }
}
