// A plain stand-in for the Crystal Reports engine, not the real SAP product:
// the layout of a report (areas, sections, text and subreport objects).
using System.Collections.Generic;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// The layout of a report: its areas and, in order, all their sections.
    /// </summary>
    public sealed class ReportDefinition
    {
        public Areas Areas { get; } = new Areas();

        public Sections Sections { get; } = new Sections();
    }

    public sealed class Areas : List<Area>
    {
    }

    /// <summary>
    /// An area of a report (report header, details...) and its sections.
    /// </summary>
    public sealed class Area
    {
        public Sections Sections { get; } = new Sections();
    }

    /// <summary>
    /// The library's Sections can also be indexed by section name. This List takes only an int
    /// index.
    /// </summary>
    public sealed class Sections : List<Section>
    {
    }

    /// <summary>
    /// A section of an area and the objects placed in it.
    /// </summary>
    public sealed class Section
    {
        public ReportObjects ReportObjects { get; } = new ReportObjects();
    }

    public sealed class ReportObjects : List<ReportObject>
    {
    }

    public abstract class ReportObject
    {
        internal ReportObject()
        {
        }

        public abstract ReportObjectKind Kind { get; }
    }

    public sealed class TextObject : ReportObject
    {
        internal TextObject(string text)
        {
            Text = text;
        }

        public override ReportObjectKind Kind
        {
            get { return ReportObjectKind.TextObject; }
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// A subreport: a report document of its own, placed in a section.
    /// </summary>
    public sealed class SubreportObject : ReportObject
    {
        internal readonly ReportDocument Parent;
        internal readonly ReportDocument Document;

        internal SubreportObject(string name, ReportDocument parent, ReportDocument document)
        {
            SubreportName = name;
            Parent = parent;
            Document = document;
        }

        public override ReportObjectKind Kind
        {
            get { return ReportObjectKind.SubreportObject; }
        }

        public string SubreportName { get; }

        /// <summary>
        /// Opens a subreport of the containing report by name (null when there is none).
        /// </summary>
        public ReportDocument OpenSubreport(string subreportName)
        {
            return Parent.OpenSubreport(subreportName);
        }
    }
}
