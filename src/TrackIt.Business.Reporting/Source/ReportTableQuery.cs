using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// A query whose result set fills a table of a report's data.
    /// </summary>
    public class ReportTableQuery
    {
        public string TableName { get; set; }
        public string Query { get; set; }
    }

    public class ReportTableQueryList : List<ReportTableQuery>
    {
        public ReportTableQueryList()
        {
        }

        public ReportTableQueryList(IEnumerable<ReportTableQuery> tableQueries)
            : base(tableQueries)
        {
        }

        /// <summary>
        /// Splits a batch of queries (joined by ';') and their table names (joined by ',') back into table queries.
        /// </summary>
        public ReportTableQueryList(string queryText, string tableNames)
            : base(queryText.Split(';').Zip(tableNames.Split(','), (query, tableName) => new ReportTableQuery { TableName = tableName, Query = query }))
        {
        }

        public string GetQueriesAsBatch()
        {
            return string.Join(";", this.Select(tableQuery => tableQuery.Query));
        }

        public string[] GetTableNames()
        {
            return this.Select(tableQuery => tableQuery.TableName).ToArray();
        }

        public string GetTableNamesAsBatch()
        {
            return string.Join(",", GetTableNames());
        }
    }
}
