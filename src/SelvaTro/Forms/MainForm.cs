using SelvaTro.Classes;
using SelvaTro.Controls;
using SelvaTro.Models;
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace SelvaTro.Forms
{
    /// <summary>
    /// licence and progress messages, converted jobs, waiting jobs and the server address
    /// </summary>
    internal class MainForm : Form
    {
        private Label lblLicense = new Label { Dock = DockStyle.Top };
        private Label lblProgress = new Label { Dock = DockStyle.Bottom };
        private IPTextBox txtServerIP = new IPTextBox { Dock = DockStyle.Top };
        private ImageList thumbnails = new ImageList { ImageSize = new Size(100, 65) };
        internal ListView lvConverted = new ListView { Dock = DockStyle.Fill };
        private TreeView tvWaiting = new TreeView { Dock = DockStyle.Right, Width = 250 };

        public MainForm(string _licenseMessage)
        {
            Text = "SelvaTro";
            Size = new Size(800, 500);
            lblLicense.Text = "License: " + _licenseMessage;
            txtServerIP.Text = ConfigFile.ServerIPAddress;
            txtServerIP.Leave += TxtServerIP_Leave;
            lvConverted.LargeImageList = thumbnails;
            Controls.AddRange(new Control[] { lvConverted, tvWaiting, txtServerIP, lblLicense, lblProgress });
            Items4Display.ItemAdded += item => UI(() => AddConverted(item));
        }

        private void UI(Action _action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(_action);
            }
            else
            {
                _action();
            }
        }

        private void TxtServerIP_Leave(object sender, EventArgs e)
        {
            if (IPAddress.TryParse(txtServerIP.Text, out IPAddress ip) && ip.ToString() != ConfigFile.ServerIPAddress)
            {
                ConfigFile.ServerIPAddress = ip.ToString();
                ConfigFile.SaveFile();
            }
        }

        private void AddConverted(Item4Display _item)
        {
            if (_item.image != null)
            {
                thumbnails.Images.Add(_item.name, _item.image);
            }
            lvConverted.Items.Insert(0, new ListViewItem(_item.name, _item.name));
        }

        public void ShowAddProgress(int _type, string _message)
        {
            UI(() => lblProgress.Text = (_type == 0 ? "Converting " : "Converted ") + _message);
        }

        public void ShowExistingJobs(ExistingJobs _jobs)
        {
            UI(() =>
            {
                tvWaiting.Nodes.Clear();
                foreach (string config in _jobs.GetConfigs())
                {
                    TreeNode node = tvWaiting.Nodes.Add(config);
                    _jobs.GetJobNames(config).ForEach(job => node.Nodes.Add(job.FullName));
                }
                tvWaiting.ExpandAll();
            });
        }
    }
}
