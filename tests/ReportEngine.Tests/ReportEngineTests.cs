/*
 * Integration tests that rebuild a PostgreSQL database named hqr_test from HQR.sql and
 * TestData.sql, with {dir} replaced by the temp folder. They run the engine for given execution
 * indexes and check the files, mails and errors it produces. The static constructor runs once
 * before the first test. It wipes the temp folder, creates output folders 1, 3 and 4, saves an
 * xlsx layout whose first cell holds a title, and stores that layout's bytes in report 2. Each
 * test instance gets its own pickup folder, so mails written in one test don't show up in another.
 */
using ClosedXML.Excel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using Xunit;

namespace ReportEngine.Tests
{
    public class ReportEngineTests
    {
        private const string ConnectionString = "XpoProvider=Postgres;Server=localhost;User ID=hqr;Password=hqr;Database=hqr_test";
        private static readonly string dir = Path.Combine(Path.GetTempPath(), "ReportEngineTests");
        private readonly string pickupDir = Directory.CreateDirectory(Path.Combine(dir, Guid.NewGuid().ToString())).FullName;
        private readonly List<string> files = new List<string>();
        private readonly List<string> errors = new List<string>();

        static ReportEngineTests()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            foreach (string folder in new[] { "1", "3", "4" })
                Directory.CreateDirectory(Path.Combine(dir, folder));
            using (XLWorkbook layout = new XLWorkbook())
            {
                layout.AddWorksheet("Report").Cell(1, 1).Value = "Sales report";
                layout.SaveAs(Path.Combine(dir, "layout.xlsx"));
            }

            // Pooled connections to hqr_test would block dropping the database; WITH (FORCE) also
            // ends any other sessions.
            NpgsqlConnection.ClearAllPools();
            Execute("postgres", "DROP DATABASE IF EXISTS hqr_test WITH (FORCE)");
            Execute("postgres", "CREATE DATABASE hqr_test");
            string sql = File.ReadAllText("HQR.sql")
                + File.ReadAllText("TestData.sql")
                + "UPDATE \"Reports\" SET \"TemplateFileContent\" = @content WHERE \"ReportId\" = 2";
            Execute("hqr_test", sql.Replace("{dir}", dir));
        }

        private static void Execute(string database, string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Server=localhost;User ID=hqr;Password=hqr;Database=" + database))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                // Every call binds @content, even for statements that don't use it. It reads
                // layout.xlsx, so the layout must be saved before the first call.
                command.Parameters.AddWithValue("content", File.ReadAllBytes(Path.Combine(dir, "layout.xlsx")));
                command.ExecuteNonQuery();
            }
        }

        private SmtpClient PickupSmtpClient()
        {
            return new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickupDir };
        }

        private void Start(string executionIndex)
        {
            // The pickup client writes each mail as a file in pickupDir instead of sending it.
            ReportEngine engine = new ReportEngine(ConnectionString, PickupSmtpClient(), "IPOS Reports", "reports@test");
            engine.ReportFileGenerated += (sender, fileName) => files.Add(fileName);
            engine.SubsciptionError += (ex, subscriptionId) => errors.Add(subscriptionId + ": " + ex.Message);
            engine.Start(executionIndex);
        }

        private string[] Mails()
        {
            return Directory.GetFiles(pickupDir).Select(File.ReadAllText).ToArray();
        }

        private static string[] ColumnA(string fileName)
        {
            using (XLWorkbook workbook = new XLWorkbook(fileName))
                return workbook.Worksheet(1).RowsUsed().Select(r => r.Cell(1).GetString()).ToArray();
        }

        [Fact]
        public void StartWritesAFilePerStoreAndOneForAllRows()
        {
            Start("1");

            Assert.Empty(errors);
            Assert.Equal(3, files.Count);
            // The asserts fix the order: one file per store, S1 then S2, each holding only that
            // store's rows, then a last file with every row, named with a timestamp.
            Assert.Equal(Path.Combine(dir, "1", "S1_20260101_20260131_SS26_Giorno_su_giorno.xlsx"), files[0]);
            // Column A holds the layout's title row, then the header row written by LoadData, then
            // one StoreId per record.
            Assert.Equal(new[] { "Sales report", "StoreId", "1", "1" }, ColumnA(files[0]));
            Assert.Equal(Path.Combine(dir, "1", "S2_20260101_20260131_SS26_Giorno_su_giorno.xlsx"), files[1]);
            Assert.Equal(new[] { "Sales report", "StoreId", "2" }, ColumnA(files[1]));
            Assert.Matches(@"/1/Sales All Tot\d{8}_\d{6}\.xlsx$", files[2]);
            Assert.Equal(new[] { "Sales report", "StoreId", "1", "1", "2" }, ColumnA(files[2]));
        }

        [Fact]
        public void StartGoesOnAfterFailingSubscriptions()
        {
            Start("2");

            // Errors from subscriptions 3, 4 and 5 each reach SubsciptionError, and the run
            // continues past them.
            Assert.Equal(3, errors.Count);
            Assert.Equal("3: The subscription URL is not valid.", errors[0]);
            Assert.Equal("4: The layout of the report could not be found.", errors[1]);
            // The message carries PostgreSQL's own error text for the missing function, so only
            // its key part is matched.
            Assert.Matches("^5: .*function nosuchreport.* does not exist", errors[2]);
        }

        [Fact]
        public void StartMailsTheReports()
        {
            Start("3");

            // Only subscription 8 fails. Four mails arrive: two to stores with attachments, and
            // two notices.
            Assert.Equal(new[] { "8: When AttachReportToEmail = false the URL must be set!" }, errors);
            string[] mails = Mails();
            Assert.Equal(4, mails.Length);
            string subject = "Subject: Sales " + DateTime.Now.ToString("yyyyMMdd");
            Assert.Single(mails, m => m.Contains("To: s1@test") && m.Contains(subject) && m.Contains("filename=S1_"));
            Assert.Single(mails, m => m.Contains("To: s2@test") && m.Contains(subject) && m.Contains("filename=S2_"));
            Assert.Single(mails, m => m.Contains("To: c1@test") && m.Contains("A report has been successfully generated"));
            Assert.Single(mails, m => m.Contains("To: boss@test") && m.Contains("A report has been successfully generated"));
        }

        [Fact]
        public void TestSMTPSendsATestMail()
        {
            new MailSender(PickupSmtpClient(), "IPOS Reports", "reports@test").TestSMTP("admin@test");

            string mail = Mails().Single();
            Assert.Contains("To: admin@test", mail);
            Assert.Contains("Subject: IPOS Reports TEST EMAIL", mail);
            Assert.Contains("Configuration OK", mail);
        }

        [Fact]
        public void MainFormListsTheGeneratedFiles()
        {
            // The form reads the connection string from the settings, so it must be set before the
            // click.
            Properties.Settings.Default["HQRConnectionString"] = ConnectionString;
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Controls are found by the Name values set in InitializeComponent.
                form.Controls["textBoxExecutionIndex"].Text = "4";
                ((Button)form.Controls["buttonStart"]).PerformClick();

                Assert.Matches(@"/4/Sales All Tot\d{8}_\d{6}\.xlsx$", ((ListBox)form.Controls["listBoxResults"]).Items.Cast<string>().Single());
            }
        }
    }
}
