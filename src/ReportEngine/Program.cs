/*
 * Chooses the run mode from the command-line arguments. One argument is taken as an execution
 * index and runs all matching subscriptions with no UI. The pair "SMTPTEST" plus an address sends
 * a test mail. Any other argument list opens the main form.
 */
using ReportEngine.HQR;
using System;
using System.Windows.Forms;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace ReportEngine
{
    static class Program
    {
        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The check is an exact match, so "smtptest" with an address falls through to the main
            // form.
            if (args.Length == 1)
            {
                ReportEngine reportEngine = new ReportEngine(Properties.Settings.Default.HQRConnectionString);
                reportEngine.Start(args[0]);
            }
            else if (args.Length == 2 && args[0] == "SMTPTEST")
            {
                TestSmtp(args[1]);
            }
            else
                Application.Run(new MainForm());
        }

        /// <summary>
        /// Shows the outcome in a message box instead of throwing, so a failed test reports the
        /// SMTP exception message to the user.
        /// </summary>
        private static void TestSmtp(string address)
        {
            try
            {

                MailSender sender = new MailSender();
                sender.TestSMTP(address);
                MessageBox.Show("Test OK! Check your inbox " + address, "Report Engine", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Test FAILED: " + ex.Message, "Report Engine", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
