using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Npgsql;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// One open connection to the TrackIt database, with the Default connection information.
    /// </summary>
    public class DBSession : IDisposable
    {
        public DBSession()
        {
            Connection = new NpgsqlConnection(DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString);
            Connection.Open();
        }

        internal NpgsqlConnection Connection { get; private set; }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>
    /// Runs queries on the TrackIt database.
    /// </summary>
    public class DataAccess : IDisposable
    {
        private const string DataSourceName = "TrackIt";

        public static DataAccessConfigurationManager ConfigurationManager
        {
            get { return new DataAccessConfigurationManager(); }
        }

        /// <summary>
        /// Runs the batch in a session of its own and loads its result sets into a DataSet, naming the tables in order.
        /// </summary>
        public DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string batch, string[] tableNames, bool enforceConstraints)
        {
            using (DBSession session = new DBSession())
            {
                return ExecuteSQLQueryAsDataSet(session, batch, tableNames, enforceConstraints);
            }
        }

        /// <summary>
        /// Runs the batch as one command in the session and loads its result sets into a DataSet, naming the tables in order.
        /// </summary>
        public DataSet ExecuteSQLQueryAsDataSet(DBSession session, string batch, string[] tableNames, bool enforceConstraints)
        {
            DataSet dataSet = new DataSet();
            dataSet.EnforceConstraints = enforceConstraints;
            using (NpgsqlCommand command = new NpgsqlCommand(batch, session.Connection))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                dataSet.Load(reader, LoadOption.OverwriteChanges, tableNames);
            }
            return dataSet;
        }

        /// <summary>
        /// Writes (or rewrites) the TrackIt ODBC data source for the Default connection into the ODBC ini file
        /// ($ODBCINI, else ~/.odbc.ini); says whether that worked.
        /// </summary>
        public bool CreateTrackItDSN()
        {
            string fileName = Environment.GetEnvironmentVariable("ODBCINI")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".odbc.ini");
            ConnectionInformation connection = ConfigurationManager.ConnectionInformationConfiguration.Default;
            try
            {
                List<string> lines = new List<string>();
                bool inDataSource = false;
                foreach (string line in File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0])
                {
                    if (line.TrimStart().StartsWith("["))
                    {
                        inDataSource = line.Trim() == "[" + DataSourceName + "]";
                    }
                    if (!inDataSource)
                    {
                        lines.Add(line);
                    }
                }
                lines.Add("[" + DataSourceName + "]");
                lines.Add("Driver = PostgreSQL Unicode");
                lines.Add("Servername = " + connection.Server);
                lines.Add("Database = " + connection.Database);
                lines.Add("Username = " + connection.User);
                lines.Add("Password = " + connection.Password);
                File.WriteAllLines(fileName, lines);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }

    public static class DataAccessFactory
    {
        public static DataAccess GetInstance()
        {
            return new DataAccess();
        }
    }
}
