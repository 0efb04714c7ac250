/*
 * Checks Mavi.Sql's SQL literal builders and search clauses, along with Mavi.Tool's conversions
 * with defaults, Turkish number words, compression and encodings, the machine ID, the exception
 * log, InputBox and openAtChrome. Tests that touch the time zone or PATH change process-wide
 * environment variables and restore them in finally. Tests that write files first get a working
 * directory of their own from WorkDir.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CalriNia;
using Xunit;

namespace Tests
{
    public class ToolTests
    {
        static readonly DateTime When = new DateTime(2024, 3, 5, 14, 7, 9);

        [Fact]
        public void SqlLiterals()
        {
            // Quotes are doubled inside the literal, and null gives an empty literal. Say reads
            // 1.250,5 with dot thousands and comma decimals and writes 1250.5, and an empty input
            // becomes the SQL null.
            Assert.Equal("'O''Brien'", Mavi.Sql.STG("O'Brien"));
            Assert.Equal("''", Mavi.Sql.STG(null));
            Assert.Equal("1250.5", Mavi.Sql.Say("1.250,5"));
            Assert.Equal("null", Mavi.Sql.Say(""));
            Assert.Equal("42", Mavi.Sql.Say(42));
            Assert.Equal("'2024-03-05 14:07:09'", Mavi.Sql.TrhSql(When));
            Assert.Equal("'2024-03-05 14:07:09'", Mavi.Sql.TrhSql("2024-03-05 14:07:09"));
            Assert.Equal("'2024-03-05 14:07:09'", Mavi.Sql.DateTimeSql(When));
            Assert.Equal("null", Mavi.Sql.DateTimeSql(""));
            Assert.Equal("'2024-03-05'", Mavi.Sql.DateSql(When));
            Assert.Equal("'2024-03-05'", Mavi.Sql.DateSql("2024-03-05 14:07:09"));
            // SadeSayi passes a digit through and maps anything else to the null character.
            Assert.Equal('7', Mavi.Sql.SadeSayi('7'));
            Assert.Equal('\0', Mavi.Sql.SadeSayi('x'));
        }

        [Fact]
        public void AddAramaInItsKinds()
        {
            string[] expected = { "ad = 'Ali'", "ad = 'Ali%'", "ad = '%Ali%'", "ad = 'Ali'" };
            // Kinds 0 and 3 compare whole values, kind 1 appends %, and kind 2 wraps the value in
            // %. Kind 4 writes an unquoted number, kind 5 a quoted value and kind 6 a time.
            for (short tip = 0; tip < 4; tip++)
                Assert.Equal(expected[tip], Mavi.Sql.addArama("ad = ", "Ali", tip));
            Assert.Equal("yas = 5", Mavi.Sql.addArama("yas = ", "5", 4));
            Assert.Equal("id = '3'", Mavi.Sql.addArama("id = ", "3", 5));
            Assert.Equal("saat = '10:00:00'", Mavi.Sql.addArama("saat = ", "10:00:00", 6));
            // These inputs give an empty clause: empty text for kind 0, -1 for kind 4, 0 for kind
            // 5 and 00:00:00 for kind 6.
            Assert.Equal("", Mavi.Sql.addArama("ad = ", "", 0));
            Assert.Equal("", Mavi.Sql.addArama("yas = ", "-1", 4));
            Assert.Equal("", Mavi.Sql.addArama("id = ", "0", 5));
            Assert.Equal("", Mavi.Sql.addArama("saat = ", "00:00:00", 6));
        }

        [Fact]
        public void Conversions()
        {
            // Both the dotted day-first form and the ISO form parse, and unparsable text gives a
            // fixed fallback value rather than throwing.
            Assert.Equal(new DateTime(2024, 3, 5), Mavi.Tool.StrToDate("05.03.2024"));
            Assert.Equal(new DateTime(2024, 3, 5), Mavi.Tool.StrToDate("2024-03-05"));
            Assert.Equal(new DateTime(2024, 3, 5), Mavi.Tool.StrToDateTime("5.3.2024"));
            Assert.Equal(When, Mavi.Tool.StrToDateTime("05.03.2024 14:07:09"));
            Assert.Equal(new DateTime(1800, 1, 1), Mavi.Tool.StrToDate("yarın"));
            Assert.Equal(new DateTime(1800, 1, 1), Mavi.Tool.StrToDateTime("yarın"));
            // The Def converters return the given default when the input does not parse.
            Assert.Equal(12, Mavi.Tool.StrToIntDef("12", 0));
            Assert.Equal(7, Mavi.Tool.StrToIntDef("x", 7));
            Assert.Equal(5, Mavi.Tool.ObjToIntDef(5L, 0));
            Assert.Equal(3, Mavi.Tool.ObjToIntDef("x", 3));
            Assert.True(Mavi.Tool.ObjToBoolDef("true", false));
            Assert.True(Mavi.Tool.ObjToBoolDef("x", true));
            Assert.Equal(3.0, Mavi.Tool.StrToDoubleDef("3", 0));
            Assert.Equal(1.5, Mavi.Tool.StrToDoubleDef("x", 1.5));
            Assert.Equal(2.5, Mavi.Tool.ObjToDoubleDef(2.5m, 0));
            Assert.Equal(1.5, Mavi.Tool.ObjToDoubleDef("x", 1.5));
            Assert.Equal(DayOfWeek.Monday, Mavi.Tool.ParseEnum<DayOfWeek>("monday"));
            Assert.Equal("12", Mavi.Tool.FilterNumbers("a1b2"));
            // FilterNumber keeps only digits, so tel: 555-12 becomes 55512. FilterNumbersDouble
            // also keeps the separators.
            Assert.Equal(55512, Mavi.Tool.FilterNumber("tel: 555-12"));
            Assert.Equal("1.250,5", Mavi.Tool.FilterNumbersDouble("TL 1.250,5"));
            Assert.Equal(12.0, Mavi.Tool.FilterNumberDouble("x12y"));
            Assert.Equal("null", Mavi.Tool.TrhGoogle(""));
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing the cached zone data puts the local zone three hours ahead
            // of UTC, so 14:07:09 local becomes 11:07:09Z.
            Environment.SetEnvironmentVariable("TZ", "Europe/Istanbul");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal("'2024-03-05T11:07:09Z'", Mavi.Tool.TrhGoogle(When));
                Assert.Equal("'2024-03-05T11:07:09Z'", Mavi.Tool.TrhGoogle("2024-03-05 14:07:09"));
            }
            finally
            {
                // Restores the original zone and clears the cache again so that later tests see
                // the normal local time.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.InRange(Mavi.Tool.getMiliseconds() - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, -1000, 1000);
        }

        [Fact]
        public void YaziyaCevir()
        {
            // Words are upper-case and joined without spaces. 100 and 1000 take no leading one,
            // and currency mode adds TL and Kr. parts, with the fraction of 2 written as SIFIR.
            Assert.Equal("ÜÇ", Mavi.Tool.yaziyaCevir(3, false));
            Assert.Equal("ÜÇYÜZ", Mavi.Tool.yaziyaCevir(300, false));
            Assert.Equal("YÜZ", Mavi.Tool.yaziyaCevir(100, false));
            Assert.Equal("BİN", Mavi.Tool.yaziyaCevir(1000, false));
            Assert.Equal("SIFIR", Mavi.Tool.yaziyaCevir(0, false));
            Assert.Equal("YÜZYİRMİBEŞ TL ELLİ Kr.", Mavi.Tool.yaziyaCevir(125.50m, true));
            Assert.Equal("İKİ TL SIFIR Kr.", Mavi.Tool.yaziyaCevir(2, true));
        }

        [Fact]
        public void CompressionAndEncodings()
        {
            byte[] raw = Encoding.UTF8.GetBytes(new string('a', 1000) + "ğüş");
            byte[] gzip = Mavi.Tool.CompressGzip(raw);
            // A thousand repeated letters must shrink under gzip and then come back byte for byte.
            Assert.True(gzip.Length < raw.Length);
            Assert.Equal(raw, Mavi.Tool.DeCompressGzip(gzip));
            Assert.Equal(raw, Mavi.Tool.Stream2Byte(new MemoryStream(raw)));
            // A space encodes as + and & as %26.
            Assert.Equal("a+b%26c", Mavi.Tool.UrlEncode("a b&c"));
            Assert.Equal("a b&c", Mavi.Tool.UrlDecode("a+b%26c"));
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;", Mavi.Tool.HtmlEncode("<a href=\"x\">"));
            Assert.Equal("<a href=\"x\">", Mavi.Tool.HtmlDecode("&lt;a href=&quot;x&quot;&gt;"));
        }

        [Fact]
        public void GetUniqIDIsTheSameOnEveryCall()
        {
            Assert.NotEqual("", Mavi.Tool.GetUniqID());
            Assert.Equal(Mavi.Tool.GetUniqID(), Mavi.Tool.GetUniqID());
        }

        [Fact]
        public void ExceptionLoggerAppendsADatedLine()
        {
            string dir = Stubs.WorkDir("");
            Mavi.Tool.ExceptionLogger("deneme hata");
            string line = File.ReadAllLines(Path.Combine(dir, "c:", "TalveRio", "ExeptionLog.txt")).Single();
            // The line starts with a bracketed timestamp, names the calling test method followed
            // by a slash and digits, and ends with the message.
            Assert.Matches(@"^\[.+\] : MethodName=ExceptionLoggerAppendsADatedLine/\d+ : ExMesseage=deneme hata$", line);
        }

        static DialogResult Answer(string button, string typed, ref string value)
        {
            string prompt = null;
            // A Windows Forms timer ticks on the thread running the modal InputBox's message loop.
            // That lets it find the dialog by its title, record the prompt, type the text and
            // click the named button.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "Başlık");
                if (form == null)
                    return;
                timer.Stop();
                prompt = form.Controls.OfType<Label>().Single().Text;
                form.Controls.OfType<TextBox>().Single().Text = typed;
                form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
            DialogResult result = Mavi.Tool.InputBox("Başlık", "Adınız", ref value);
            // prompt is set only when the dialog was found, so this also checks the label.
            Assert.Equal("Adınız", prompt);
            return result;
        }

        [Fact]
        public void InputBoxGivesTheTypedTextOrCancel()
        {
            string value = "eski";
            Assert.Equal(DialogResult.OK, Answer("OK", "Ali", ref value));
            Assert.Equal("Ali", value);
            Assert.Equal(DialogResult.Cancel, Answer("Cancel", "Veli", ref value));
        }

        [Fact]
        public void OpenAtChromeWritesThePageAndStartsChrome()
        {
            string dir = Stubs.WorkDir("");
            string chrome = Path.Combine(dir, "Chrome.exe");
            // A shell script named Chrome.exe writes its arguments to args, and putting dir first
            // on PATH is expected to make openAtChrome start it.
            File.WriteAllText(chrome, "#!/bin/sh\necho \"$@\" > " + dir + "/args\n");
            Process.Start("chmod", "+x " + chrome).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                Mavi.Tool.openAtChrome("<b>ğüş</b>");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The page is expected as abc.html in the working directory, encoded as UTF-16. The
            // browser is expected to start with --incognito and that path, where .? allows any
            // single separator.
            Assert.Equal("<b>ğüş</b>", File.ReadAllText(Path.Combine(dir, "abc.html"), Encoding.Unicode));
            Assert.True(Stubs.WaitFor(() => File.Exists(Path.Combine(dir, "args")), 5000));
            Assert.Matches("^--incognito " + dir + ".?abc.html$", File.ReadAllText(Path.Combine(dir, "args")).Trim());
        }
    }
}
