using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SelvaTro.Classes
{
    internal class IPRecognition
    {
        private static readonly int localPort = 60020;   // local channel to data falow

        public static void StartIPRecognition(string setIP)
        {
            if (ConfigFile.ClientIPAddress == "")
                ConfigFile.ClientIPAddress = ConfigFile.LocalPC_IP;
            ConfigFile.SaveFile();

            if (setIP != ConfigFile.ServerIPAddress)
            {
                string[] ipParts = ConfigFile.LocalPC_IP.Split('.');
                if (ipParts.Length == 4)
                {
                    ipParts[3] = "255";
                    strBroadcastingAdr = String.Join(".", ipParts);
                }

                Thread broadCastingSend_press_asyc = new Thread(BroadCastingSend_Press_asyc);
                broadCastingSend_press_asyc.Start();

                if (setIP == ConfigFile.LocalPC_IP || setIP == "127.0.0.1") return;

                LogFiles.SaveLogFile("StartIPRecognition " + strBroadcastingAdr, (int)Constants.eLogType.info);
                Thread broadCastingSend_IP_asyc = new Thread(BroadCastingSend_IP_asyc);
                broadCastingSend_IP_asyc.Start(setIP);

                Thread broadCastingReceive_asyc = new Thread(BroadCastingReceive_asyc);
                broadCastingReceive_asyc.Start();
            }
        }

        private void BroadCastingSend(string _localIP)
        {
            UdpClient udpclient = new UdpClient();
            udpclient.Connect(IPAddress.Broadcast, localPort);
            string local = "1.1.1.2";
            string toClient = string.Format("ValneRioCient - Old#{0}# - New#{1}", local, _localIP);
            Byte[] senddata = System.Text.Encoding.ASCII.GetBytes(toClient);
            while (true)
            {
                try
                {
                    udpclient.Send(senddata, senddata.Length);
                }
                catch { }
                Thread.Sleep(2000);
            }
        }

        private void BroadCastingReceive(string _localIP)
        {
            UdpClient udpclient = new UdpClient();
            udpclient.Connect(IPAddress.Parse(_localIP), localPort);
            var from = new IPEndPoint(0, 0);
            while (true)
            {
                try
                {
                    var recvBuffer = udpclient.Receive(ref from);
                    string returnData = System.Text.Encoding.ASCII.GetString(recvBuffer);
                    if (returnData.StartsWith("ValneRioServer - "))
                    {
                        LogFiles.SaveLogFile("izplotserver sends : " + returnData, (int)Constants.eLogType.info);
                    }
                }
                catch { }
                Thread.Sleep(2000);
            }
        }

        private static bool messageSent = false;
        private static bool messageReceived = false;

        private static string strBroadcastingAdr = "255.255.255.255";

        private static void SendCallback(IAsyncResult ar)
        {
            UdpClient udpclient = (UdpClient)(ar.AsyncState);
            udpclient.EndSend(ar);
            messageSent = true;
        }

        private static void SendMessage(string message)
        {
            UdpClient udpclient = new UdpClient();
            Byte[] senddata = System.Text.Encoding.ASCII.GetBytes(message);
            udpclient.BeginSend(senddata, senddata.Length, strBroadcastingAdr, localPort, new AsyncCallback(SendCallback), udpclient);
            while (!messageSent)
            {
                Thread.Sleep(100);
            }
        }

        private static void BroadCastingSend_IP_asyc(object _oldIP)
        {
            string oldIP = _oldIP.ToString();
            string toClient = string.Format("SelvaTro-{0}", oldIP);
            while (true)
            {
                SendMessage(toClient);
                Thread.Sleep(5000);
            }
        }

        private static void BroadCastingSend_Press_asyc()
        {
            while (true)
            {
                string toClient = string.Format("SelvaTroPress-{0}", ConfigFile.PressName);
                LogFiles.SaveLogFile(toClient, (int)Constants.eLogType.info);
                SendMessage(toClient);
                Thread.Sleep(5000);
            }
        }

        private struct UdpState
        {
            public System.Net.Sockets.UdpClient u;
            public System.Net.IPEndPoint e;
        }

        private static void ReceiveCallback(IAsyncResult ar)
        {
            UdpClient u = ((UdpState)(ar.AsyncState)).u;
            IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
            Byte[] receiveBytes = u.EndReceive(ar, ref e);
            String receiveString = System.Text.Encoding.ASCII.GetString(receiveBytes);

            string textToCompare = "ValneRioServer-";
            if (receiveString.StartsWith(textToCompare))
            {
                receiveString = receiveString.Remove(0, textToCompare.Length);
                if (IPAddress.TryParse(receiveString, out IPAddress ip))
                {
                    if (ConfigFile.ServerIPAddress != ip.ToString())
                    {
                        LogFiles.SaveLogFile("izplotserver sends : " + receiveString, (int)Constants.eLogType.info);
                        ConfigFile.ServerIPAddress = ip.ToString();
                        ConfigFile.SaveFile();
                    }
                }
            }

            messageReceived = true;
        }

        private static void ReceiveMessages(UdpClient u, IPEndPoint e)
        {
            UdpState s = new UdpState();
            s.e = e;
            s.u = u;

            u.BeginReceive(new AsyncCallback(ReceiveCallback), s);
            while (!messageReceived)
            {
                Thread.Sleep(100);
            }
        }

        private static void BroadCastingReceive_asyc()
        {
            IPEndPoint e = new IPEndPoint(IPAddress.Any, localPort);
            UdpClient u = new UdpClient(e);
            while (true)
            {
                ReceiveMessages(u, e);
                Thread.Sleep(2000);
            }
        }
    }
}
