/*
 * Covers report files kept in the settings: building configs from a key or from a loaded document,
 * adding, saving and deleting stored reports per source, checking file names, and counting a
 * stored report's parameters.
 */
using System.Data;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using TrackIt.Business.Reporting;
using Xunit;

namespace TrackIt.Tests
{
    public class ReportFileTests
    {
        [Fact]
        public void CreateReportConfigByKeyOrFromAReportDocumentOnly()
        {
            using (TestSettings settings = new TestSettings())
            {
                // Creating a config by key needs no stored file: Mine.rpt is never added in this
                // test, yet the config keeps its key and owner.
                IReportConfig byKey = settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.User, "Mine.rpt", "Mine", "Helpdesk");
                Assert.Equal("Mine.rpt", byKey.ReportKey);
                Assert.Equal("Helpdesk", byKey.Owner);

                string path = Path.Combine(settings.Folder, "AssetList.rpt");
                // Writes the shipped system report to disk so it can be loaded into a document of
                // its own.
                settings.Reporting.SaveReportToFile("AssetList.rpt", ReportSource.System, path);
                ReportDocument document = new ReportDocument();
                document.Load(path);
                // Given a loaded document, the config takes the key AssetList.rpt and holds that
                // same document instance.
                IReportConfig fromDocument = settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.System, document, "Assets", "System");
                Assert.Equal("AssetList.rpt", fromDocument.ReportKey);
                Assert.Same(document, fromDocument.ReportDocument);

                // An object that is not a report document, here a DataSet, is refused with
                // WrongReportObjectType.
                InvalidReportException refused = Assert.Throws<InvalidReportException>(
                    () => settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.System, new DataSet(), "Assets", "System"));
                Assert.Equal((int)ReportingErrorCode.WrongReportObjectType, refused.Code);
            }
        }

        [Fact]
        public void AddSaveAndDeleteAReportFile()
        {
            using (TestSettings settings = new TestSettings())
            {
                byte[] content = TestSettings.Report("<table name=\"Call\"><field name=\"Id\"/></table>");
                string path = Path.Combine(settings.Folder, "saved.rpt");
                settings.Reporting.AddReport("Mine.rpt", ReportSource.User, content);
                // The saved file holds exactly the bytes that were added.
                settings.Reporting.SaveReportToFile("Mine.rpt", ReportSource.User, path);
                Assert.Equal(content, File.ReadAllBytes(path));

                // Reports are looked up per source, so the user report is not found when asked for
                // as a system report.
                ReportingException otherSource = Assert.Throws<ReportingException>(
                    () => settings.Reporting.SaveReportToFile("Mine.rpt", ReportSource.System, path));
                Assert.Equal((int)ReportingErrorCode.ReportNotFoundInConfiguration, otherSource.Code);

                settings.Reporting.DeleteReport("Mine.rpt", ReportSource.User);
                ReportingException deleted = Assert.Throws<ReportingException>(
                    () => settings.Reporting.SaveReportToFile("Mine.rpt", ReportSource.User, path));
                Assert.Equal((int)ReportingErrorCode.ReportNotFoundInConfiguration, deleted.Code);

                // A space makes the name invalid, and the exception carries the invalid characters
                // as its first argument.
                ReportingException badName = Assert.Throws<ReportingException>(
                    () => settings.Reporting.AddReport("My report.rpt", ReportSource.User, content));
                Assert.Equal((int)ReportingErrorCode.InvalidReportFileName, badName.Code);
                Assert.Equal(" ", badName.Arguments[0]);
            }
        }

        [Fact]
        public void IsValidReportFileNameNamesTheInvalidCharacters()
        {
            using (TestSettings settings = new TestSettings())
            {
                string invalid;
                // Letters, digits, underscore and the dot pass, and the out value is then empty.
                Assert.True(settings.Reporting.IsValidReportFileName("Asset_List2.rpt", out invalid));
                Assert.Equal("", invalid);
                // The invalid characters are collected in the order they occur, so a space and
                // then # give " #".
                Assert.False(settings.Reporting.IsValidReportFileName("Asset List#2.rpt", out invalid));
                Assert.Equal(" #", invalid);
                // A null name is invalid and is reported as the word null.
                Assert.False(settings.Reporting.IsValidReportFileName(null, out invalid));
                Assert.Equal("null", invalid);
            }
        }

        [Fact]
        public void GetReportParameterCountCountsTheStoredReportsParameters()
        {
            using (TestSettings settings = new TestSettings())
            {
                settings.Reporting.AddReport("Prompted.rpt", ReportSource.User,
                    TestSettings.Report("<parameter name=\"From\" prompt=\"From\"/><parameter name=\"To\" prompt=\"To\"/>"));
                IReportConfig config = settings.Reporting.CreateReportConfig(ReportType.Crystal, ReportSource.User, "Prompted.rpt", "Prompted", "Helpdesk");

                // The two parameters are counted from the stored file, and the config is left
                // without a document.
                Assert.Equal(2, settings.Reporting.GetReportParameterCount(config));
                Assert.Null(config.ReportDocument);
            }
        }
    }
}
