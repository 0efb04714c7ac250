/*
 * Tests the database helpers against a Python script that speaks TDS on a free port. xUnit builds
 * SqlServerFixture once for the class. The fixture writes Ayar.ini with a SERVER section, opens
 * the static connection, and creates table kisi with two rows that the tests read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CalriNia;
using Xunit;

namespace Tests
{
    public class SqlServerFixture : IDisposable
    {
        public Process Server;
        public string Dir;
        public SqlConnection Conn;

        public SqlServerFixture()
        {
            int port = Stubs.FreePort();
            Server = Stubs.Python("tds_server.py", port.ToString());
            // Server holds the host and port separated by a comma, which is the SQL Server form
            // for giving a port.
            Dir = Stubs.WorkDir("[SERVER]\nServer=127.0.0.1," + port + "\nDbName=Backend\nUser=sa\nPass=sa\n");
            Conn = Mavi.Sql.initDatabase(false);
            Mavi.Sql.ExecuteSQL("create table kisi (id int, ad nvarchar(20), yas int, boy float, aktif bit)");
            // Say turns the comma decimal 1,75 into 1.75, which asFloat later reads back.
            Mavi.Sql.ExecuteSQL("insert into kisi values (1, " + Mavi.Sql.STG("Ali") + ", 30, " + Mavi.Sql.Say("1,75") + ", 1)");
            Mavi.Sql.ExecuteSQL("insert into kisi values (2, " + Mavi.Sql.STG("Ayşe") + ", 25, " + Mavi.Sql.Say("1,62") + ", 0)");
        }

        public void Dispose()
        {
            Server.Kill();
        }
    }

    public class SqlTests : IClassFixture<SqlServerFixture>
    {
        SqlServerFixture db;

        public SqlTests(SqlServerFixture fixture)
        {
            db = fixture;
        }

        [Fact]
        public void InitDatabaseOpensTheServerOfAyarIni()
        {
            Assert.NotNull(db.Conn);
            // initDatabase also keeps the connection in the static DataConn.
            Assert.Same(db.Conn, Mavi.Sql.DataConn);
            Assert.Equal(ConnectionState.Open, db.Conn.State);
        }

        [Fact]
        public void InitDatabaseWithoutAyarIniGivesNull()
        {
            // WorkDir moves the process working directory away from db.Dir. Without Ayar.ini,
            // initDatabase gives null instead of throwing.
            string dir = Stubs.WorkDir("");
            File.Delete(Path.Combine(dir, "Ayar.ini"));
            Assert.Null(Mavi.Sql.initDatabase(false));
        }

        [Fact]
        public void ExecuteSQLAndSQLQuery()
        {
            Assert.Equal(1, Mavi.Sql.ExecuteSQL("update kisi set yas = 31 where id = 1"));
            DataTable t = Mavi.Sql.SQLQuery("select ad, yas from kisi where id = 1");
            Assert.Equal("Ali", t.Rows[0]["ad"]);
            Assert.Equal(31L, t.Rows[0]["yas"]);
            // Restores the age so that other tests on the shared table still see 30.
            Mavi.Sql.ExecuteSQL("update kisi set yas = 30 where id = 1");
        }

        [Fact]
        public void SQLQueryToTableAndItsRows()
        {
            Mavi.Sql q = new Mavi.Sql();
            q.SQLQueryToTable("select * from kisi order by id");
            Assert.Equal(2, q.RowsCount);
            Assert.Equal("Ayşe", q.asString(1, "ad"));
            Assert.Equal(30, q.asInt32(0, "yas"));
            Assert.Equal(25, q.asInt16(1, "yas"));
            Assert.Equal(2L, q.asInt64(1, "id"));
            Assert.Equal(1.75, q.asFloat(0, "boy"));
            Assert.True(q.asBool(0, "aktif"));
            Assert.False(q.asBool(1, "aktif"));
        }

        [Fact]
        public void InstanceQueriesUseTheirOwnConnection()
        {
            Mavi.Sql q = new Mavi.Sql();
            Assert.Equal(0, q.ExecuteSQLs("update kisi set yas = yas"));
            // A new instance has no connection of its own, so it gives 0 and null until
            // Set_DataConnS hands it one. After that, the update that changes nothing still
            // reports both rows.
            Assert.Null(q.SQLQuerys("select * from kisi"));
            q.Set_DataConnS(db.Conn);
            Assert.Equal(2, q.ExecuteSQLs("update kisi set yas = yas"));
            Assert.Equal(2, q.SQLQuerys("select * from kisi").Rows.Count);
        }

        [Fact]
        public void ComboDoludurFillsItemsFromATable()
        {
            Assert.Equal(new[] { "Ali", "Ayşe" }, Mavi.Tool.ComboDoludur("kisi", "ad").Select(i => i.ToString()));
            Assert.Equal(new[] { "Ayşe" }, Mavi.Tool.ComboDoludur("kisi", "ad", "where yas < 30").Select(i => i.ToString()));
            // Shows field ad as the text and field id as the value, with the value coming back as
            // a string.
            Mavi.Tool.ComboboxItem item = (Mavi.Tool.ComboboxItem)Mavi.Tool.ComboDoludur("kisi", "id, ad", "ad", "id", "where id = 2").Single();
            Assert.Equal("Ayşe", item.Text);
            Assert.Equal("2", item.Value);
            // A missing table gives an empty list.
            Assert.Empty(Mavi.Tool.ComboDoludur("yok", "ad"));
        }

        [Fact]
        public void AFailingStatementGivesZeroOrNullAndIsLogged()
        {
            // Other tests change the working directory, and the exception log is written beneath
            // it, so the directory is set back to db.Dir before the deliberate failures.
            Environment.CurrentDirectory = db.Dir;
            Assert.Equal(0, Mavi.Sql.ExecuteSQL("insert into yok values (1)"));
            Assert.Null(Mavi.Sql.SQLQuery("select * from yok"));
            string log = File.ReadAllText(Path.Combine(db.Dir, "c:", "TalveRio", "ExeptionLog.txt"));
            Assert.Contains("ExecuteSQL=", log);
            Assert.Contains("SQLQuery=", log);
            Assert.Contains("(select * from yok)", log);
        }
    }
}
