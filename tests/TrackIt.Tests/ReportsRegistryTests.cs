/*
 * Exercises the registry of configured reports and report creation through it. It covers reading
 * and persisting custom reports, the ODBC settings written when a registry is created, and
 * exporting a report with filters and the credential condition. It also covers preferring a user's
 * custom version, reports that take the credential as a parameter, and the refusal when no
 * credentials are in context.
 */
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using TrackIt.Business.Reporting;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using TrackIt.Core.Credential;
using Xunit;
using Op = TrackIt.Business.Reporting.ReportFilterField.FilterOperator;

namespace TrackIt.Tests
{
    public class ReportsRegistryTests
    {
        [Fact]
        public void RegistryReadsCustomReportsAndPersistsChanges()
        {
            using (TestSettings settings = new TestSettings())
            {
                // A [TrackIt] section with another server is written beforehand, to show how
                // registry creation rewrites the file.
                File.WriteAllLines(settings.OdbcIni, new[] { "[Other]", "Driver = Other", "[TrackIt]", "Servername = elsewhere" });
                ReportsRegistry registry = settings.Reporting.CreateReportsRegistry();
                Assert.Equal("Asset List", registry["AssetList.rpt"].Title);
                Assert.Equal("System", registry["AssetList.rpt"].Owner);
                // The other section is kept, and the TrackIt section gets its driver line and
                // localhost in place of the old server; only the first five lines are compared.
                Assert.Equal(new[] { "[Other]", "Driver = Other", "[TrackIt]", "Driver = PostgreSQL Unicode", "Servername = localhost" },
                    File.ReadLines(settings.OdbcIni).Take(5));

                IReportConfig calls = settings.Reporting.CreateReportConfig(ReportType.ResultSet, ReportSource.User, "Calls.rpt", "Calls", "Helpdesk");
                calls.UpdateReportTableQueries(new ReportTableQueryList("SELECT 1;SELECT 2", "Call,Owner"));
                // With true the addition is persisted, so a freshly created registry finds the
                // report with its type, owner, and queries joined back into batches.
                registry.Add(calls, true);
                IReportConfig stored = settings.Reporting.CreateReportsRegistry()["Calls.rpt"];
                Assert.Equal(ReportType.ResultSet, stored.ReportType);
                Assert.Equal("Helpdesk", stored.Owner);
                Assert.Equal("SELECT 1;SELECT 2", stored.ReportTableQueries.GetQueriesAsBatch());
                Assert.Equal("Call,Owner", stored.ReportTableQueries.GetTableNamesAsBatch());

                // Removing with true also removes the report from storage.
                registry.Remove("Calls.rpt", true);
                Assert.False(settings.Reporting.CreateReportsRegistry().Contains("Calls.rpt"));
            }
        }

        [Fact]
        public void RegistryNeedsTheReportsSection()
        {
            using (TestSettings settings = new TestSettings())
            {
                // A CustomReports.xml whose configuration has no reports section makes registry
                // creation fail with ReportsConfigurationMissing.
                File.WriteAllText(Path.Combine(settings.Folder, "CustomReports.xml"), "<configuration/>");
                ReportingException missing = Assert.Throws<ReportingException>(() => settings.Reporting.CreateReportsRegistry());
                Assert.Equal((int)ReportingErrorCode.ReportsConfigurationMissing, missing.Code);
            }
        }

        [Fact]
        public void CreateReportExportsThePreferredReportWithItsFilters()
        {
            using (TestSettings settings = new TestSettings())
            {
                ReportsRegistry registry = settings.Reporting.CreateReportsRegistry();
                // CreateReport returns a PDF stream, in which the title appears as a string in
                // parentheses.
                string pdf = TestSettings.Pdf(settings.Reporting.CreateReport(registry, "AssetList.rpt"));
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("(Asset List)", pdf);

                // Each filter's join links it to the next filter, so Or joins the two conditions
                // and the last filter's And appears nowhere in the result.
                ReportFilterFieldList filters = new ReportFilterFieldList
                {
                    new ReportFilterField { ColumnName = "Name", ColumnType = typeof(string), Operator = Op.Equals, Value = "PC", Join = Op.Or },
                    new ReportFilterField { ColumnName = "Asset.AssetId", ColumnType = typeof(int), Operator = Op.GreaterThan, Value = "3", Join = Op.And }
                };
                settings.Reporting.CreateReport(registry, "AssetList.rpt", filters, false).Dispose();
                // The filters are wrapped in parentheses and placed after a condition that the
                // table's ReportCredentialKey equals the session token, joined with AND.
                Assert.Equal("({Asset.ReportCredentialKey} = '" + settings.Credentials.Token + "') AND ( ( ({Asset.Name} = 'PC') OR ({Asset.AssetId} > 3) ) )",
                    ((ReportDocument)registry["AssetList.rpt"].ReportDocument).RecordSelectionFormula);
                // Reinitializing with another token swaps only the credential condition and keeps
                // the filters.
                settings.Reporting.InitializeReportDocument(registry["AssetList.rpt"], "other-token");
                Assert.Equal("({Asset.ReportCredentialKey} = 'other-token') AND ( ( ({Asset.Name} = 'PC') OR ({Asset.AssetId} > 3) ) )",
                    ((ReportDocument)registry["AssetList.rpt"].ReportDocument).RecordSelectionFormula);

                // A user report named with the _custom suffix and added to the registry is
                // exported in place of AssetList.rpt, even though it was added without persisting.
                settings.Reporting.AddReport("AssetList_custom.rpt", ReportSource.User,
                    TestSettings.Report("<area name=\"Header\"><section name=\"Title\"><text>Custom assets</text></section></area>"));
                registry.Add(settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.User, "AssetList_custom.rpt", "Custom", "Helpdesk"), false);
                Assert.Contains("(Custom assets)", TestSettings.Pdf(settings.Reporting.CreateReport(registry, "AssetList.rpt")));

                // An unknown key fails with ReportNotFoundInConfiguration.
                ReportingException unknown = Assert.Throws<ReportingException>(() => settings.Reporting.CreateReport(registry, "Unknown.rpt"));
                Assert.Equal((int)ReportingErrorCode.ReportNotFoundInConfiguration, unknown.Code);
            }
        }

        [Fact]
        public void ReportWithACredentialParameterRunsAsTheApplicationUserWithoutRowFilter()
        {
            using (TestSettings settings = new TestSettings())
            {
                // This report has a ReportCredentialKey field and also a @CredentialKey parameter.
                settings.Reporting.AddReport("Mine.rpt", ReportSource.User, TestSettings.Report(
                    "<table name=\"Call\"><field name=\"ReportCredentialKey\"/></table><parameter name=\"@CredentialKey\" prompt=\"Key\"/>"));
                ReportsRegistry registry = settings.Reporting.CreateReportsRegistry();
                registry.Add(settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.User, "Mine.rpt", "Mine", "Helpdesk"), false);

                string pdf = TestSettings.Pdf(settings.Reporting.CreateReport(registry, "Mine.rpt", null, false));
                // The token goes into the parameter, the connection user is trackit, and the row
                // filter is left empty. Parentheses inside the PDF string are escaped with
                // backslashes.
                Assert.Contains("(Parameter @CredentialKey \\(Key\\) = " + settings.Credentials.Token + ")", pdf);
                Assert.Contains("user trackit)", pdf);
                ReportDocument document = (ReportDocument)registry["Mine.rpt"].ReportDocument;
                Assert.Equal("", document.RecordSelectionFormula);

                string refreshed = null;
                // The export in the handler shows the parameter as it stands when the document is
                // refreshed.
                document.RefreshReport += (sender, e) => refreshed = TestSettings.Pdf(document.ExportToStream(ExportFormatType.PortableDocFormat));
                // Reinitializing with a new token sets the parameter and refreshes the document,
                // so the handler's export shows other-token.
                settings.Reporting.InitializeReportDocument(registry["Mine.rpt"], "other-token");
                Assert.Contains("(Parameter @CredentialKey \\(Key\\) = other-token)", refreshed);
            }
        }

        [Fact]
        public void ImplementationRefusesACallWithNoCredentialsInContext()
        {
            using (TestSettings settings = new TestSettings())
            {
                // The implementation is created directly instead of through ReportingLocal, so
                // OnInit never supplied credentials. Registry creation still works, but creating a
                // report is refused.
                CrystalReportingImpl implementation = new CrystalReportingImpl();
                ReportsRegistry registry = implementation.CreateReportsRegistry();
                CredentialsNotInContextException refused = Assert.Throws<CredentialsNotInContextException>(
                    () => implementation.CreateReport(registry, "AssetList.rpt"));
                Assert.Equal((int)CredentialsErrorCode.NoCredentialsInContext, refused.Code);
            }
        }
    }
}
