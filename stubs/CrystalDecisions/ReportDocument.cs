// A plain stand-in for the Crystal Reports engine, not the real SAP product:
// a report document read from the stand-in's own XML report file (see README.md).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// Raised for a file that is not a report, an unknown parameter or an unsupported export.
    /// </summary>
    public class EngineException : Exception
    {
        internal EngineException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A report (or subreport): keeps what is set on it, evaluates no formula,
    /// queries no database, and exports a PDF that lists its content.
    /// </summary>
    public class ReportDocument : IDisposable
    {
        private readonly DataSourceConnection _connection = new DataSourceConnection();
        private DataSet _dataSource;

        public ReportDocument()
        {
            DataSourceConnections.Add(_connection);
        }

        public event EventHandler RefreshReport;

        /// <summary>
        /// The path of the loaded report file.
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        public ParameterFields ParameterFields { get; } = new ParameterFields();

        public DataSourceConnections DataSourceConnections { get; } = new DataSourceConnections();

        public DataDefinition DataDefinition { get; } = new DataDefinition();

        public Database Database { get; } = new Database();

        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();

        public SummaryInfo SummaryInfo { get; } = new SummaryInfo();

        /// <summary>
        /// The record selection formula: the same value as <see cref="DataDefinition"/>'s.
        /// </summary>
        public string RecordSelectionFormula
        {
            get { return DataDefinition.RecordSelectionFormula; }
            set { DataDefinition.RecordSelectionFormula = value; }
        }

        /// <summary>
        /// Reads a report file; throws an <see cref="EngineException"/> when it is not one.
        /// </summary>
        public void Load(string filename)
        {
            XElement root;
            try
            {
                // Crystal Reports loads its binary .rpt files; this stub reads only its own XML
                // layout and rejects anything else.
                root = XDocument.Load(filename).Root;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                throw new EngineException("Cannot load the report " + filename + ": " + e.Message, e);
            }

            if (root.Name != "report")
            {
                throw new EngineException(filename + " is not a report file: its root is <" + root.Name + ">.");
            }

            FileName = filename;
            Read(root);
        }

        public void SetParameterValue(string name, object val)
        {
            ParameterField parameter = ParameterFields.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (parameter == null)
            {
                throw new EngineException("The report has no parameter " + name + ".");
            }

            parameter.Value = val;
        }

        /// <summary>
        /// Keeps the data set (not a copy) as the report's data.
        /// </summary>
        public void SetDataSource(DataSet dataSet)
        {
            // Crystal Reports also accepts a DataTable, an IDataReader or an IEnumerable here;
            // this stub takes only a DataSet and just stores the reference, without binding it to
            // the report's tables.
            _dataSource = dataSet;
        }

        /// <summary>
        /// Gives the subreport of that name (the same document each time), or null.
        /// </summary>
        public ReportDocument OpenSubreport(string subreportName)
        {
            foreach (Section section in ReportDefinition.Sections)
            {
                foreach (ReportObject reportObject in section.ReportObjects)
                {
                    SubreportObject subreport = reportObject as SubreportObject;
                    if (subreport != null && string.Equals(subreport.SubreportName, subreportName, StringComparison.OrdinalIgnoreCase))
                    {
                        return subreport.Document;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing: there is no database.
        /// </summary>
        public void VerifyDatabase()
        {
        }

        public void Refresh()
        {
            // Crystal Reports' Refresh also discards the saved data so it is read again; here it
            // only raises RefreshReport.
            RefreshReport?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exports the report as a PDF listing its content.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            if (formatType != ExportFormatType.PortableDocFormat)
            {
                // Crystal Reports also exports to other ExportFormatType values, such as Word,
                // Excel and RTF; this stub throws for any format but PDF.
                throw new EngineException("The stand-in exports PDF only, not " + formatType + ".");
            }

            List<string> lines = new List<string> { SummaryInfo.ReportTitle, string.Empty };
            AddTexts(lines, string.Empty);
            foreach (ParameterField parameter in ParameterFields)
            {
                lines.Add("Parameter " + parameter.Name + " (" + parameter.PromptText + ") = " + Text(parameter.Value));
            }

            lines.Add("Record selection: " + RecordSelectionFormula);
            foreach (SortField sort in DataDefinition.SortFields)
            {
                lines.Add("Sort: " + ((sort.Field as DatabaseFieldDefinition)?.FormulaName ?? sort.Field?.Name) + " "
                    + (sort.SortDirection == SortDirection.DescendingOrder ? "descending" : "ascending") + ", "
                    + (sort.SortType == SortFieldType.GroupSortField ? "group" : "record"));
            }

            foreach (FormulaFieldDefinition formula in DataDefinition.FormulaFields)
            {
                lines.Add("Formula " + formula.Name + " = " + formula.Text);
            }

            lines.Add("Connection: server " + _connection.Server + ", database " + _connection.Database + ", user " + _connection.User);
            if (_dataSource != null)
            {
                foreach (DataTable table in _dataSource.Tables)
                {
                    lines.Add("Table " + table.TableName + " (" + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) + ")");
                    foreach (DataRow row in table.Rows)
                    {
                        if (row.RowState != DataRowState.Deleted)
                        {
                            lines.Add("    " + string.Join(" | ", row.ItemArray.Select(Text)));
                        }
                    }
                }
            }

            return PdfWriter.Write(lines);
        }

        public void Close()
        {
            // Crystal Reports' Close unloads the whole report; here only the data set is dropped,
            // and FileName, parameters and sections stay.
            _dataSource = null;
        }

        public void Dispose()
        {
            Close();
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the texts in section order, each subreport's indented under its name.
        /// </summary>
        private void AddTexts(List<string> lines, string indent)
        {
            foreach (Section section in ReportDefinition.Sections)
            {
                foreach (ReportObject reportObject in section.ReportObjects)
                {
                    if (reportObject is TextObject)
                    {
                        lines.Add(indent + ((TextObject)reportObject).Text);
                    }
                    else
                    {
                        SubreportObject subreport = (SubreportObject)reportObject;
                        lines.Add(indent + "Subreport " + subreport.SubreportName + " (record selection: "
                            + subreport.Document.RecordSelectionFormula + ")");
                        subreport.Document.AddTexts(lines, indent + "    ");
                    }
                }
            }
        }

        /// <summary>
        /// Reads a <c>report</c> element into this document.
        /// </summary>
        private void Read(XElement report)
        {
            SummaryInfo.ReportTitle = Attribute(report, "title");
            foreach (XElement tableElement in report.Elements("table"))
            {
                Table table = new Table(Attribute(tableElement, "name"));
                foreach (XElement field in tableElement.Elements("field"))
                {
                    table.Fields.Add(new DatabaseFieldDefinition(table.Name, Attribute(field, "name")));
                }

                Database.Tables.Add(table);
            }

            foreach (XElement parameter in report.Elements("parameter"))
            {
                ParameterFields.Add(new ParameterField(Attribute(parameter, "name"), Attribute(parameter, "prompt")));
            }

            foreach (XElement formula in report.Elements("formula"))
            {
                DataDefinition.FormulaFields.Add(new FormulaFieldDefinition(Attribute(formula, "name"), formula.Value));
            }

            // Group sorts first, each kind in file order.
            foreach (XElement sort in report.Elements("sort").OrderBy(s => (bool?)s.Attribute("group") != true))
            {
                bool isGroup = (bool?)sort.Attribute("group") == true;
                DataDefinition.SortFields.Add(new SortField(FindField(Attribute(sort, "field")),
                    isGroup ? SortFieldType.GroupSortField : SortFieldType.RecordSortField));
            }

            DataDefinition.RecordSelectionFormula = (string)report.Element("selection") ?? string.Empty;
            foreach (XElement areaElement in report.Elements("area"))
            {
                Area area = new Area();
                foreach (XElement sectionElement in areaElement.Elements("section"))
                {
                    Section section = new Section();
                    foreach (XElement item in sectionElement.Elements())
                    {
                        if (item.Name == "text")
                        {
                            section.ReportObjects.Add(new TextObject(item.Value));
                        }
                        else if (item.Name == "subreport")
                        {
                            string name = Attribute(item, "name");
                            XElement subreportElement = item.Element("report");
                            if (subreportElement == null)
                            {
                                throw new EngineException("The subreport " + name + " has no report element.");
                            }

                            ReportDocument subreport = new ReportDocument { FileName = FileName };
                            subreport.Read(subreportElement);
                            section.ReportObjects.Add(new SubreportObject(name, this, subreport));
                        }
                    }

                    area.Sections.Add(section);
                    ReportDefinition.Sections.Add(section);
                }

                ReportDefinition.Areas.Add(area);
            }
        }

        /// <summary>
        /// Finds the field a sort names as <c>Table.Field</c>.
        /// </summary>
        private DatabaseFieldDefinition FindField(string reference)
        {
            string[] parts = reference.Trim('{', '}').Split('.');
            foreach (Table table in Database.Tables)
            {
                foreach (FieldDefinition field in table.Fields)
                {
                    if (parts.Length == 2 && string.Equals(table.Name, parts[0], StringComparison.OrdinalIgnoreCase)
                        && string.Equals(field.Name, parts[1], StringComparison.OrdinalIgnoreCase))
                    {
                        return (DatabaseFieldDefinition)field;
                    }
                }
            }

            throw new EngineException("The sort field " + reference + " is not a field of the report's tables.");
        }

        private static string Attribute(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }
    }
}
