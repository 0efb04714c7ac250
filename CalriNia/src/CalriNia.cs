/*
 * Builds and runs SQL Server statements from hand-assembled text, and supplies helpers that turn
 * values into SQL literals, parse loosely formatted input and support a Windows Forms front end.
 * initDatabase opens a connection from the settings in Ayar.ini and stores it as the static
 * connection. The static query methods and the combo-box fillers all use that shared connection,
 * while Sql instances can carry their own connection in DataConn1 for the instance variants.
 * Values reach a query through STG, Say and the date formatters, which return literals ready to
 * concatenate, and addArama appends such a literal to a SQL fragment. Query failures never reach
 * callers, who see 0 or null instead; the error is logged through Tool.ExceptionLogger or, for
 * most methods when messageToErrors is set, shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Management;

namespace CalriNia
{
    /// <summary>
    /// Static container for both Sql and Tool, so Tool reaches Sql without qualifying it and Sql
    /// calls Tool directly.
    /// </summary>
    public static class Mavi
    {
        /// <summary>
        /// Mixes static members, which all work on the shared DataConn, with instance members that
        /// use DataConn1 or keep the result of SQLQueryToTable in data and RowsCount, which the asX
        /// readers then read.
        /// </summary>
        public class Sql
        {
            /// <summary>
            /// Used only by ExecuteSQLs and SQLQuerys, and stays null until Set_DataConnS is
            /// called; while it is null those methods return 0 or null without touching the
            /// database.
            /// </summary>
            public SqlConnection DataConn1;    //Bağlantı


            /// <summary>
            /// Set by initDatabase after a successful Open, or by Set_DataConn; while it is null,
            /// ExecuteSQL and SQLQuery quietly return 0 or null.
            /// </summary>
            static public SqlConnection DataConn; //Bağlantı
            /// <summary>
            /// Applied to every command built here; SqlCommand.CommandTimeout is in seconds, so the
            /// default allows three minutes.
            /// </summary>
            static public int commandTimeout = 180; //Bağlantının Timeout Zamanı
            /// <summary>
            /// Only the isUnderIIS setter keeps AppPath in step with this flag.
            /// </summary>
            static private bool _isUnderIIS = false;
            public static String AppPath = "";
            /// <summary>
            /// When false, query errors are appended to the log file; when true they are shown in a
            /// MessageBox and not logged.
            /// </summary>
            public static Boolean messageToErrors = false;

            /// <summary>
            /// Runs before any Sql member is first used, so AppPath starts as the current working
            /// directory even if isUnderIIS is never set.
            /// </summary>
            static Sql()
            {
                AppPath = System.IO.Directory.GetCurrentDirectory();
            }

            public static bool isUnderIIS
            {
                // Each assignment recomputes AppPath: true picks the application domain's base
                // directory, false the current working directory.
                set
                {
                    _isUnderIIS = value;
                    if (_isUnderIIS == false)
                        AppPath = System.IO.Directory.GetCurrentDirectory();
                    else
                        AppPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                get
                {
                    return _isUnderIIS;
                }
            }

        /// <summary>
        /// Replaces the shared connection for every static query method at once; the connection
        /// should already be open, otherwise each call fails, is logged, and returns 0 or null.
        /// </summary>
        public static void Set_DataConn(SqlConnection FConn)
        {
            DataConn = FConn;
        }

        /// <summary>
        /// Gives this instance its own connection for ExecuteSQLs and SQLQuerys and leaves the
        /// shared one untouched.
        /// </summary>
        public void Set_DataConnS(SqlConnection FConn)
        {
            DataConn1 = FConn;
        }

        #region SQL
        /// <summary>
        /// SQL Sorgusu Çalıştırır
        /// </summary>
        /// <param name="SQL">Isleyecek SQL cümlesi</param>
        public int ExecuteSQLs(String SQL)
        {

            try
            {
                // Returns ExecuteNonQuery's count of affected rows, which is -1 for statements
                // other than INSERT, UPDATE and DELETE. A missing connection and a failed command
                // both give 0, so 0 alone does not tell success from failure.
                if (DataConn1 != null)
                {
                    SqlCommand Komut = DataConn1.CreateCommand();
                    Komut.CommandText = SQL;
                    Komut.CommandTimeout = commandTimeout;

                    return Komut.ExecuteNonQuery();

                }
                else return 0;
            }
            catch (Exception e)
            {
                // The SQL text is appended to the log entry so the failing statement can be seen;
                // in message-box mode only the exception message is shown.
                if (messageToErrors == false) Tool.ExceptionLogger("ExecuteSQL=" + e.Message + "(" + SQL + ")");
                else MessageBox.Show(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Static counterpart of ExecuteSQLs that runs on the shared DataConn, with the same return
        /// values and error handling.
        /// </summary>
        public static int ExecuteSQL(String SQL)
        {

            try
            {
                if (DataConn != null)
                {
                    SqlCommand Komut = DataConn.CreateCommand();
                    Komut.CommandText = SQL;
                    Komut.CommandTimeout = commandTimeout;

                    return Komut.ExecuteNonQuery();

                }
                else return 0;
            }
            catch (Exception e)
            {
                if (messageToErrors == false) Tool.ExceptionLogger("ExecuteSQL=" + e.Message + "(" + SQL + ")");
                else MessageBox.Show(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens and closes the connection by itself only if it was closed. The
        /// method returns null both when DataConn is null and when the query fails, so callers must
        /// null-check, as ComboDoludur does in its loop condition.
        /// </summary>
        public static DataTable SQLQuery(String SQL)
        {
            try
            {
                if (DataConn != null)
                {
                    DataTable datax = new DataTable();
                    SqlCommand Komut = DataConn.CreateCommand();
                    Komut.CommandText = SQL;
                    Komut.CommandTimeout = commandTimeout;
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(Komut);
                    dataAdapter.Fill(datax);
                    return datax;
                }
                else return null;
            }
            catch (Exception e)
            {

                if (messageToErrors == false) Tool.ExceptionLogger("SQLQuery=" + e.Message + "(" + SQL + ")");
                else MessageBox.Show(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Same as SQLQuery, but runs on this instance's DataConn1.
        /// </summary>
        public DataTable SQLQuerys(String SQL)
        {
            try
            {
                if (DataConn1 != null)
                {
                    DataTable datax = new DataTable();
                    SqlCommand Komut = DataConn1.CreateCommand();
                    Komut.CommandText = SQL;
                    Komut.CommandTimeout = commandTimeout;
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(Komut);
                    dataAdapter.Fill(datax);
                    return datax;
                }
                else return null;
            }
            catch (Exception e)
            {

                if (messageToErrors == false) Tool.ExceptionLogger("SQLQuery=" + e.Message + "(" + SQL + ")");
                else MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Holds the result of the last SQLQueryToTable call; asString and the other asX methods
        /// read it by row index and column name.
        /// </summary>
        public DataTable data = null;
        public int RowsCount = 0;
        /// <summary>
        /// Clears data and RowsCount first, so after a failure they read null and 0 rather than the
        /// previous result. It uses the shared DataConn, not DataConn1, so a null DataConn surfaces
        /// as a caught NullReferenceException. Errors are always logged here, whatever
        /// messageToErrors says.
        /// </summary>
        public void SQLQueryToTable(String SQL)
        {
            try
            {
                data = null;
                RowsCount = 0;
                DataTable datax = new DataTable();
                SqlCommand Komut = DataConn.CreateCommand();
                Komut.CommandText = SQL;
                Komut.CommandTimeout = commandTimeout;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(Komut);
                dataAdapter.Fill(datax);
                // data is assigned only after Fill completes, so a fill that throws never becomes
                // visible.
                data = datax;

                RowsCount = data.Rows.Count;
            }
            catch (Exception e)
            {
                Tool.ExceptionLogger("SQLQuery=" + e.Message + "(" + SQL + ")");

            }

        }
        #endregion
        #region String Manipulate

        /// <summary>
        /// Wraps text in single quotes and doubles each embedded quote, so O'Neil becomes
        /// 'O''Neil'. It also turns the two-character sequence backslash-n into a real line break,
        /// and null gives the empty literal ''.
        /// </summary>
        public static String STG(String edit)
        {
            if (edit != null)
                return "'" + edit.Replace("'", "''").Replace("\\n", Environment.NewLine) + "'";
            else return "''";
        }

        /// <summary>
        /// Returns the character unchanged when char.IsDigit accepts it, which includes non-ASCII
        /// decimal digits, and the null character otherwise.
        /// </summary>
        public static char SadeSayi(char key)
        {
            if (char.IsDigit(key))
            {
                return key;
            }
            else
            {
                return '\0';
            }
        }

        /// <summary>
        /// Appends a literal built from Edit to the SQL fragment, chosen by tip: 0 and 3 exact
        /// match, 1 starts-with pattern, 2 contains pattern, 4 number, 5 id, 6 time. An empty Edit,
        /// an unknown tip or a rejected value returns "" instead of the fragment, so the caller can
        /// drop the condition. Example: SQL "AD LIKE ", Edit "Ali", tip 1 gives AD LIKE 'Ali%'.
        /// </summary>
        public static String addArama(String SQL, String Edit, short tip)
        {
            if (Edit != "")
                switch (tip)
                {

                    case 0://Tam aramalı texbox ile kullan	
                        return SQL + STG(Edit);
                    case 1://isimle başlayanlar
                        return SQL + STG(Edit + '%');
                    case 2:
                        return SQL + STG('%' + Edit + '%');
                    case 3://Tam aramalı combobox ile kullan	
                        return SQL + STG(Edit);
                    case 4://Sayı
                        // Convert.ToInt32 throws on non-integer text, here and in case 5, and
                        // nothing in this method catches it. A negative number drops the
                        // condition, and this case emits the value unquoted through Say.
                        if (Convert.ToInt32(Edit) < 0) return "";
                        return SQL + Say(Edit);
                    case 5://Id
                        if (Convert.ToInt32(Edit) < 1) return "";
                        return SQL + STG(Edit);
                    case 6://Zaman
                        // A zero time is treated as no filter.
                        if (Edit == "00:00:00") return "";
                        return SQL + STG(Edit);

                }
            return "";

        }

        /// <summary>
        /// Produces an unquoted numeric literal from text written in Turkish number style. Dots are
        /// dropped as thousand separators and commas become the decimal point, so "1.234,56"
        /// becomes 1234.56; all other characters pass through unchanged.
        /// </summary>
        public static String Say(String edit)
        {


            String tutar = "";
            // A null input becomes the SQL keyword null.
            if (edit == null) return "null";
            for (int i = 0; i < edit.Length; i++)
            {
                if (edit.Substring(i, 1) != "." && edit.Substring(i, 1) != ",")
                {
                    tutar = tutar + edit.Substring(i, 1);
                }
                if (edit.Substring(i, 1) == ",")
                {
                    tutar = tutar + ".";
                }
            }
            // Empty input leaves tutar empty after the loop; replacing it with null keeps the
            // statement valid.
            if (edit == "")
            {
                tutar = "null";
            }

            return tutar;
        }

        public static String Say(Int32 edit)
        {
            return edit.ToString();
        }


        /// <summary>
        /// Parses the text with Convert.ToDateTime under the current culture and renders it as a
        /// quoted yyyy-MM-dd HH:mm:ss literal. Empty or null input gives unquoted null, and
        /// unparseable text throws FormatException.
        /// </summary>
        public static String TrhSql(String edit)
        {
            if (edit == "" || edit == null)
                return "null";


            return "'" + Convert.ToDateTime(edit).ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        public static String TrhSql(DateTime edit)
        {
            return "'" + edit.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// Gives exactly the same output as TrhSql, for both overloads.
        /// </summary>
        public static String DateTimeSql(String edit)
        {
            if (edit == "" || edit == null)
                return "null";


            return "'" + Convert.ToDateTime(edit).ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        public static String DateTimeSql(DateTime edit)
        {
            return "'" + edit.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }


        /// <summary>
        /// Like DateTimeSql but keeps only the yyyy-MM-dd part, so any time of day is dropped.
        /// </summary>
        public static String DateSql(String edit)
        {
            if (edit == "" || edit == null)
                return "null";


            return "'" + Convert.ToDateTime(edit).ToString("yyyy-MM-dd") + "'";
        }

        public static String DateSql(DateTime edit)
        {
            return "'" + edit.ToString("yyyy-MM-dd") + "'";
        }

        #endregion

        /// <summary>
        /// data must be non-null and RowIndex below RowsCount, or the indexer throws; a database
        /// NULL reads as an empty string.
        /// </summary>
        public String asString(int RowIndex, String FieldName)
        {
            return data.Rows[RowIndex][FieldName].ToString();
        }
        /// <summary>
        /// The value passes through its string form, so a DBNull becomes an empty string and throws
        /// FormatException.
        /// </summary>
        public int asInt32(int RowIndex, String FieldName)
        {
            return Convert.ToInt32(data.Rows[RowIndex][FieldName].ToString());
        }
        /// <summary>
        /// Parses as Int16 before widening to int, so values outside -32768 to 32767 throw
        /// OverflowException even though the return type is int.
        /// </summary>
        public int asInt16(int RowIndex, String FieldName)
        {
            return Convert.ToInt16(data.Rows[RowIndex][FieldName].ToString());
        }
        public Int64 asInt64(int RowIndex, String FieldName)
        {
            return Convert.ToInt64(data.Rows[RowIndex][FieldName].ToString());
        }
        public double asFloat(int RowIndex, String FieldName)
        {
            return Convert.ToDouble(data.Rows[RowIndex][FieldName].ToString());
        }
        /// <summary>
        /// Works for bit columns because their string form is True or False; numeric text such as 1
        /// throws FormatException.
        /// </summary>
        public bool asBool(int RowIndex, String FieldName)
        {
            return Convert.ToBoolean(data.Rows[RowIndex][FieldName].ToString());
        }

        /// <summary>
        /// Reads Server, DbName, User and Pass from the SERVER section of Ayar.ini, builds a
        /// connection string and opens it. Returns null when the file is missing, the server entry
        /// is empty or opening fails, and logs only the last case. The IsUnderIIS argument only
        /// picks where to look for the file; it changes neither the isUnderIIS property nor
        /// AppPath.
        /// </summary>
        public static System.Data.SqlClient.SqlConnection initDatabase(bool IsUnderIIS)
        {
            String Server = "";
            String DataBaseName = "";
            String User = "";
            String Pass = "";
            System.Data.SqlClient.SqlConnection SConn = null;
            try
            {


                String path = "";
                // Only the current-directory branch inserts a backslash before the file name; the
                // base-directory branch appends it directly.
                if (IsUnderIIS == false)
                    path = System.IO.Directory.GetCurrentDirectory() + @"\" + "Ayar.ini";
                else
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Ayar.ini";

                IniFile myinifile = new IniFile();
                if (System.IO.File.Exists(path))
                {
                    myinifile.Load(path);
                    Server = myinifile.GetKeyValue("SERVER", "Server");
                    DataBaseName = myinifile.GetKeyValue("SERVER", "DbName");
                    User = myinifile.GetKeyValue("SERVER", "User");
                    Pass = myinifile.GetKeyValue("SERVER", "Pass");
                }
                else return null;
            }
            catch (Exception e)
            {
                // A load failure is only logged. Execution continues with whatever values were
                // read before the error, and an empty Server then makes the method return null.
                Tool.ExceptionLogger("initDatabase= Ayar.ini Dosyasını Yüklerken Hata Oluştu" + e.Message);
            }
            if (Server != "")
            {
                String connectionString;
                // A non-empty User selects SQL Server login with the stored password; otherwise
                // Windows integrated security is used. Both variants enable
                // MultipleActiveResultSets.
                if (User != "")
                {
                    connectionString =
                    "Data Source=" + Server + ";Initial Catalog=" + DataBaseName + ";" + "Persist Security Info=True;User Id=" + User + ";Password=" + Pass + ";MultipleActiveResultSets=true;";
                }
                else
                {
                    connectionString =
                  "Data Source=" + Server + ";Initial Catalog=" + DataBaseName + ";" + "Integrated Security=SSPI;Persist Security Info=False;MultipleActiveResultSets=true;";
                }
                SConn = new System.Data.SqlClient.SqlConnection(connectionString);
                try
                {
                    SConn.Open();
                    // DataConn is replaced only after Open succeeds, so a failed attempt leaves
                    // any earlier shared connection in place.
                    DataConn = SConn;
                    return SConn;

                }
                catch (Exception e)
                {
                    Tool.ExceptionLogger("Veritabanı Bağlantısı Kurulamadı. &&" + e.Message);
                    return null;
                }
            }
            else return null;

        }


    }

    public static class Tool
    {

        /// <summary>
        /// Pairs a display text with a value for ComboBox items; ToString returns Text because a
        /// ComboBox shows each item's ToString when no DisplayMember is set. The constructor takes
        /// the value as a string, although Value is typed object.
        /// </summary>
        public class ComboboxItem
        {
            private string text;
            private object value;

            public string Text
            {
                get { return text; }
                set { text = value; }
            }

            public object Value
            {
                get { return value; }
                set { this.value = value; }
            }

            public ComboboxItem(string text, string value)
            {
                Text = text;
                Value = value;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// SQL Tabaloruda Combo nesnesine dolduran nesne
        /// </summary>
        /// <param name="Table">Tablo Adı.</param> 
        /// <param name="Filed">Alanlar</param> 

        public static object[] ComboDoludur(String Table, String Filed)
        {
            // Runs select Filed from Table on the shared connection and makes one item per row,
            // with the trimmed column as text and an empty value. Filed is also the column name
            // read back, so it must be a single column whose result name matches it. A null result
            // from SQLQuery yields an empty array.
            System.Data.DataTable dt = Mavi.Sql.SQLQuery("select " + Filed + " from " + Table);
          List<ComboboxItem> a = new List<ComboboxItem>();
            for (int i = 0; dt != null && i < dt.Rows.Count; i++)
            {
                a.Add(new ComboboxItem(dt.Rows[i][Filed].ToString().Trim(),""));
            }
            return a.ToArray();
        }
        public static object[] ComboDoludur(String Table, String Field, String whereCond)
        {
            // whereCond is appended after a space, so it must carry its own WHERE keyword; an
            // empty string works.
            System.Data.DataTable dt = Mavi.Sql.SQLQuery("select " + Field + " from " + Table + " " + whereCond);
            List<ComboboxItem> a = new List<ComboboxItem>();
            for (int i = 0; dt != null && i < dt.Rows.Count; i++)
            {
                a.Add(new ComboboxItem(dt.Rows[i][Field].ToString().Trim(), ""));
            }
            return a.ToArray();
        }

        /// <summary>
        /// Fileds must select both KeyField and ValueFiled; KeyField becomes the displayed Text and
        /// ValueFiled becomes Value, each trimmed.
        /// </summary>
        public static object[] ComboDoludur(String Table, String Fileds, String KeyField, String ValueFiled, String whereCond)
        {
            System.Data.DataTable dt = Mavi.Sql.SQLQuery("select " + Fileds + " from " + Table + " " + whereCond);
            List<ComboboxItem> a = new List<ComboboxItem>();
            for (int i = 0; dt != null && i < dt.Rows.Count; i++)
            {
                a.Add(new ComboboxItem(dt.Rows[i][KeyField].ToString().Trim(), dt.Rows[i][ValueFiled].ToString().Trim()));
            }
            return a.ToArray();
        }

        /// <summary>
        /// Convert.ToDateTime returns a value of unspecified kind, which ToUniversalTime treats as
        /// local time. The quoted ISO form has a literal T and Z, so 14:30 local on a UTC+3 machine
        /// becomes 11:30:00Z; empty or null gives unquoted null.
        /// </summary>
        public static String TrhGoogle(String edit)
        {
            if (edit == "" || edit == null)
                return "null";


            return "'" + Convert.ToDateTime(edit).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "'";
        }

        public static String TrhGoogle(DateTime edit)
        {
            return "'" + edit.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "'";
        }

        #region convert functions
        /// <summary>
        /// Tries each listed pattern exactly under the current culture, so month names in the MMMM
        /// patterns must be in that culture's language. Any failure, including null input, returns
        /// midnight of 1 January 1800 as a sentinel instead of throwing, so callers must compare
        /// against it.
        /// </summary>
        public static DateTime StrToDate(string Date)
        {
            try
            {
                String[] dateFormats = { "dd.MM.yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd-MM-yyyy", "dd MMMM yyyy", "dd MMMM", "d MMMM yyyy", "d.M.yyyy", "M/d/yyyy", "d/M/yyyy", "dd MM yyyy", "MM dd yyyy" };
                return DateTime.ParseExact(Date, dateFormats, CultureInfo.CurrentCulture, DateTimeStyles.None);
            }
            catch
            {
                return new DateTime(1800, 1, 1, 0, 0, 0, 0);
            }

        }

        /// <summary>
        /// Same sentinel behaviour as StrToDate. Date-only inputs give midnight, and times are
        /// accepted only as 24-hour HH:mm:ss after the three listed date forms.
        /// </summary>
        public static DateTime StrToDateTime(string datetime)
        {
            try
            {
                String[] dateFormats = { "dd.MM.yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd-MM-yyyy", "dd MMMM yyyy", "dd MMMM", "d MMMM yyyy", "d.M.yyyy", "M/d/yyyy", "d/M/yyyy", "dd MM yyyy", "MM dd yyyy",
                                         "dd.MM.yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
                return DateTime.ParseExact(datetime, dateFormats, CultureInfo.CurrentCulture, DateTimeStyles.None);
            }
            catch
            {
                return new DateTime(1800, 1, 1, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Uses int.TryParse with the current culture; null, empty, decimal or out-of-range text
        /// returns def.
        /// </summary>
        public static int StrToIntDef(string s, int def)
        {
            int i;
            if (int.TryParse(s, out i))
                return i;
            else
                return def;
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for null rather than def. It rounds doubles to the nearest even
        /// value on a tie, so 12.5 gives 12 and 12.7 gives 13. DBNull and strings such as "12.7"
        /// throw, and so fall back to def.
        /// </summary>
        public static int ObjToIntDef(object s, int def)
        {
            int i;
            try
            {
                i = Convert.ToInt32(s);
            }
            catch
            {
                i = def;
            }
            return i;
        }
        /// <summary>
        /// Strings must be True or False in any letter case, and numbers convert as nonzero meaning
        /// true. The string "1" and DBNull fall back to def, while null gives false.
        /// </summary>
        public static bool ObjToBoolDef(object s, bool def)
        {
            bool i;
            try
            {
                i = Convert.ToBoolean(s);
            }
            catch
            {
                i = def;
            }
            return i;
        }

        /// <summary>
        /// double.TryParse reads separators by the current culture, so "1,5" is 1.5 under Turkish
        /// settings.
        /// </summary>
        public static double StrToDoubleDef(string s, double def)
        {
            double i;
            if (double.TryParse(s, out i))
                return i;
            else
                return def;
        }
        /// <summary>
        /// As with ObjToIntDef, null gives 0 rather than def, and strings are parsed with the
        /// current culture.
        /// </summary>
        public static double ObjToDoubleDef(object s, double def)
        {
            double i;
            try
            {
                i = Convert.ToDouble(s);
            }
            catch
            {
                i = def;
            }
            return i;
        }

        /// <summary>
        /// Matches member names case-insensitively; an unknown name throws ArgumentException, and
        /// numeric text is accepted even if no member has that value.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        #endregion

        #region Exception Log

        static string LogPath = System.Windows.Forms.Application.StartupPath + @"\ExeptionLog.txt";

        /// <summary>
        /// Appends one line per call to a log file at a fixed absolute path, opening and closing
        /// the file each time. Any failure, including a missing folder, is swallowed so logging
        /// never throws into the caller.
        /// </summary>
        public static void ExceptionLogger(string e)
        {
            try
            {
                // Frame 1 of this trace is the method that called ExceptionLogger; its name goes
                // into the entry together with the managed thread id.
                StackTrace stackTrace = new StackTrace();           // get call stack
                
                if (Sql.AppPath == "")
                    Sql.AppPath = AppDomain.CurrentDomain.BaseDirectory;
                StreamWriter sw = new StreamWriter(@"c:\TalveRio\ExeptionLog.txt", true);
                sw.WriteLine("[" + DateTime.Now.ToString() + "]" + " : " + "MethodName=" + stackTrace.GetFrame(1).GetMethod().Name + "/" + System.Threading.Thread.CurrentThread.ManagedThreadId + " : " + "ExMesseage=" + e);
                sw.Close();
            }
            catch { }
        }
        #endregion

        #region Web


        /// <summary>
        /// Returns the value of UniqID.ThumbPrint, or an empty string if producing it throws.
        /// </summary>
        public static string GetUniqID()
        {
            try
            {
                return UniqID.ThumbPrint.Value();
            }
            catch { return ""; }


        }

        /// <summary>
        /// HttpUtility encodes spaces as + and other characters as UTF-8 percent escapes.
        /// </summary>
        public static string UrlEncode(String url)
        {
            return HttpUtility.UrlEncode(url);
        }

        public static string UrlDecode(String url)
        {
            return HttpUtility.UrlDecode(url);
        }

        #endregion

        #region String Function
        /// <summary>
        /// Keeps only ASCII digits, so "05 (32) 1-1" gives "053211"; empty or null gives "".
        /// </summary>
        public static string FilterNumbers(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            string str = "";
            foreach (char i in input)
            {
                if ("0123456789".IndexOf(i) > -1)
                {
                    str += i;
                }
            }
            return str;
        }

        /// <summary>
        /// Strips the text to ASCII digits and then converts it, so "a1b2c3" gives 123 and a minus
        /// sign is lost. No digits, or more digits than fit in an int, give 0.
        /// </summary>
        public static int FilterNumber(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }
            string str = "";
            foreach (char i in input)
            {
                if ("0123456789".IndexOf(i) > -1)
                {
                    str += i;
                }
            }
            return ObjToIntDef(str, 0);
        }

        /// <summary>
        /// Keeps digits, dots and commas and returns the text without converting it.
        /// </summary>
        public static string FilterNumbersDouble(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            string str = "";
            foreach (char i in input)
            {
                if ("0123456789.,".IndexOf(i) > -1)
                {
                    str += i;
                }
            }
            return str;
        }

        public static double FilterNumberDouble(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }
            string str = "";
            foreach (char i in input)
            {
                if ("0123456789.,".IndexOf(i) > -1)
                {
                    str += i;
                }
            }
            // Conversion goes through ObjToDoubleDef under the current culture, so whether the dot
            // or the comma is the decimal separator depends on the machine; unparseable text gives
            // 0.
            return ObjToDoubleDef(str, 0);
        }

        #endregion

        #region IO
        /// <summary>
        /// Milliseconds since the start of year 1 in local time; subtracting two results gives
        /// elapsed milliseconds.
        /// </summary>
        public static Int64 getMiliseconds()
        {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Reads from the stream's current position in 1 KB chunks until Read returns 0 and leaves
        /// the stream open.
        /// </summary>
        public static byte[] Stream2Byte(Stream ss)
        {
            byte[] buffer = new byte[1024];
            // Starting at 5 MB capacity means inputs up to that size never force the buffer to
            // grow.
            MemoryStream memStream = new MemoryStream(1024 * 1024 * 5);
            int bytesRead;
            while ((bytesRead = ss.Read(buffer, 0, buffer.Length)) > 0)
                memStream.Write(buffer, 0, bytesRead);
            return memStream.ToArray();
        }

        /// <summary>
        /// Writes the HTML as UTF-16 with a byte order mark to one fixed file in the current
        /// directory, overwriting it on each call, then starts Chrome in incognito mode on it. A
        /// failure to start the browser throws to the caller.
        /// </summary>
        public static void openAtChrome(String data)
        {
            String fileName = Directory.GetCurrentDirectory() + "\\" + "abc" + ".html";
            File.WriteAllText(fileName, data, Encoding.Unicode);
            System.Diagnostics.Process.Start("Chrome.exe", "--incognito " + fileName);
        }

        #endregion

        #region Compress - Base64

        public static byte[] CompressGzip(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // The GZipStream is told to leave memory open and is disposed first, which writes
                // the gzip trailer; calling ToArray inside this using would give an incomplete
                // archive.
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Input that is not valid gzip throws InvalidDataException while it is being read.
        /// </summary>
        public static byte[] DeCompressGzip(byte[] gzip)
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }
        #endregion

        public static String HtmlDecode(string html)
        {
            return HttpUtility.HtmlDecode(html);
        }
        public static String HtmlEncode(string html)
        {
            return HttpUtility.HtmlEncode(html);
        }

        /// <summary>
        /// Spells an amount in Turkish capital words, with TL and Kr. suffixes when para is true.
        /// The integer part is padded to 18 digits and read as six groups of three, each taking its
        /// scale word from ussalk; the kuruş are the two decimals after rounding. Example: 1250.75
        /// with para gives BİNİKİYÜZELLİ TL YETMİŞBEŞ Kr.
        /// </summary>
        public static string yaziyaCevir(decimal tutar, bool para)
        {
            // F2 rounds to two decimals and may use either separator depending on the culture;
            // turning dots into commas makes the IndexOf(',') split work under both.
            string SayiDegeri = tutar.ToString("F2").Replace('.', ',');
            string TLTutari, KurusTutari, sonuc = "";
            TLTutari = SayiDegeri.Substring(0, SayiDegeri.IndexOf(','));
            KurusTutari = SayiDegeri.Substring(SayiDegeri.IndexOf(',') + 1, 2);

            String[] birler = { "", "BİR", "İKİ", "ÜÇ", "DÖRT", "BEŞ", "ALTI", "YEDİ", "SEKİZ", "DOKUZ" };
            String[] onlar = { "", "ON", "YİRMİ", "OTUZ", "KIRK", "ELLİ", "ALTMIŞ", "YETMİŞ", "SEKSEN", "DOKSAN" };
            String[] ussalk = { "KATRİLYON", "TRİLYON", "MİLYAR", "MİLYON", "BİN", "" };
            int grupSayisi = 6;
            TLTutari = TLTutari.PadLeft(grupSayisi * 3, '0');
            for (int i = 0; i < grupSayisi * 3; i += 3)
            {
                String tmpSonuc = "";
                if (TLTutari.Substring(i, 1) != "0") tmpSonuc = tmpSonuc + birler[Convert.ToInt32(TLTutari.Substring(i, 1))] + "YÜZ";
                // One hundred is spelled YÜZ, not BİRYÜZ; one thousand is handled the same way
                // once the scale word is added.
                if (tmpSonuc == "BİRYÜZ") tmpSonuc = "YÜZ";
                tmpSonuc += onlar[Convert.ToInt32(TLTutari.Substring(i + 1, 1))];
                tmpSonuc += birler[Convert.ToInt32(TLTutari.Substring(i + 2, 1))];
                if (tmpSonuc != "") tmpSonuc += ussalk[i / 3];
                // Only the thousands group can produce BİRBİN, so 1250 starts with BİN.
                if (tmpSonuc == "BİRBİN") tmpSonuc = "BİN";
                sonuc += tmpSonuc;
            }
            if (para == true)
            {
                // TL is added only when there is an integer part, so 0.50 reads ELLİ Kr. with no
                // TL.
                if (sonuc != "") sonuc += " TL ";
            }
            int len = sonuc.Length;
            if (KurusTutari.Substring(0, 1) != "0") sonuc += onlar[Convert.ToInt32(KurusTutari.Substring(0, 1))];
            if (KurusTutari.Substring(1, 1) != "0") sonuc += birler[Convert.ToInt32(KurusTutari.Substring(1, 1))];
            // len marks where the kuruş words start; if none were added, SIFIR Kr. follows, so
            // 5.00 gives BEŞ TL SIFIR Kr. Without para, a zero amount becomes SIFIR.
            if (para == true)
            {
                if (sonuc.Length > len)
                    sonuc += " Kr.";
                else
                    sonuc += "SIFIR Kr.";
            }
            else
                if (tutar == 0)
                sonuc = "SIFIR";

            return sonuc;
        }

        /// <summary>
        /// Builds and shows a modal OK/Cancel dialog pre-filled with value; Enter and Escape
        /// trigger the buttons through AcceptButton and CancelButton.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // The width is recomputed after the controls are added, so the auto-sized label's
            // right edge is known; the dialog stays at least 300 pixels wide.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // value is overwritten with the box text whether OK or Cancel was chosen, so callers
            // must check the returned DialogResult.
            value = textBox.Text;
            return dialogResult;
        }



    }
    }

}
