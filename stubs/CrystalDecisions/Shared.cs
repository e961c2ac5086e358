// A plain stand-in for the Crystal Reports engine, not the real SAP product:
// the shared types (export formats, sort and object kinds, connections, parameters).
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    /// <summary>
    /// The formats a report can be exported to; the stand-in writes PDF only.
    /// </summary>
    public enum ExportFormatType
    {
        PortableDocFormat
    }

    public enum SortDirection
    {
        AscendingOrder,
        DescendingOrder
    }

    /// <summary>
    /// Whether a sort field sorts groups or records.
    /// </summary>
    public enum SortFieldType
    {
        RecordSortField,
        GroupSortField
    }

    /// <summary>
    /// This enum has only two kinds, where the library's has more, such as FieldObject and
    /// LineObject. Code that switches on Kind sees fewer cases here.
    /// </summary>
    public enum ReportObjectKind
    {
        TextObject,
        SubreportObject
    }

    /// <summary>
    /// The logon information of a database connection.
    /// </summary>
    public class ConnectionInfo
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserID { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// A data source connection of a report document.
    /// </summary>
    public interface IConnectionInfo
    {
        void SetConnection(string server, string database, string user, string password);
    }

    /// <summary>
    /// The one connection a report document keeps; nothing connects with it.
    /// </summary>
    internal sealed class DataSourceConnection : IConnectionInfo
    {
        internal string Server = string.Empty;
        internal string Database = string.Empty;
        internal string User = string.Empty;
        internal string Password = string.Empty;

        public void SetConnection(string server, string database, string user, string password)
        {
            Server = server;
            Database = database;
            User = user;
            Password = password;
        }
    }

    public sealed class DataSourceConnections : List<IConnectionInfo>
    {
    }

    /// <summary>
    /// A parameter of a report, with the value last set for it.
    /// </summary>
    public sealed class ParameterField
    {
        internal ParameterField(string name, string promptText)
        {
            Name = name;
            PromptText = promptText;
        }

        public string Name { get; }

        public string PromptText { get; set; }

        internal object Value;
    }

    public sealed class ParameterFields : List<ParameterField>
    {
    }
}
