/*
 * Checks what happens to a report document once its configuration is initialized: where its data
 * comes from, how filters, sorts and grouping are written into it, and how labels localize its
 * texts. Assets and AssetName build and read a one-row Asset table. The tests cast
 * config.ReportDocument to the engine's ReportDocument to inspect its formulas, sort fields,
 * formula fields and report objects.
 */
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using TrackIt.Business.Reporting;
using TrackIt.Core.DataAccess;
using Xunit;
using Op = TrackIt.Business.Reporting.ReportFilterField.FilterOperator;

namespace TrackIt.Tests
{
    public class ReportDocumentTests
    {
        /// <summary>
        /// The table is named Asset and has AssetId and Name columns, the names that the expected
        /// formulas below refer to.
        /// </summary>
        private static DataSet Assets(string name)
        {
            DataSet data = new DataSet();
            DataTable assets = data.Tables.Add("Asset");
            assets.Columns.Add("AssetId", typeof(int));
            assets.Columns.Add("Name", typeof(string));
            assets.Rows.Add(1, name);
            return data;
        }

        private static string AssetName(IReportConfig config)
        {
            // Because exactly one row is required, the checks after each update show that new data
            // replaces the rows rather than adding to them.
            DataRowCollection rows = config.ReportData.Tables["Asset"].Rows;
            Assert.Equal(1, rows.Count);
            return (string)rows[0]["Name"];
        }

        [Fact]
        public void ReportDataComesFromADataSetOrFromTableQueries()
        {
            using (TestSettings settings = new TestSettings())
            {
                IReportConfig fromDataSet = settings.Reporting.CreateReportsRegistry()["AssetList.rpt"];
                // Initializing from a DataSet marks the config as initialized and puts that data
                // in ReportData.
                settings.Reporting.InitializeReportDocument(fromDataSet, Assets("PC"));
                Assert.True(fromDataSet.IsInitialized);
                Assert.Equal("PC", AssetName(fromDataSet));
                settings.Reporting.UpdateReportData(fromDataSet, Assets("Printer"));
                Assert.Equal("Printer", AssetName(fromDataSet));

                // Queries are split on ; and table names on , and paired by position: the first
                // query fills Asset and the second fills Owner.
                ReportTableQueryList queries = new ReportTableQueryList("SELECT 2 AS AssetId, 'Router' AS Name;SELECT 'Ann' AS Owner", "Asset,Owner");
                // Each data source is tried on its own clone of the same report config.
                IReportConfig fromQueries = fromDataSet.Clone();
                settings.Reporting.InitializeReportDocument(fromQueries, queries);
                Assert.Equal("Router", AssetName(fromQueries));
                Assert.Equal("Ann", fromQueries.ReportData.Tables["Owner"].Rows[0]["Owner"]);
                settings.Reporting.UpdateReportData(fromQueries, new ReportTableQueryList("SELECT 3 AS AssetId, 'Switch' AS Name", "Asset"));
                Assert.Equal("Switch", AssetName(fromQueries));

                using (DBSession session = new DBSession())
                {
                    IReportConfig inSession = fromDataSet.Clone();
                    // The overloads that take a DBSession give the same tables as those without
                    // one.
                    settings.Reporting.InitializeReportDocument(inSession, queries, session);
                    Assert.Equal("Router", AssetName(inSession));
                    settings.Reporting.UpdateReportData(inSession, new ReportTableQueryList("SELECT 4 AS AssetId, 'Hub' AS Name", "Asset"), session);
                    Assert.Equal("Hub", AssetName(inSession));
                }
            }
        }

        [Fact]
        public void FiltersSortsAndGroupingReachAnInitializedReport()
        {
            using (TestSettings settings = new TestSettings())
            {
                IReportConfig config = settings.Reporting.CreateReportsRegistry()["AssetList.rpt"];
                settings.Reporting.InitializeReportDocument(config, Assets("PC"));
                ReportDocument document = (ReportDocument)config.ReportDocument;

                // An unqualified column such as Name is written as {Asset.Name}, % becomes *, and
                // the condition is wrapped in spaced parentheses. No credential condition is added
                // on this path.
                config.UpdateFilteredBy(new ReportFilterFieldList
                {
                    new ReportFilterField { ColumnName = "Name", ColumnType = typeof(string), Operator = Op.Like, Value = "P%", Join = Op.And }
                });
                Assert.Equal(" ( ({Asset.Name} like 'P*') ) ", document.RecordSelectionFormula);
                // An empty filter list clears the selection formula to an empty string.
                config.UpdateFilteredBy(new ReportFilterFieldList());
                Assert.Equal("", document.RecordSelectionFormula);

                config.UpdateSortedBy(new ReportSortFieldList
                {
                    new ReportSortField { ColumnName = "Asset.Name", SortDirection = ReportSortField.SortFieldDirection.Descending }
                });
                // One sort field yields two engine sort fields on {Asset.Name}: first an ascending
                // group sort, then a record sort in the requested direction.
                SortField groupSort = document.DataDefinition.SortFields[0];
                SortField recordSort = document.DataDefinition.SortFields[1];
                Assert.Equal("{Asset.Name}", ((DatabaseFieldDefinition)groupSort.Field).FormulaName);
                Assert.Equal(SortDirection.AscendingOrder, groupSort.SortDirection);
                Assert.Equal("{Asset.Name}", ((DatabaseFieldDefinition)recordSort.Field).FormulaName);
                Assert.Equal(SortDirection.DescendingOrder, recordSort.SortDirection);

                // Setting GroupedBy rewrites two formula fields at once. A bare column name gets
                // the table prefix in the formula, and its label is table and column joined by a
                // space. A qualified name is used as given in both.
                config.GroupedBy = new ReportField { ColumnName = "Name" };
                Assert.Equal("{Asset.Name}", Formula(document, "DynamicFirstGroupFormula"));
                Assert.Equal("\"Asset Name\"", Formula(document, "DynamicFirstGroupLabel"));
                config.GroupedBy = new ReportField { ColumnName = "Asset.AssetId" };
                Assert.Equal("{Asset.AssetId}", Formula(document, "DynamicFirstGroupFormula"));
                Assert.Equal("\"Asset.AssetId\"", Formula(document, "DynamicFirstGroupLabel"));
            }
        }

        /// <summary>
        /// Looks up a formula field by name; if none matches, Find returns null and the test fails
        /// with an exception.
        /// </summary>
        private static string Formula(ReportDocument document, string name)
        {
            return ((FormulaFieldDefinition)document.DataDefinition.FormulaFields.Find(formula => formula.Name == name)).Text;
        }

        [Fact]
        public void TitleTextsAndPromptsAreLocalizedFromTheLabels()
        {
            using (TestSettings settings = new TestSettings())
            {
                // Labels are keyed by the @@...@@ text, and AddLabel writes them into the copied
                // TrackIt.config before the report is initialized.
                settings.AddLabel("@@Owners@@", "Owners of assets");
                settings.AddLabel("@@Pick an owner@@", "Choose an owner");
                settings.AddLabel("@@Sub text@@", "Listed by owner");
                // The report has a prompted parameter, a title section with one localizable and
                // one plain text, and a subreport whose own section holds a localizable text.
                settings.Reporting.AddReport("Owners.rpt", ReportSource.System, TestSettings.Report(
                    "<parameter name=\"Owner\" prompt=\"@@Pick an owner@@\"/><area name=\"Header\"><section name=\"Title\"><text>@@Owners@@</text>"
                    + "<text>Plain</text><subreport name=\"Detail\"><report><area name=\"A\"><section name=\"S\"><text>@@Sub text@@</text>"
                    + "</section></area></report></subreport></section></area>"));
                IReportConfig config = settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.System, "Owners.rpt", "@@Owners@@", "System");
                // The flag is set before InitializeReportDocument, and the assertions that follow
                // find the texts replaced.
                config.IsLocalizable = true;

                settings.Reporting.InitializeReportDocument(config, new DataSet());
                ReportDocument document = (ReportDocument)config.ReportDocument;
                // The title comes from the config's title @@Owners@@ and the prompt from the
                // parameter. A text with no matching label, such as Plain, stays unchanged.
                Assert.Equal("Owners of assets", document.SummaryInfo.ReportTitle);
                Assert.Equal("Choose an owner", document.ParameterFields[0].PromptText);
                ReportObjects texts = document.ReportDefinition.Sections[0].ReportObjects;
                Assert.Equal("Owners of assets", ((TextObject)texts[0]).Text);
                Assert.Equal("Plain", ((TextObject)texts[1]).Text);
                // Texts inside the subreport are localized too; they are reached through
                // OpenSubreport by the subreport's name.
                Assert.Equal("Listed by owner", ((TextObject)document.OpenSubreport("Detail").ReportDefinition.Sections[0].ReportObjects[0]).Text);
            }
        }
    }
}
