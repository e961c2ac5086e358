// A plain stand-in for the Crystal Reports engine, not the real SAP product:
// the data side of a report (tables, fields, formulas, sorts, selection, summary).
using System.Collections.Generic;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public sealed class Database
    {
        public Tables Tables { get; } = new Tables();
    }

    /// <summary>
    /// The library's Tables can also be indexed by table name. This List takes only an int index,
    /// so look tables up with Find.
    /// </summary>
    public sealed class Tables : List<Table>
    {
    }

    /// <summary>
    /// A table of a report and its fields.
    /// </summary>
    public sealed class Table
    {
        internal Table(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public FieldDefinitions Fields { get; } = new FieldDefinitions();
    }

    public sealed class FieldDefinitions : List<FieldDefinition>
    {
    }

    public abstract class FieldDefinition
    {
        internal FieldDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A field of a database table.
    /// </summary>
    public sealed class DatabaseFieldDefinition : FieldDefinition
    {
        private readonly string _tableName;

        internal DatabaseFieldDefinition(string tableName, string name) : base(name)
        {
            _tableName = tableName;
        }

        /// <summary>
        /// The field as a formula refers to it: <c>{Table.Field}</c>.
        /// </summary>
        public string FormulaName
        {
            get { return "{" + _tableName + "." + Name + "}"; }
        }
    }

    /// <summary>
    /// A formula field; its text is kept, never evaluated.
    /// </summary>
    public sealed class FormulaFieldDefinition : FieldDefinition
    {
        internal FormulaFieldDefinition(string name, string text) : base(name)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// A sort of a report: group sorts come before record sorts.
    /// </summary>
    public sealed class SortField
    {
        internal SortField(FieldDefinition field, SortFieldType sortType)
        {
            Field = field;
            SortType = sortType;
        }

        public FieldDefinition Field { get; set; }

        public SortDirection SortDirection { get; set; }

        public SortFieldType SortType { get; }
    }

    /// <summary>
    /// The sort fields of a report, group sorts first.
    /// </summary>
    public sealed class SortFields : List<SortField>
    {
    }

    /// <summary>
    /// The data definition of a report: formulas, sorts and record selection.
    /// </summary>
    public sealed class DataDefinition
    {
        public FieldDefinitions FormulaFields { get; } = new FieldDefinitions();

        public SortFields SortFields { get; } = new SortFields();

        public string RecordSelectionFormula { get; set; } = string.Empty;
    }

    public sealed class SummaryInfo
    {
        public string ReportTitle { get; set; } = string.Empty;
    }
}
