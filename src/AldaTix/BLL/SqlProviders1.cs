/*
 * Runs SQL Server stored procedures over the connection string set in RawConnectionString and
 * returns a DataSet, a first DataTable, a has-rows flag or a scalar. Parameters come in a
 * ListDictionary whose keys are names or IDataParameter objects. A failure's message goes to the
 * sp_set_logs procedure through this same class, and if that call fails too it goes to the Windows
 * event log, so the Load methods give back empty or zero results in place of the database error.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace AldaTix.BLL
{
    public class SqlProviders1
    {
        private string BrimeNexSource = "BrimeNex-Source";
        private string _connectionString = "";
        /// <summary>
        /// Each call opens a new connection with this value. Left empty, Open throws, the logging
        /// call fails the same way, and its own catch writes one event log entry naming
        /// sp_set_logs.
        /// </summary>
        public string RawConnectionString
        {
            get
            {
                return this._connectionString;
            }
            set
            {
                this._connectionString = value;
            }
        }

        /// <summary>
        /// Result sets after the first are dropped; no result set and a failed call both give a new
        /// empty table.
        /// </summary>
        public DataTable LoadFromSqlDataTable(string sp, ListDictionary Parameters)
        {
            DataSet dataSet = this.LoadFromSqlDataSet(sp, Parameters);
            if (dataSet.Tables.Count > 0)
            {
                return dataSet.Tables[0];
            }
            return new DataTable();
        }
        public DataSet LoadFromSqlDataSet(string sp, ListDictionary Parameters)
        {
            DataSet dataSet = new DataSet();

            try
            {
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandText = sp;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                if (Parameters != null)
                {
                    foreach (System.Collections.DictionaryEntry dictionaryEntry in Parameters)
                    {
                        // A key that is itself an IDataParameter keeps its own settings and only
                        // takes the entry's value; any other key has to be a string, or the cast
                        // throws into the catch below.
                        IDataParameter DataParameter = dictionaryEntry.Key as IDataParameter;
                        if (DataParameter == null)
                        {
                            // A null value leaves the parameter unsent, so the procedure's default
                            // applies or the call fails; DBNull.Value sends SQL NULL.
                            DataParameter = this.CreateIDataParameter((string)dictionaryEntry.Key, dictionaryEntry.Value);
                        }
                        else
                        {
                            DataParameter.Value = dictionaryEntry.Value;
                        }
                        sqlCommand.Parameters.Add(DataParameter);
                    }
                }
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
                sqlCommand.Connection = new SqlConnection();
                sqlCommand.Connection.ConnectionString = this.RawConnectionString;
                sqlDataAdapter.SelectCommand = sqlCommand;
                // 600 seconds, so a slow procedure can hold this call for up to ten minutes.
                sqlCommand.CommandTimeout = 600;
                // Fill leaves a connection that was already open still open, so the finally below
                // has to close it.
                sqlCommand.Connection.Open();
                try
                {
                    sqlDataAdapter.Fill(dataSet);
                }
                finally
                {
                    // Closed on the error path too, so the connection goes back to the pool.
                    sqlCommand.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // When the logging call itself fails, this throw goes to the catch below
                    // instead of calling sp_set_logs again, which would repeat without end.
                    if (sp == "sp_set_logs")
                        throw new InvalidOperationException(ex.Message);
                    ListDictionary parameters = new ListDictionary();
                    parameters.Add("@mess_desc", "SqlProviders1;LoadFromSqlDataSet;sp=" + sp + ";ex.Message=" + ex.Message);
                    this.LoadFromSql("sp_set_logs", parameters);
                }
                catch (Exception ex2)
                {
                    string message = "SqlProviders:LoadFromSqlDataSet();Error cach=" + ex2.Message + ";sp=" + sp + ";";
                    System.Diagnostics.EventLog.WriteEntry(this.BrimeNexSource, message, System.Diagnostics.EventLogEntryType.Error, 1);
                }
            }
            // Returned in every case; after a failure it is empty or may hold tables filled before
            // the error.
            return dataSet;
        }
        /// <summary>
        /// True when the first result set has a row; a failure also gives false, so the logging
        /// calls made through here don't report their own failure.
        /// </summary>
        public bool LoadFromSql(string sp, ListDictionary Parameters)
        {
            DataSet dataSet = this.LoadFromSqlDataSet(sp, Parameters);
            return dataSet.Tables.Count > 0 && dataSet.Tables[0].DefaultView.Count > 0;
        }
        /// <summary>
        /// Gives the first column of the first row. ExecuteScalar gives null for no rows and
        /// DBNull.Value for SQL NULL, besides the boxed 0 on failure.
        /// </summary>
        public object LoadFromSqlScalar(string sp, ListDictionary Parameters)
        {
            object result = 0;
            try
            {
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandText = sp;
                sqlCommand.CommandType = CommandType.StoredProcedure;
                if (Parameters != null)
                {
                    foreach (System.Collections.DictionaryEntry dictionaryEntry in Parameters)
                    {
                        IDataParameter DataParameter = dictionaryEntry.Key as IDataParameter;
                        if (DataParameter == null)
                        {
                            DataParameter = this.CreateIDataParameter((string)dictionaryEntry.Key, dictionaryEntry.Value);
                        }
                        else
                        {
                            DataParameter.Value = dictionaryEntry.Value;
                        }
                        sqlCommand.Parameters.Add(DataParameter);
                    }
                }
                // No CommandTimeout is set, so SqlCommand's default of 30 seconds applies here.
                sqlCommand.Connection = new SqlConnection();
                sqlCommand.Connection.ConnectionString = this.RawConnectionString;
                sqlCommand.Connection.Open();
                try
                {
                    result = sqlCommand.ExecuteScalar();
                }
                finally
                {
                    sqlCommand.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as in LoadFromSqlDataSet, and the caller still gets boxed 0.
                ListDictionary parameters = new ListDictionary();
                parameters.Add("@mess_desc", "SqlProviders1;LoadFromSqlScalar;sp=" + sp + ";ex.Message=" + ex.Message);
                this.LoadFromSql("sp_set_logs", parameters);
            }
            return result;
        }
        /// <summary>
        /// No SqlDbType is set, so SqlParameter infers it from the value's .NET type.
        /// </summary>
        private IDataParameter CreateIDataParameter(string name, object value)
        {
            SqlParameter sqlParameter = new SqlParameter();
            sqlParameter.ParameterName = name;
            sqlParameter.Value = value;
            return sqlParameter;
        }
    }
}
