// A stand-in for SQL Server: the database side. Tables and procedure bodies run on an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class ResultSet
    {
        public string[] Names;
        public List<object[]> Rows = new List<object[]>();
    }

    public class ServerError : Exception
    {
        public int Number;
        public byte State;

        public ServerError(int number, byte state, string message) : base(message)
        {
            this.Number = number;
            this.State = state;
        }
    }

    public class Procedure
    {
        public string Name;
        public string Body;
        public List<string> ParameterNames = new List<string>();
        public Dictionary<string, object> Defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public class Database : IDisposable
    {
        private static readonly Regex GoLine = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        private static readonly Regex CreateProc = new Regex(@"^(?:\s*--[^\n]*\n)*\s*CREATE\s+PROC(?:EDURE)?\s+([\w\[\].]+)(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex ParamDecl = new Regex(@"(@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*('(?:[^']|'')*'|[^,\s)]+))?", RegexOptions.IgnoreCase);
        /// <summary>
        /// The database lives only in memory, so every table and row disappears when the process
        /// ends, unlike SQL Server, which keeps databases on disk.
        /// </summary>
        private readonly SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        public Database()
        {
            this.connection.Open();
        }

        public void LoadSchema(string path)
        {
            foreach (string part in GoLine.Split(File.ReadAllText(path)))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }
                Match match = CreateProc.Match(part);
                if (!match.Success)
                {
                    this.Execute(part, new Dictionary<string, object>(), out _);
                    continue;
                }
                // Schema and brackets are dropped from the name, so dbo.P and other.P are the same
                // procedure here, while SQL Server keeps them apart.
                Procedure procedure = new Procedure { Name = NormalizeName(match.Groups[1].Value), Body = match.Groups[3].Value.Trim() };
                foreach (Match param in ParamDecl.Matches(match.Groups[2].Value))
                {
                    procedure.ParameterNames.Add(param.Groups[1].Value);
                    if (param.Groups[2].Success)
                    {
                        procedure.Defaults[param.Groups[1].Value] = ParseLiteral(param.Groups[2].Value);
                    }
                }
                // A second definition of the same name silently replaces the first, where SQL
                // Server would refuse to create an object that already exists.
                this.procedures[procedure.Name] = procedure;
            }
        }

        public static string NormalizeName(string name)
        {
            string[] parts = name.Replace("[", "").Replace("]", "").Split('.');
            return parts[parts.Length - 1].Trim();
        }

        private static object ParseLiteral(string text)
        {
            if (text.StartsWith("'"))
            {
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            }
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return DBNull.Value;
            }
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
            {
                return integer;
            }
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs a procedure with its declared parameters; missing ones take their defaults.
        /// </summary>
        public List<ResultSet> Call(string name, List<KeyValuePair<string, object>> arguments, out int recordsAffected)
        {
            if (!this.procedures.TryGetValue(NormalizeName(name), out Procedure procedure))
            {
                throw new ServerError(2812, 62, "Could not find stored procedure '" + name + "'.");
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                string key = procedure.ParameterNames.Find(n => string.Equals(n, argument.Key, StringComparison.OrdinalIgnoreCase));
                if (key == null)
                {
                    throw new ServerError(8145, 2, argument.Key + " is not a parameter for procedure " + procedure.Name + ".");
                }
                values[key] = argument.Value;
            }
            foreach (string declared in procedure.ParameterNames)
            {
                if (!values.ContainsKey(declared))
                {
                    if (!procedure.Defaults.TryGetValue(declared, out object value))
                    {
                        throw new ServerError(201, 4, "Procedure or function '" + procedure.Name + "' expects parameter '" + declared + "', which was not supplied.");
                    }
                    values[declared] = value;
                }
            }
            return this.Execute(procedure.Body, values, out recordsAffected);
        }

        /// <summary>
        /// Runs SQL text on SQLite and returns the result set of each statement that gives one.
        /// </summary>
        public List<ResultSet> Execute(string sql, Dictionary<string, object> parameters, out int recordsAffected)
        {
            List<ResultSet> results = new List<ResultSet>();
            // All sessions share one SQLite connection and take this lock in turn, so there is no
            // per-session transaction or isolation as in SQL Server.
            lock (this.connection)
            {
                using (SqliteCommand command = this.connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    }
                    try
                    {
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0)
                                {
                                    continue;
                                }
                                ResultSet result = new ResultSet { Names = new string[reader.FieldCount] };
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    result.Names[i] = reader.GetName(i);
                                }
                                while (reader.Read())
                                {
                                    object[] row = new object[reader.FieldCount];
                                    reader.GetValues(row);
                                    result.Rows.Add(row);
                                }
                                results.Add(result);
                            }
                            while (reader.NextResult());
                            recordsAffected = reader.RecordsAffected;
                        }
                    }
                    catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException)
                    {
                        // Every SQLite failure becomes error 50000 carrying SQLite's own message,
                        // whereas SQL Server reports its own error numbers.
                        throw new ServerError(50000, 1, ex.Message);
                    }
                }
            }
            return results;
        }

        public void Dispose()
        {
            this.connection.Dispose();
        }
    }
}
