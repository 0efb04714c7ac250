/*
 * Runs MainForm against a Python PTT server script on a free loopback port and checks the channel
 * panels, the log, the button image colors and the audio written out. Player's buffering and
 * decoding are also checked on their own. Each form test writes its own Ayar.ini, waits for
 * asynchronous results with WaitFor, and closes the form through Invoke before killing the server.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AndroipWinApp;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// These are the colors of the transfer and offline images, read back from pixel (1,1) of a
        /// channel's online check box.
        /// </summary>
        static readonly Color Transfer = Color.FromArgb(0xdd, 0x22, 0x22);
        static readonly Color Off = Color.FromArgb(0x99, 0x99, 0x99);

        static string Ayar(int port)
        {
            return "[PTT]\nServer=127.0.0.1\nPort=" + port + "\n";
        }

        static Color ButtonColor(MainForm form, int channel)
        {
            return Stubs.OnUi(form, () => ((Bitmap)form.Channels[channel].chkBoxOnline.Image).GetPixel(1, 1));
        }

        static bool Logged(MainForm form, string text)
        {
            return Stubs.OnUi(form, () => form.lstLog.Items.Cast<object>().Any(i => i.ToString().Contains(text)));
        }

        [Fact]
        public void StartShowsTheChannelsOfTheServer()
        {
            int port = Stubs.FreePort();
            string dir = Stubs.WorkDir(Ayar(port));
            // Each line gives a channel ID and a name for the server script to send.
            File.WriteAllText(Path.Combine(dir, "channels.txt"), "1 Genel\n2 Acil\n");
            using (Process server = Stubs.Python("ptt_server.py", "serve " + port + " " + Path.Combine(dir, "channels.txt")))
            {
                MainForm form = Stubs.ShowMainForm();
                try
                {
                    Assert.True(Stubs.WaitFor(() => Stubs.OnUi(form, () => form.pnlChannels.Controls.Count) == 2));
                    string[] names = Stubs.OnUi(form, () => form.pnlChannels.Controls.Cast<Panel>()
                        .Select(p => p.Controls.OfType<RadioButton>().Single().Text).ToArray());
                    Assert.Equal(new[] { "Genel", "Acil" }, names);
                    Assert.Equal(Off, ButtonColor(form, 1));
                }
                finally
                {
                    form.Invoke((MethodInvoker)form.Close);
                    server.Kill();
                }
            }
        }

        [Fact]
        public void StartWithNoServerStaysOpenAndLogsTheRefusal()
        {
            Stubs.WorkDir(Ayar(Stubs.FreePort()));
            MainForm form = Stubs.ShowMainForm();
            // Nothing listens on the freshly freed port, so the connection is refused, and the
            // form must still be visible afterwards.
            Assert.True(Stubs.WaitFor(() => Logged(form, "Connection failed")));
            Assert.True(Stubs.OnUi(form, () => form.Visible));
            form.Invoke((MethodInvoker)form.Close);
        }

        [Fact]
        public void VoiceOnAChannelIsPlayedAndShownOnItsButton()
        {
            int port = Stubs.FreePort();
            string dir = Stubs.WorkDir(Ayar(port));
            File.WriteAllText(Path.Combine(dir, "channels.txt"), "1 Genel\n2 Acil\n");
            string wav = Path.Combine(dir, "tone.wav"), pcm = Path.Combine(dir, "device.pcm");
            // 12000 samples at 8000 Hz make a 1.5 s, 440 Hz tone with a peak of 0.3 of full scale.
            using (WaveFileWriter w = new WaveFileWriter(wav, new WaveFormat(8000, 16, 1)))
                for (int i = 0; i < 12000; i++)
                    w.WriteSample((float)(0.3 * Math.Sin(2 * Math.PI * 440 * i / 8000)));
            // The test expects the played PCM to appear in this file, and it clears the variable
            // afterwards.
            Environment.SetEnvironmentVariable("WINMM_OUT", pcm);
            using (Process server = Stubs.Python("ptt_server.py", "serve " + port + " " + Path.Combine(dir, "channels.txt")))
            {
                MainForm form = Stubs.ShowMainForm();
                try
                {
                    Assert.True(Stubs.WaitFor(() => Stubs.OnUi(form, () => form.Channels.Count) == 2));
                    // Passing false starts the talk run without waiting for a line on its output.
                    Stubs.Python("ptt_server.py", "talk " + port + " 2 " + wav, false);
                    Assert.True(Stubs.WaitFor(() => ButtonColor(form, 2) == Transfer));
                    Assert.Equal(Off, ButtonColor(form, 1));
                    // After the Player reports stoped, channel 2 must be back on the offline
                    // image.
                    Assert.True(Stubs.WaitFor(() => Logged(form, "Player: stoped") && ButtonColor(form, 2) == Off));
                }
                finally
                {
                    form.Invoke((MethodInvoker)form.Close);
                    server.Kill();
                    Environment.SetEnvironmentVariable("WINMM_OUT", null);
                }
            }
            byte[] played = File.ReadAllBytes(pcm);
            short[] samples = new short[played.Length / 2];
            Buffer.BlockCopy(played, 0, samples, 0, samples.Length * 2);
            // A peak of 0.3 is about 9830 in 16-bit samples, far above the 1000 threshold, so
            // first and last bound the tone. Its 12000 samples should span about 1.5 s.
            int first = Array.FindIndex(samples, s => Math.Abs((int)s) > 1000);
            int last = Array.FindLastIndex(samples, s => Math.Abs((int)s) > 1000);
            Assert.True(first >= 0);
            Assert.InRange((last - first) / 8000.0, 1.2, 1.8);
        }

        [Fact]
        public void PlayerPlaysOnceMoreThanPlayBufferLenIsBuffered()
        {
            Player player = new Player(null);
            // 4400 buffered bytes do not start playback, but two more (4402 in all) do, so
            // playback starts once the buffer holds more than 4400 bytes.
            player.putPcmBytes(new byte[4400], 0, 4400);
            Assert.False(player.playing);
            player.putPcmBytes(new byte[2], 0, 2);
            Assert.True(player.playing);
            WaveOut device = player.PcmPlayer;
            player.playerStop();
            Assert.Equal(PlaybackState.Stopped, device.PlaybackState);
            player.Dispose();
        }

        [Fact]
        public void PlayerDecodesEachPacketInto640Bytes()
        {
            Player player = new Player(null);
            // Three 42-byte packets and then two more decode to 5 × 640 = 3200 bytes, and the
            // later check confirms that nothing more arrives.
            player.putByteDecode(new byte[42 * 3]);
            player.putByteDecode(new byte[42 * 2]);
            Assert.True(Stubs.WaitFor(() => player.bufferdprovider.BufferedBytes == 640 * 5, 3000));
            Thread.Sleep(200);
            Assert.Equal(640 * 5, player.bufferdprovider.BufferedBytes);
            player.Dispose();
        }
    }
}
