/*
 * Turns values of type object into strings, ints, bools, floats and dates, and escapes strings for
 * HTML and JavaScript output. Float parsing for Input and Output, and Output's int parsing, go
 * through the private Common class. The string, number and bool conversions return an empty
 * string, 0 or false instead of throwing on null or unparseable input, while the Output escapers
 * and Valid.Num need non-null input. Input.GetTable copies an IDataReader into a DataTable.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;

namespace AldaTix.BLL
{
    public class IO
    {
        static IO()
        {
        }
        public class Input
        {
            static Input()
            {
            }
            public static string Str(object o)
            {
                if (o == null)
                    return string.Empty;
                return o.ToString();
            }
            /// <summary>
            /// Keeps the first max characters; a negative max makes Substring throw. Null gives an
            /// empty string.
            /// </summary>
            public static string Str(object o, int max)
            {
                string s = IO.Input.Str(o);
                if (s.Length <= max)
                    return s;
                return s.Substring(0, max);
            }
            /// <summary>
            /// Parsed with int.TryParse under the thread culture, so text such as "12.5", or a
            /// value above int.MaxValue, gives 0, the same as a failure.
            /// </summary>
            public static int Num(object o)
            {
                if (o == null)
                    return 0;
                string s = o.ToString();
                int num = 0;
                int.TryParse(s, out num);
                return num;
            }
            /// <summary>
            /// True only when the text, lowercased, is exactly "true"; every other non-null value
            /// gives false.
            /// </summary>
            public static bool Bool(object o)
            {
                if (o == null)
                    return false;
                string str = o.ToString().ToLower();
                o = str == "true" ? "1" : "0";
                return IO.Input.Num(o) != 0;
            }
            public static float Num(object o, int afterDot)
            {
                return IO.Common.Num(o, afterDot);
            }
            public static DateTime DateT(object o)
            {
                // Null gives the current local time, but text that fails to parse gives DateTime's
                // default value, year 1, which TryParse leaves in result.
                if (o == null)
                    return DateTime.Now;
                string s = o.ToString();
                DateTime result = new DateTime();
                // The calling thread's cultures are changed for this parse only and put back
                // before return.
                CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("he-IL", true);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");
                CultureInfo provider = new CultureInfo("he-IL", true);
                // The short date pattern sets the order of numeric dates, so they are read
                // month first.
                provider.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
                DateTime.TryParse(s, provider, DateTimeStyles.None, out result);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                return result;
            }

            /// <summary>
            /// Reads the reader's remaining rows; the caller still owns the reader and has to close
            /// it. A column name repeated in the schema is added once, and its values come from the
            /// column the reader finds by that name.
            /// </summary>
            public static DataTable GetTable(IDataReader _reader)
            {
                DataTable schemaTable = _reader.GetSchemaTable();
                DataTable dataTable = new DataTable();
                System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                for (int index = 0; index < schemaTable.Rows.Count; ++index)
                {
                    DataColumn dataColumn = new DataColumn();
                    if (!dataTable.Columns.Contains(schemaTable.Rows[index]["ColumnName"].ToString()))
                    {
                        dataColumn.ColumnName = schemaTable.Rows[index]["ColumnName"].ToString();
                        // A Unique column makes adding a row throw when the reader repeats a
                        // value, and AllowDBNull false makes a null fail.
                        dataColumn.Unique = Convert.ToBoolean(schemaTable.Rows[index]["IsUnique"]);
                        dataColumn.AllowDBNull = Convert.ToBoolean(schemaTable.Rows[index]["AllowDBNull"]);
                        dataColumn.ReadOnly = Convert.ToBoolean(schemaTable.Rows[index]["IsReadOnly"]);
                        arrayList.Add(dataColumn.ColumnName);
                        dataTable.Columns.Add(dataColumn);
                    }
                }
                while (_reader.Read())
                {
                    DataRow row = dataTable.NewRow();
                    for (int i = 0; i < arrayList.Count; ++i)
                        row[(string)arrayList[i]] = _reader[(string)arrayList[i]];
                    dataTable.Rows.Add(row);
                }
                return dataTable;
            }
        }
        public class Output
        {
            static Output()
            {
            }
            public static string Html(string s)
            {
                return IO.Output.Html(s, false);
            }
            /// <summary>
            /// Angle brackets are escaped before newlines turn into &lt;br/&gt;, so the added tag
            /// survives: "a&lt;b\n" becomes "a&amp;lt;b&lt;br/&gt;". Quotes are escaped in both
            /// modes.
            /// </summary>
            public static string Html(string s, bool canContainHtml)
            {
                if (!canContainHtml)
                    s = s.Replace("<", "&lt;").Replace(">", "&gt;").Replace("\n", "<br/>");
                return s.Replace("\"", "&quot;").Replace("'", "&#39;");
            }
            /// <summary>
            /// \r\n turns into a single \n escape, so a Windows line break and a bare newline give
            /// the same output inside a string literal delimited by either quote.
            /// </summary>
            public static string Js(string s)
            {
                // Backslash is doubled first so the escapes added later are not doubled again; a
                // lone \n or \r is escaped too.
                return s.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\"", "\\\"").Replace("'", "\\'").Replace(">", "\\u003E");
            }
            public static int Num(object o)
            {
                return IO.Common.Num(o);
            }
            public static float Num(object o, int afterDot)
            {
                return IO.Common.Num(o, afterDot);
            }
        }
        private class Common
        {
            public static int Num(object o)
            {
                if (o == null)
                    return 0;
                string s = o.ToString();
                int result;
                int.TryParse(s, out result);
                return result;
            }
            /// <summary>
            /// Math.Round rounds half to even, so "2.5" with afterDot 0 gives 2. An afterDot
            /// outside 0 to 15 makes it throw, but only for text that parses. The cast to float can
            /// drop digits past about seven significant places.
            /// </summary>
            public static float Num(object o, int afterDot)
            {
                if (o == null)
                    return 0.0f;
                string s = o.ToString();
                double result;
                // Parsing uses the thread culture.
                if (double.TryParse(s, out result))
                    result = Math.Round(result, afterDot);
                else
                    result = 0.0;
                return (float)result;
            }
        }
        public class Valid
        {
            static Valid()
            {
            }
            /// <summary>
            /// Digits only, so empty text, a sign or a dot fails. "99999999999" passes here, yet
            /// Input.Num gives 0 for it.
            /// </summary>
            public static bool Num(object o)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^\\d+$");
                return regex.IsMatch(o.ToString());
            }
        }
    }
}
