/*
 * Tests the Reporting component as a whole, through the ReportingLocal that TestSettings starts.
 * It checks which implementation the component loads, the order of its observer calls, and how
 * report schedules are stored, updated, listed and deleted through one database session.
 */
using System.Collections.Generic;
using System.Linq;
using TrackIt.Business.Reporting;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.DataAccess;
using Xunit;

namespace TrackIt.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Records each registry creation hook the component invokes, in call order, so the test
        /// can compare the whole sequence.
        /// </summary>
        private sealed class RecordingObserver : AbstractReportingObserver
        {
            public readonly List<string> Calls = new List<string>();

            public override void PreCreateReportsRegistry()
            {
                Calls.Add("Pre");
            }

            public override void PostCreateReportsRegistry()
            {
                Calls.Add("Post");
            }
        }

        [Fact]
        public void ComponentStartsFromTheSettingsAndTellsItsObserver()
        {
            using (TestSettings settings = new TestSettings())
            {
                // The implementation is given as an assembly-qualified class name, and the test
                // expects the Crystal implementation in the TrackIt assembly.
                Assert.Equal("TrackIt.Business.Reporting.CrystalReportingImpl.CrystalReportingImpl, TrackIt",
                    settings.Reporting.GetInstanceInformation().ImplementationClassName);

                RecordingObserver observer = new RecordingObserver();
                settings.Reporting.Observer = observer;
                settings.Reporting.CreateReportsRegistry();
                // One registry creation must call Pre and then Post, each exactly once.
                Assert.Equal(new[] { "Pre", "Post" }, observer.Calls);
            }
        }

        [Fact]
        public void ReportSchedulesArePersistedListedAndDeleted()
        {
            using (TestSettings settings = new TestSettings())
            using (DBSession session = new DBSession())
            {
                ReportSchedule daily = new ReportSchedule { ReportKey = "AssetList.rpt", Enabled = true };
                ReportSchedule paused = new ReportSchedule { ReportKey = "AssetList.rpt", Enabled = false };
                // A new schedule's Id starts at 0; persisting it inserts a row and writes the new
                // Id back onto the object, hence the nonzero check.
                settings.Reporting.PersistReportSchedule(session, daily);
                settings.Reporting.PersistReportSchedule(session, paused);
                Assert.NotEqual(0, daily.Id);
                // Only enabled schedules are listed: daily is included and paused is not.
                int[] enabled = settings.Reporting.GetAllEnabledReportSchedules(session).Select(schedule => schedule.Id).ToArray();
                Assert.Contains(daily.Id, enabled);
                Assert.DoesNotContain(paused.Id, enabled);

                int id = daily.Id;
                daily.Enabled = false;
                daily.ReportKey = "Calls.rpt";
                // Persisting a schedule that already has an Id updates the stored row. The Id
                // stays the same, and the new key and flag are read back.
                settings.Reporting.PersistReportSchedule(session, daily);
                ReportSchedule stored = settings.Reporting.GetReportSchedule(session, id);
                Assert.Equal(id, daily.Id);
                Assert.Equal("Calls.rpt", stored.ReportKey);
                Assert.False(stored.Enabled);

                settings.Reporting.DeleteReportSchedule(session, daily);
                settings.Reporting.DeleteReportSchedule(session, paused);
                // Reading an Id that was deleted yields null rather than throwing.
                Assert.Null(settings.Reporting.GetReportSchedule(session, id));
            }
        }
    }
}
