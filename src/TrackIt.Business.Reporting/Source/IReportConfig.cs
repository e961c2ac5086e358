using System;
using System.Collections.Generic;
using System.Data;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// The configuration of one report: what it is, its data, filters, sorting and grouping, and its report document.
    /// </summary>
    public interface IReportConfig : IDisposable
    {
        ReportFilterFieldList[] FilteredBy { get; }
        void UpdateFilteredBy(IList<ReportFilterField> filters);
        void UpdateFilteredBy(IList<ReportFilterField>[] filters);
        ReportField GroupedBy { get; set; }
        bool IsInitialized { get; }
        bool IsLocalizable { get; set; }
        bool SupportsGridFilter { get; set; }
        bool UsesColumnMapping { get; set; }
        string Owner { get; set; }
        DataSet ReportData { get; }
        object ReportDocument { get; set; }
        string ReportKey { get; set; }
        ReportTableQueryList ReportTableQueries { get; }
        void UpdateReportTableQueries(IList<ReportTableQuery> tableQueries);
        string SessionToken { get; set; }
        ReportSortFieldList SortedBy { get; }
        void UpdateSortedBy(IList<ReportSortField> sortFields);
        string Title { get; }
        string NonLocalizedTitle { get; }
        ReportSource ReportSource { get; }
        ReportType ReportType { get; }
        bool UsesRowLevelSecurity { get; set; }
        void RefreshReport();
        IReportConfig Clone();
    }

    /// <summary>
    /// The kind of a report: a Crystal report, or a report over result sets of its own queries.
    /// </summary>
    public enum ReportType
    {
        Crystal,
        ResultSet
    }

    /// <summary>
    /// Where a report comes from: made by a user, or shipped with the system.
    /// </summary>
    public enum ReportSource
    {
        User,
        System
    }
}
