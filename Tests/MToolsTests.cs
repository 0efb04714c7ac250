/*
 * Checks the packet helpers that MainForm.Read uses, the DataTable-to-JSON conversion, and the
 * encryption, base64, byte-joining, substring-counting and clock helpers on small inputs. Channel1
 * and Channel2 are complete packets made of a class name, a colon, a JSON object and a SessionID
 * marker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AndroipWinApp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class MToolsTests
    {
        const string Channel1 = "srvChannel:{\"ChannelID\":1,\"ChannelName\":\"Genel\"}SessionID=3;";
        const string Channel2 = "srvChannel:{\"ChannelID\":2,\"ChannelName\":\"Acil\"}SessionID=3;";

        [Fact]
        public void SplitStringCutsWholePackets()
        {
            string last = "";
            Assert.Equal(new[] { Channel1, Channel2 }, MTools.splitString(Channel1 + Channel2, "", ref last));
            Assert.Equal("", last);

            // The cut falls five characters into the SessionID marker, so neither piece is a whole
            // packet. Both are held in last until Channel2 arrives, completes the pending packet
            // and comes out whole itself.
            int cut = Channel1.IndexOf("SessionID=") + 5;
            Assert.Empty(MTools.splitString(Channel1.Substring(0, cut), "", ref last));
            Assert.Empty(MTools.splitString(Channel1.Substring(cut), "", ref last));
            Assert.Equal(new[] { Channel1, Channel2 }, MTools.splitString(Channel2, "", ref last));
            Assert.Equal("", last);

            // A bare marker with nothing before it yields no packet and leaves nothing pending.
            Assert.Empty(MTools.splitString("SessionID=3;", "", ref last));
            Assert.Equal("", last);

            string json = "", clasName = "";
            MTools.splitJsonPacket(Channel1, ref json, ref clasName);
            Assert.Equal("srvChannel", clasName);
            // The JSON still carries the SessionID tail, which MainForm.Read cuts off.
            Assert.Equal("{\"ChannelID\":1,\"ChannelName\":\"Genel\"}SessionID=3;", json);
        }

        [Fact]
        public void DatabaseToJson()
        {
            MemoryStream png = new MemoryStream();
            new Bitmap(20, 30).Save(png, ImageFormat.Png);
            DataTable table = new DataTable();
            table.Columns.Add("ad", typeof(string));
            table.Columns.Add("not", typeof(string));
            table.Columns.Add("yas", typeof(int));
            table.Columns.Add("fiyat", typeof(decimal));
            table.Columns.Add("tarih", typeof(DateTime));
            table.Columns.Add("veri", typeof(byte[]));
            table.Columns.Add("thumb", typeof(byte[]));
            // For this row a null string is expected as an empty string and a null int as JSON
            // null. The decimal is written with a dot, the bytes 1,2,3 become AQID, and the thumb
            // column is re-encoded as a 100 by 100 GIF.
            table.Rows.Add("Ali", DBNull.Value, DBNull.Value, 1.5m, new DateTime(2024, 3, 5, 14, 7, 9), new byte[] { 1, 2, 3 }, png.ToArray());

            JObject row = (JObject)JObject.Parse(MTools.DatabaseToJson(table, "kisi"))["kisi"][0];
            Assert.Equal("Ali", (string)row["ad"]);
            Assert.Equal("", (string)row["not"]);
            Assert.Equal(JTokenType.Null, row["yas"].Type);
            Assert.Equal("1.5", (string)row["fiyat"]);
            Assert.Equal("05/03/2024 14:07:09", (string)row["tarih"]);
            Assert.Equal("AQID", (string)row["veri"]);
            Image thumb = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)row["thumb"])));
            Assert.Equal(ImageFormat.Gif, thumb.RawFormat);
            Assert.Equal(new Size(100, 100), thumb.Size);
        }

        [Fact]
        public void CryptoBase64AndByteHelpers()
        {
            byte[] secret = MTools.Encrypt256("gizli ğüş");
            // The 12 UTF-8 bytes of the input are expected to produce one 16-byte block.
            Assert.Equal(16, secret.Length);
            Assert.Equal("gizli ğüş", MTools.Decrypt256(secret));
            Assert.Equal("xJ/DvMWf", MTools.Base64Encode("ğüş"));
            Assert.Equal("ğüş", MTools.Base64Decode("xJ/DvMWf"));
            // Null and empty lists both give null rather than an empty array.
            Assert.Null(MTools.GetBytesOfArraylist(null));
            Assert.Null(MTools.GetBytesOfArraylist(new List<byte[]>()));
            Assert.Equal(new byte[] { 1, 2, 3 }, MTools.GetBytesOfArraylist(new List<byte[]> { new byte[] { 1, 2 }, new byte[] { 3 } }));
            Assert.Equal(2, MTools.getStringCount("abcab", "ab"));
            Assert.Equal(0, MTools.getStringCount("", "ab"));
            // getMilis must lie within a second of the current time in milliseconds computed from
            // DateTime ticks.
            Assert.InRange(MTools.getMilis() - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, -1000, 1000);
        }
    }
}
