using System;
using System.Collections.Generic;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// A column of a report's data, named "Column" or "Table.Column".
    /// </summary>
    public class ReportField
    {
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// A condition on a column, and how it joins the next condition of its list.
    /// </summary>
    public class ReportFilterField : ReportField
    {
        public enum FilterOperator
        {
            IsEmpty,
            Equals,
            GreaterThan,
            GreaterThanOrEquals,
            LessThan,
            LessThanOrEquals,
            Like,
            NotEmpty,
            NotEquals,
            NotLike,
            Or,
            And
        }

        public Type ColumnType { get; set; }
        public string Value { get; set; }
        public FilterOperator Operator { get; set; }
        public FilterOperator Join { get; set; }
    }

    /// <summary>
    /// A column to sort by, and in which direction.
    /// </summary>
    public class ReportSortField : ReportField
    {
        public enum SortFieldDirection
        {
            Ascending,
            Descending
        }

        public SortFieldDirection SortDirection { get; set; }
    }

    public class ReportFilterFieldList : List<ReportFilterField>
    {
        public ReportFilterFieldList()
        {
        }

        public ReportFilterFieldList(IList<ReportFilterField> filters)
            : base(filters)
        {
        }
    }

    public class ReportSortFieldList : List<ReportSortField>
    {
        public ReportSortFieldList()
        {
        }

        public ReportSortFieldList(IList<ReportSortField> sortFields)
            : base(sortFields)
        {
        }
    }
}
