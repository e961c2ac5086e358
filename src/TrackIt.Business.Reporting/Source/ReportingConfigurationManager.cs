/*
 * Reads and writes the Reporting settings. The deployment spec comes from the Reporting section of
 * TrackIt.config. The report tree is written as XML to CustomReports.xml in the settings folder.
 * SaveConfiguration rebuilds the whole file from a ConfigurationSection tree, writing a section's
 * parameters before its subsections at each level. Nothing is cached: the path and the spec are
 * worked out again on every read.
 */
using System;
using System.IO;
using System.Xml;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using TrackIt.Core.Configuration;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// The Reporting settings: the component's deployment spec (the Reporting section of TrackIt.config)
    /// and the reports registry file, CustomReports.xml.
    /// </summary>
    public class ReportingConfigurationManager
    {
        /// <summary>
        /// The settings folder is looked up on each read, so changing TRACKIT_CONFIG changes the
        /// file used by later calls.
        /// </summary>
        internal static string CustomReportsFileName
        {
            get { return Path.Combine(ConfigurationFactory.SettingsFolder, "CustomReports.xml"); }
        }

        public DeploymentSpec DeploymentSpec
        {
            get
            {
                // Reloads TrackIt.config on each access of DeploymentSpec.
                ConfigurationParameter spec = ConfigurationFactory.GetTrackItSection("Reporting").GetParameter("DeploymentSpec");
                // Enum.Parse is case-sensitive here. It throws ArgumentException when the
                // InstanceCreationStrategy attribute is not a member name, and
                // ArgumentNullException when the attribute value is null.
                return new DeploymentSpec
                {
                    ImplementationClass = spec.GetAttributeValue("ImplementationClass"),
                    InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(typeof(InstanceCreationStrategyType), spec.GetAttributeValue("InstanceCreationStrategy")),
                    InterceptorClass = spec.GetAttributeValue("InterceptorClass")
                };
            }
        }

        /// <summary>
        /// Writes the configuration tree back to CustomReports.xml.
        /// </summary>
        public void SaveConfiguration(ConfigurationSection rootSection)
        {
            // A fresh document is built, so the saved file holds only what rootSection contains.
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement(ReportsConfigurationHelper.ConfigurationElementName));
            Write(document.DocumentElement, rootSection);
            // XmlDocument.Save overwrites any existing CustomReports.xml.
            document.Save(CustomReportsFileName);
        }

        private static void Write(XmlElement element, ConfigurationSection section)
        {
            // Each parameter becomes one report element carrying a name attribute, its other
            // attributes, and its value as text.
            foreach (ConfigurationParameter parameter in section.GetParameters().Values)
            {
                XmlElement parameterElement = element.OwnerDocument.CreateElement(ReportsConfigurationHelper.ReportElementName);
                parameterElement.SetAttribute(ReportsConfigurationHelper.NameAttribute, parameter.Name);
                foreach (ConfigurationAttribute attribute in parameter.Attributes.Values)
                {
                    // SetAttribute replaces an attribute of the same name, so a parameter
                    // attribute that shares the name attribute's name overwrites the parameter's
                    // name.
                    parameterElement.SetAttribute(attribute.Name, attribute.Value);
                }
                // A null value is written as empty text, so it reads back as an empty string.
                parameterElement.InnerText = parameter.Value ?? "";
                element.AppendChild(parameterElement);
            }

            // Subsections are written recursively after the parameters. For example, a root with
            // one parameter and one subsection yields a report element followed by a section
            // element holding the subsection's own elements.
            foreach (ConfigurationSection subsection in section.GetSubsections().Values)
            {
                XmlElement sectionElement = element.OwnerDocument.CreateElement(ReportsConfigurationHelper.SectionElementName);
                sectionElement.SetAttribute(ReportsConfigurationHelper.NameAttribute, subsection.Name);
                Write(sectionElement, subsection);
                element.AppendChild(sectionElement);
            }
        }
    }
}
