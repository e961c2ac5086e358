using System;
using System.IO;
using System.Xml;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Utility.Encryption;
using Xunit;

// The settings folder is named by an environment variable: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Tests
{
    /// <summary>
    /// A copy of the shipped settings folder, in use through TRACKIT_CONFIG (and ODBCINI) for one test,
    /// with the Reporting component started on it as the host starts it.
    /// </summary>
    public sealed class TestSettings : IDisposable
    {
        /// <summary>
        /// A new folder per instance, so a folder left behind by a failed run never collides with
        /// this one.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "trackit-tests-" + Guid.NewGuid().ToString("N"));
        public readonly SecurityCredentials Credentials;
        public readonly ReportingLocal Reporting = new ReportingLocal();

        public TestSettings()
        {
            string shipped = Path.Combine(AppContext.BaseDirectory, "config");
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                // The relative path keeps the shipped subfolder layout inside the copy.
                string copy = Path.Combine(Folder, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Both variables are process-wide and must be set before authenticating and before
            // OnInit read the settings.
            Environment.SetEnvironmentVariable("TRACKIT_CONFIG", Folder);
            Environment.SetEnvironmentVariable("ODBCINI", OdbcIni);

            using (Security security = SecurityFactory.GetInstance())
            {
                // The component authenticates under its own name, with a password derived from
                // that name.
                Credentials = security.Authenticate(new ComponentName("Reporting", ComponentEncryption.CreateComponentPassword("Reporting")));
            }
            Reporting.OnInit(Credentials);
        }

        public string OdbcIni
        {
            get { return Path.Combine(Folder, "odbc.ini"); }
        }

        /// <summary>
        /// Adds a label to the Labels section of the copy's TrackIt.config.
        /// </summary>
        public void AddLabel(string name, string text)
        {
            string fileName = Path.Combine(Folder, "TrackIt.config");
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            XmlElement label = document.CreateElement("label");
            label.SetAttribute("name", name);
            label.InnerText = text;
            document.SelectSingleNode("/configuration/section[@name='Labels']").AppendChild(label);
            document.Save(fileName);
        }

        /// <summary>
        /// A report file in the Crystal Reports stand-in's format.
        /// </summary>
        public static byte[] Report(string content)
        {
            return System.Text.Encoding.UTF8.GetBytes("<report title=\"Test\">" + content + "</report>");
        }

        /// <summary>
        /// The text of an exported report.
        /// </summary>
        public static string Pdf(Stream report)
        {
            // The given stream is disposed here, so callers can pass CreateReport's result
            // directly.
            using (report)
            using (MemoryStream bytes = new MemoryStream())
            {
                report.CopyTo(bytes);
                // Latin1 maps every byte to one character, so binary PDF content survives and its
                // text can be searched.
                return System.Text.Encoding.Latin1.GetString(bytes.ToArray());
            }
        }

        public void Dispose()
        {
            // Reporting is disposed first, while its folder and variables still exist.
            Reporting.Dispose();
            Environment.SetEnvironmentVariable("TRACKIT_CONFIG", null);
            Environment.SetEnvironmentVariable("ODBCINI", null);
            Directory.Delete(Folder, true);
        }
    }
}
