/*
 * Pins down the IO helpers: Input turns raw strings and data readers into values, falling back to
 * defaults on bad input. Output escapes text for HTML and script, and Valid checks for digit-only
 * input.
 */
using System;
using System.Data;
using AldaTix.BLL;
using Xunit;

namespace AldaTix.Tests
{
    public class IOTests
    {
        [Fact]
        public void InputParsesLooseValues()
        {
            Assert.Equal(string.Empty, IO.Input.Str(null));
            Assert.Equal("Ald", IO.Input.Str("AldaTix", 3));
            Assert.Equal("Al", IO.Input.Str("Al", 3));
            // A leading space is accepted but a decimal point is not: " 42" gives 42 while "3.5"
            // and null give 0. Bool is true for "TRUE" but not for "1".
            Assert.Equal(42, IO.Input.Num(" 42"));
            Assert.Equal(0, IO.Input.Num("3.5"));
            Assert.Equal(0, IO.Input.Num(null));
            Assert.True(IO.Input.Bool("TRUE"));
            Assert.False(IO.Input.Bool("1"));
            Assert.False(IO.Input.Bool(null));
            Assert.Equal(2.3f, IO.Input.Num("2.345", 1));
        }

        [Fact]
        public void DateTReadsMonthFirstAndFallsBack()
        {
            // The month comes first, so 04/03/2020 is 3 April. Unparsable text gives
            // DateTime.MinValue and null gives the current time.
            Assert.Equal(new DateTime(2020, 4, 3), IO.Input.DateT("04/03/2020"));
            Assert.Equal(new DateTime(2020, 12, 31), IO.Input.DateT("12/31/2020"));
            Assert.Equal(DateTime.MinValue, IO.Input.DateT("not a date"));
            Assert.True((DateTime.Now - IO.Input.DateT(null)).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void GetTableCopiesColumnsAndRows()
        {
            var source = new DataTable();
            source.Columns.Add("ID", typeof(int)).AllowDBNull = false;
            source.Columns.Add("Name", typeof(string));
            source.Rows.Add(1, "Dana");
            source.Rows.Add(2, null);

            // GetTable must keep the column order and AllowDBNull from the reader's schema and
            // turn a null value into DBNull.
            DataTable table = IO.Input.GetTable(source.CreateDataReader());

            Assert.Equal(new[] { "ID", "Name" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            Assert.False(table.Columns["ID"].AllowDBNull);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Dana", table.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
        }

        [Fact]
        public void OutputEscapesForHtmlAndScript()
        {
            // When the second argument is true, angle brackets pass through but quotes are still
            // escaped.
            Assert.Equal("&lt;b&gt;&quot;x&#39;<br/>", IO.Output.Html("<b>\"x'\n"));
            Assert.Equal("<b>&quot;x&#39;", IO.Output.Html("<b>\"x'", true));
            // A CR LF pair becomes one escaped newline, while a CR that follows a LF is kept as an
            // escaped CR. The > becomes a Unicode escape.
            Assert.Equal("a\\\\b\\n\\t\\\"\\'\\u003E\\n\\r", IO.Output.Js("a\\b\r\n\t\"'>\n\r"));
            Assert.Equal(7, IO.Output.Num("7"));
            Assert.Equal(0, IO.Output.Num("seven"));
            Assert.Equal(1.5f, IO.Output.Num("1.49", 1));
        }

        [Fact]
        public void ValidNumAcceptsPlainDigitsOnly()
        {
            // Leading zeros pass; a minus sign, empty text or an inner space fails.
            Assert.True(IO.Valid.Num("0123"));
            Assert.True(IO.Valid.Num(45));
            Assert.False(IO.Valid.Num("-1"));
            Assert.False(IO.Valid.Num(""));
            Assert.False(IO.Valid.Num("1 2"));
        }
    }
}
