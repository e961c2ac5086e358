/*
 * Runs the Reporting component from a host's side. It authenticates as the Reporting component,
 * initializes a ReportingLocal with the resulting credentials, prints the key and title of each
 * registered report, then renders the report named by the first argument into the file named by
 * the second.
 */
using System;
using System.IO;
using TrackIt.Business.Reporting;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Utility.Encryption;

namespace TrackIt.Example
{
    /// <summary>
    /// Does the host's part: signs in, starts the Reporting component, lists its reports
    /// and writes one of them as a PDF. Usage: Example KEY OUT.pdf
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any argument count other than two prints the usage line and exits with code 2,
            // before any sign-in.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example REPORT_KEY OUT.pdf");
                return 2;
            }

            SecurityCredentials credentials;
            using (Security security = SecurityFactory.GetInstance())
            {
                credentials = security.Authenticate(new ComponentName("Reporting", ComponentEncryption.CreateComponentPassword("Reporting")));
            }

            using (ReportingLocal reporting = new ReportingLocal())
            {
                reporting.OnInit(credentials);
                ReportsRegistry registry = reporting.CreateReportsRegistry();
                foreach (IReportConfig report in registry)
                {
                    Console.WriteLine("{0}\t{1}", report.ReportKey, report.Title);
                }

                // File.Create overwrites an existing file. Both streams are closed at the end of
                // the using blocks, before the success line is printed.
                using (Stream pdf = reporting.CreateReport(registry, args[0]))
                using (FileStream file = File.Create(args[1]))
                {
                    pdf.CopyTo(file);
                }
            }

            Console.WriteLine("Wrote {0}", args[1]);
            return 0;
        }
    }
}
