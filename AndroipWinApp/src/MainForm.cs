/*
 * Connects on load to the server named in the PTT section of Ayar.ini and reads its UTF-8 stream
 * on a background thread, dispatching each packet by its class name. A srvChannel packet creates a
 * channel panel and a Player, and the panel is then shown on the UI thread. A srvVoice packet
 * lights that channel and feeds its base64 audio to the channel's Player. The Player's messages
 * come back through PlayerMessage and are handled on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalriNia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AndroipWinApp
{
    class MainForm : Form
    {
        public FlowLayoutPanel pnlChannels = new FlowLayoutPanel();
        public ListBox lstLog = new ListBox();
        public Dictionary<int, ChannelVisual> Channels = new Dictionary<int, ChannelVisual>();
        public Dictionary<int, Player> Players = new Dictionary<int, Player>();
        TcpClient client = null;
        Thread reader = null;
        /// <summary>
        /// Images are looked up beside the assembly, while Connect reads Ayar.ini from the current
        /// working directory, which the tests change for each run.
        /// </summary>
        String ImagePath = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "images");

        public MainForm()
        {
            Text = "AndroipWinApp";
            ClientSize = new System.Drawing.Size(480, 320);
            pnlChannels.Dock = DockStyle.Left;
            pnlChannels.Width = 150;
            pnlChannels.FlowDirection = FlowDirection.TopDown;
            lstLog.Dock = DockStyle.Fill;
            Controls.Add(lstLog);
            Controls.Add(pnlChannels);
            Load += (s, e) => Connect();
            FormClosing += (s, e) => Disconnect();
        }

        void Connect()
        {
            IniFile ini = new IniFile();
            try
            {
                ini.Load(Directory.GetCurrentDirectory() + @"\" + "Ayar.ini");
                String server = ini.GetKeyValue("PTT", "Server");
                // A missing key reads as an empty string, and Convert.ToInt32 of that throws
                // FormatException; this lands in the catch below, as a missing file or a refused
                // connection does.
                int port = Convert.ToInt32(ini.GetKeyValue("PTT", "Port"));
                log("Connecting " + server + ":" + port);
                client = new TcpClient();
                client.Connect(server, port);
                log("Connected");
                reader = new Thread(Read);
                reader.IsBackground = true;
                reader.Start(client);
            }
            catch (Exception ex)
            {
                log("Connection failed: " + ex.Message);
            }
        }

        void Read(object tcp)
        {
            // Holds the text after the last complete packet, so a packet split across two reads is
            // joined with the next chunk.
            String Lastpacket = "";
            char[] buffer = new char[8192];
            try
            {
                StreamReader reader = new StreamReader(((TcpClient)tcp).GetStream(), Encoding.UTF8);
                int len;
                while ((len = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (String packet in MTools.splitString(new String(buffer, 0, len), "", ref Lastpacket))
                    {
                        String json = "", clasName = "";
                        MTools.splitJsonPacket(packet, ref json, ref clasName);
                        // Drops the trailing SessionID marker, so a body like {...}SessionID=3;
                        // becomes just the JSON object.
                        json = json.Substring(0, json.IndexOf("SessionID="));
                        if (clasName == "srvChannel")
                            AddChannel(JsonConvert.DeserializeObject<srvChannel>(json));
                        else if (clasName == "srvVoice")
                            ReceiveVoice(JObject.Parse(json));
                    }
                }
            }
            catch (Exception) { }
            // Disconnect clears client before closing the socket, so only ends not caused by
            // closing the form are logged. The log goes through BeginInvoke because the list box
            // belongs to the UI thread.
            if (client != null)
                BeginInvoke((MethodInvoker)(() => log("Disconnected")));
        }

        void AddChannel(srvChannel channel)
        {
            ChannelVisual cv = ChannelVisual.createPanel(channel);
            cv.PathONImage = Path.Combine(ImagePath, "online.png");
            cv.PathOFFImage = Path.Combine(ImagePath, "offline.png");
            cv.PathTransferImage = Path.Combine(ImagePath, "transfer.png");
            Player player = new Player(cv);
            player.SetMessageEvent(PlayerMessage);
            Players[channel.ChannelID] = player;
            // Invoke blocks the reader until the channel is in Channels, so a voice packet that
            // follows it in the stream is not dropped by ReceiveVoice.
            Invoke(new ChannelDelegate(ShowChannel), cv);
        }

        void ShowChannel(ChannelVisual cv)
        {
            cv.setPttStop();
            Channels[cv.ChannelID] = cv;
            pnlChannels.Controls.Add(cv.pnl);
            log("Channel " + cv.ChannelID + " " + cv.ChannelName);
        }

        void ReceiveVoice(JObject voice)
        {
            int id = (int)voice["ChannelID"];
            ChannelVisual cv;
            if (!Channels.TryGetValue(id, out cv))
                return;
            // The button switches to the transfer image asynchronously. The Player entry exists
            // because AddChannel stores it before the channel reaches Channels.
            BeginInvoke(new ChannelDelegate(c => c.setPttStart()), cv);
            Players[id].putByteDecode(Convert.FromBase64String((String)voice["Voice"]));
        }

        void PlayerMessage(String Command, String Message, object sender)
        {
            if (IsDisposed)
                return;
            BeginInvoke((MethodInvoker)delegate
            {
                if (Command == "Player" && Message == "stoped")
                    ((ChannelVisual)sender).setPttStop();
                log(Command + ": " + Message);
            });
        }

        /// <summary>
        /// Clears client first so that Read sees null, closes the socket to end the blocked read,
        /// waits up to a second for the reader, then disposes every Player.
        /// </summary>
        void Disconnect()
        {
            TcpClient c = client;
            client = null;
            if (c != null)
                c.Close();
            if (reader != null)
                reader.Join(1000);
            foreach (Player p in Players.Values)
                p.Dispose();
        }

        void log(String text)
        {
            lstLog.Items.Add(DateTime.Now.ToString("HH:mm:ss") + " " + text);
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }
    }
}
