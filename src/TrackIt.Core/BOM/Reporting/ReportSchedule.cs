using System.Collections.Generic;

namespace TrackIt.Core.BOM.Reporting
{
    /// <summary>
    /// A schedule on which a report is run; a new one has Id 0 until it is persisted.
    /// </summary>
    public class ReportSchedule
    {
        public int Id { get; set; }
        public string ReportKey { get; set; }
        public bool Enabled { get; set; }
    }

    public class ReportScheduleCollection : List<ReportSchedule>
    {
    }
}
