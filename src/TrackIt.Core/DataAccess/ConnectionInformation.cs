/*
 * Turns the ConnectionInformation section of the configuration into Npgsql connection strings. The
 * Server, Database, User and Password attributes of each named parameter become one
 * ConnectionInformation. The manager reads the section again and builds new objects on every
 * property access.
 */
using TrackIt.Core.Configuration;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// How to reach a database: server, database and login.
    /// </summary>
    public sealed class ConnectionInformation
    {
        internal ConnectionInformation(ConfigurationParameter parameter)
        {
            // A missing attribute gives null, which string.Format renders as empty text, as in
            // "Host=;Database=...".
            Server = parameter.GetAttributeValue("Server");
            Database = parameter.GetAttributeValue("Database");
            User = parameter.GetAttributeValue("User");
            Password = parameter.GetAttributeValue("Password");
        }

        public string Server { get; private set; }
        public string Database { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }

        internal string ConnectionString
        {
            // Values are inserted as they are, for example
            // Host=db1;Database=trackit;Username=app;Password=pw.
            get { return string.Format("Host={0};Database={1};Username={2};Password={3}", Server, Database, User, Password); }
        }
    }

    /// <summary>
    /// The connections of the ConnectionInformation section of TrackIt.config: the application's own
    /// (Default) and the reports user's (Reports).
    /// </summary>
    public sealed class ConnectionInformationConfiguration
    {
        internal ConnectionInformationConfiguration(ConfigurationSection section)
        {
            // GetParameter returns null for a missing entry, and the constructor then throws a
            // NullReferenceException on it.
            Default = new ConnectionInformation(section.GetParameter("Default"));
            Reports = new ConnectionInformation(section.GetParameter("Reports"));
        }

        public ConnectionInformation Default { get; private set; }
        public ConnectionInformation Reports { get; private set; }
    }

    public sealed class DataAccessConfigurationManager
    {
        public ConnectionInformationConfiguration ConnectionInformationConfiguration
        {
            // Builds a new configuration object from the section on each read.
            get { return new ConnectionInformationConfiguration(ConfigurationFactory.GetTrackItSection("ConnectionInformation")); }
        }
    }
}
