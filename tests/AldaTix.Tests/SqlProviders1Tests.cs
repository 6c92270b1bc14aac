/*
 * Tests SqlProviders1 against a SqlServerStandIn.Server that one fixture per class builds from
 * db/schema.sql and the test data script, starts, and disposes after the class's tests finish. The
 * tests read sp_get_items through the table, data set, boolean and scalar loaders. They then check
 * that a missing procedure gives empty results, a zero scalar and one sp_get_logs row per failed
 * call.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using AldaTix.BLL;
using Xunit;

namespace AldaTix.Tests
{
    public class SqlServerStandInFixture : IDisposable
    {
        public SqlServerStandIn.Server Server { get; }
        public string ConnectionString { get; }

        public SqlServerStandInFixture()
        {
            string root = AppContext.BaseDirectory;
            // Climbs from the build output directory until a folder holding db/schema.sql appears;
            // TrimEnd drops a trailing separator so GetDirectoryName yields the parent, and a null
            // parent at the root throws.
            while (!File.Exists(Path.Combine(root, "db", "schema.sql")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new FileNotFoundException("db/schema.sql");
            }
            this.Server = new SqlServerStandIn.Server(Path.Combine(root, "db", "schema.sql"), Path.Combine(root, "tests", "AldaTix.Tests", "sql", "test_data.sql"));
            // The port number returned by Start(0) is placed after the host, separated by a comma
            // as SqlClient expects.
            this.ConnectionString = "Data Source=127.0.0.1," + this.Server.Start(0) + ";Initial Catalog=test;User ID=sa;Password=x";
        }

        public void Dispose()
        {
            this.Server.Dispose();
        }
    }

    public class SqlProviders1Tests : IClassFixture<SqlServerStandInFixture>
    {
        private readonly SqlProviders1 provider;
        private readonly SqlProviders1 onePooledConnection;

        public SqlProviders1Tests(SqlServerStandInFixture fixture)
        {
            this.provider = new SqlProviders1 { RawConnectionString = fixture.ConnectionString };
            // Connect Timeout=5 bounds how long a call waits for the single pooled connection, so
            // a connection left open fails the test instead of hanging it.
            this.onePooledConnection = new SqlProviders1 { RawConnectionString = fixture.ConnectionString + ";Max Pool Size=1;Connect Timeout=5" };
        }

        private static ListDictionary Items(int minId, string nameLike)
        {
            ListDictionary parameters = new ListDictionary();
            parameters.Add("@min_id", minId);
            parameters.Add("@name_like", nameLike);
            return parameters;
        }

        [Fact]
        public void ProcedureRowsComeBackAsTableAndAsDataSet()
        {
            DataTable table = this.provider.LoadFromSqlDataTable("sp_get_items", Items(2, "%"));
            DataSet dataSet = this.provider.LoadFromSqlDataSet("sp_get_items", Items(1, "p%"));

            Assert.Equal(new[] { "id", "name", "price" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // With min id 2 the rows are ids 2 and 3, and ink's null price arrives as
            // DBNull.Value.
            Assert.Equal(new object[] { 2, "ink", DBNull.Value }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { 3, "pad", 4.25 }, table.Rows[1].ItemArray);
            Assert.Equal(2, table.Rows.Count);
            DataTable fromSet = Assert.Single(dataSet.Tables.Cast<DataTable>());
            Assert.Equal(new[] { "pen", "pad" }, fromSet.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(1.5, fromSet.Rows[0]["price"]);
        }

        [Fact]
        public void LoadFromSqlTellsWhetherRowsCameBackAndScalarGivesTheFirstValue()
        {
            Assert.True(this.provider.LoadFromSql("sp_get_items", Items(3, "%")));
            // Min id 3 still matches the row pad and min id 4 matches none, so the result is
            // false.
            Assert.False(this.provider.LoadFromSql("sp_get_items", Items(4, "%")));
            // The scalar is the first column of the first row, which is id 2.
            Assert.Equal(2, this.provider.LoadFromSqlScalar("sp_get_items", Items(2, "%")));
        }

        [Fact]
        public void MissingProcedureGivesEmptyResultsAndLogRowsAndFreesTheConnection()
        {
            // With one pooled connection, logging and the next call wait for a connection that
            // a failed call did not close.
            DataTable table = this.onePooledConnection.LoadFromSqlDataTable("sp_missing", Items(1, "%"));
            object scalar = this.onePooledConnection.LoadFromSqlScalar("sp_missing", Items(1, "%"));

            Assert.Empty(table.Columns);
            Assert.Empty(table.Rows);
            Assert.Equal(0, scalar);
            // The table call's failure is logged under the LoadFromSqlDataSet name.
            Assert.Equal(new[]
            {
                "SqlProviders1;LoadFromSqlDataSet;sp=sp_missing;ex.Message=Could not find stored procedure 'sp_missing'.",
                "SqlProviders1;LoadFromSqlScalar;sp=sp_missing;ex.Message=Could not find stored procedure 'sp_missing'."
            }, this.onePooledConnection.LoadFromSqlDataTable("sp_get_logs", null).Rows.Cast<DataRow>().Select(r => (string)r["mess_desc"]));
        }
    }
}
