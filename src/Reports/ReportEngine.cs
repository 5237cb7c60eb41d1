/*
 * Runs scheduled report subscriptions. For an execution index, Start loads the matching
 * subscriptions. For each one, it calls the report's stored procedure and turns the two result
 * sets into an XPDataView. It then splits the rows into one filter per store or company and
 * produces one spreadsheet per filter. Each document is written to a folder, emailed, or both. A
 * failure in one subscription is logged and raised through SubsciptionError, and the loop moves on
 * to the next subscription. The current subscription, report, view, document and stream are kept
 * in fields shared by the private helpers, so these helpers depend on the order
 * ExecuteSubscription calls them in.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ReportEngine.HQR;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Mail;
using DevExpress.Xpo.DB;
using System.Data.SqlClient;

namespace ReportEngine
{
    public class ReportEngine
    {
        public delegate void ReportFileGeneratedEventHandler(object sender, string FileName);     // event delegate

        public delegate void SubsciptionErrorEventHandler(Exception ex, int subscriptionId);

        public event ReportFileGeneratedEventHandler ReportFileGenerated;

        public event SubsciptionErrorEventHandler SubsciptionError;
        private SmtpClient SmtpClient { get; set; }

        private string DisplayNameFrom { get; set; }

        private Session session;
        private ReportSubscriptions subscription;
        private Reports report;
        private XPDataView dataView;
        private MemoryStream docStream;
        private ReportDocument document;
        private MailSender mailSender;
        /// <summary>
        /// Applied as the global XPO SQL command timeout while each subscription runs.
        /// </summary>
        public int CommandTimeout = 300;
        public static string ConnectionString;
        private const string fileDepthStore = "Store";
        private const string fileDepthCompany = "Company";
        public static string logFile;

        /// <summary>
        /// Sets the static connection string and the process-wide XPO data layer, so every engine
        /// and session in the process uses this database. SchemaAlreadyExists means XPO will not
        /// create tables.
        /// </summary>
        public ReportEngine(string connectionString)
        {
            ConnectionString = connectionString;
            XpoDefault.DataLayer = XpoDefault.GetDataLayer(connectionString, DevExpress.Xpo.DB.AutoCreateOption.SchemaAlreadyExists);
            mailSender = new MailSender();
        }

        public ReportEngine(string connectionString, SmtpClient smtpClient, string displayNameFrom, string defaultSender)
        {
            ConnectionString = connectionString;
            XpoDefault.DataLayer = XpoDefault.GetDataLayer(connectionString, DevExpress.Xpo.DB.AutoCreateOption.SchemaAlreadyExists);
            mailSender = new MailSender(smtpClient, displayNameFrom, defaultSender);
        }

        /// <summary>
        /// All subscriptions whose ExecutionIndex equals the argument run in turn on one session,
        /// which is disposed at the end.
        /// </summary>
        public void Start(string executionIndex)
        {
            session = new Session();
            XPCollection<ReportSubscriptions> subscriptions = new XPCollection<ReportSubscriptions>(session, new BinaryOperator("ExecutionIndex", executionIndex));
            WriteLog(string.Format("Engine Started for execution {0}. Connection {1}", executionIndex, MaskConnectionString(session.ConnectionString)));

            foreach (ReportSubscriptions sub in subscriptions)
            {
                try
                {
                    try
                    {
                        WriteLog("Executing subscription " + sub.ReportSubscriptionId.ToString());
                        DevExpress.Xpo.DB.ConnectionProviderSql.GlobalDefaultCommandTimeout = CommandTimeout;
                        ExecuteSubscription(sub);
                    }
                    catch (DevExpress.Xpo.DB.Exceptions.SqlExecutionErrorException ex)
                    {
                        // XPO wraps SQL errors, so the inner exception, which carries the database
                        // message, is what gets logged and reported.
                        WriteLog(ex.InnerException.Message);
                        if (SubsciptionError != null) SubsciptionError(ex.InnerException, sub.ReportSubscriptionId);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                        if (SubsciptionError != null) SubsciptionError(ex, sub.ReportSubscriptionId);
                    }
                }
                finally
                {
                    //Restore default Timout value
                    DevExpress.Xpo.DB.ConnectionProviderSql.GlobalDefaultCommandTimeout = 300;
                }
            }

            WriteLog("Engine Stopped");
            session.Dispose();
        }

        /// <summary>
        /// Replaces any Password or Pwd value with asterisks before logging;
        /// DbConnectionStringBuilder matches keys case-insensitively. An unparsable string is
        /// logged as empty.
        /// </summary>
        private static string MaskConnectionString(string connectionString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                foreach (string key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key))
                        builder[key] = "*****";
                }
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the SeasonId parameter is missing, is not an integer, or no Seasons
        /// row has that key.
        /// </summary>
        public static Seasons GetSeasonReportParameterValue(ReportSubscriptions subscription)
        {
            string val = GetReportParameterValue(subscription, "SeasonId");
            int seasonId = 0;
            if (val == null || !int.TryParse(val, out seasonId))
                return null;

            Seasons season = subscription.Session.GetObjectByKey<Seasons>(seasonId);
            if (season == null)
                return null;

            return season;
        }

        /// <summary>
        /// Compares names case-insensitively and returns the first match's value, or null when none
        /// matches.
        /// </summary>
        public static string GetReportParameterValue(ReportSubscriptions subscription, string parameterName)
        {
            foreach (ReportSubscriptionsParameters par in subscription.ReportSubscriptionsParametersCollection)
            {
                if (par.ReportParameterId.Name.ToUpper().Equals(parameterName.ToUpper()))
                    return par.ParameterValue;
            }
            return null;
        }

        static private void WriteLog(string message)
        {
            // The log path is fixed on first use, so a run that passes midnight keeps writing to
            // the first day's file.
            if (logFile == null)
                CreateLogFile();

            // Each entry starts on a new line with a day/month/year timestamp.
            File.AppendAllText(logFile, string.Format("{0}{1}: {2}", Environment.NewLine, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), message));
        }

        static void CreateLogFile()
        {
            // There is one folder per month and one file per day, and the folder is created if it
            // is missing.
            logFile = string.Format(@"C:\EVLEDEX\Logs\{0:yyyy_MM}\IPOS.ReportEngine\ReportEngine.{0:yyyy_MM_dd}.txt", DateTime.Now);
            string logPath = Directory.GetParent(logFile).FullName;
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);
        }

        private void ExecuteSubscription(ReportSubscriptions subscription)
        {
            this.subscription = subscription;
            this.report = this.subscription.ReportId;

            // The stored procedure gets only the subscription id and must return two result sets:
            // column metadata first, then the data rows.
            SelectedData result = session.ExecuteQueryWithMetadata(string.Format("EXEC {0} @ReportSubscriptionId={1}", report.StoreProcedure, this.subscription.ReportSubscriptionId));
            this.dataView = CreateDataView(result);
            List<string> groupFilters = GetGroupFilters();

            foreach (string groupFilter in groupFilters)
            {
                // Each group filter yields its own document; a null filter means one document with
                // all rows.
                ExecuteSubscriptionForGroup(groupFilter);
            }
        }

        private void ExecuteSubscriptionForGroup(string groupFilter)
        {
            // The shared view is filtered in place, so the document sees only this group's rows.
            this.dataView.FilterString = groupFilter;
            this.document = new SpreadsheetDocument();
            document.Report = report;
            document.Subscription = subscription;
            document.Period = new ReportPeriod(this.subscription.ReportSubscriptionId);
            document.DataSource = dataView;
            document.LoadLayout(GetLayoutFile(this.subscription.ReportId));


            string entityCode;
            string entityEmail;
            List<Stores> storesList;
            // Resolves the file label, the group's own email and the store list from the filter.
            GetEntityInfo(groupFilter, out entityCode, out entityEmail, out storesList);

            document.StoresList = storesList;
            document.FileDepth = this.subscription.FileDepth;
            if (string.IsNullOrEmpty(entityEmail))
                entityEmail = this.subscription.RecipientEmail;

            document.EntityName = entityCode;

            // This must come after Period and EntityName are set, because GetFileName formats
            // both.
            document.FileName = GetFileName();
            docStream = document.LoadData();
            try
            {
                if (!string.IsNullOrEmpty(this.subscription.Url))
                {   //Write file to disk
                    WriteReportToDisk();
                }
                // Disk output and email are independent; a subscription with neither a Url nor any
                // address produces the file but stores and sends nothing.
                if (!string.IsNullOrEmpty(entityEmail))
                {
                    SendReportToEmail(entityEmail);
                }
            }
            finally
            {
                docStream.Dispose();
            }
        }

        /// <summary>
        /// FileNameFormat receives {0} from date, {1} to date, {2} entity name, {3} season code,
        /// {4} the previous-period label and {5} the current time. An empty format, or any
        /// exception while formatting, falls back to "ReportName EntityyyyyMMdd_HHmmss.ext".
        /// </summary>
        private string GetFileName()
        {
            try
            {
                if (string.IsNullOrEmpty(subscription.ReportId.FileNameFormat))
                {
                    throw new Exception();//Will fallback to file name unformatted
                }

                string seasonCode = "";
                Seasons season = GetSeasonReportParameterValue(subscription);
                if (season != null)
                    seasonCode = season.Code;

                string prevPeriod = subscription.PreviousPeriod == 1 ? "Giorno_su_giorno" : "Data_su_data";

                return string.Format(subscription.ReportId.FileNameFormat, document.Period.FromDate, document.Period.ToDate,
                    document.EntityName, seasonCode, prevPeriod, DateTime.Now);
            }
            catch
            {
                return string.Format("{0} {1}{2}.{3}", report.Name, document.EntityName, DateTime.Now.ToString("yyyyMMdd_HHmmss"), document.FileExtension);
            }


        }

        /// <summary>
        /// The defaults are "Tot", no email and an empty list. A filter such as "CompanyId = 7" or
        /// "StoreId = 12" is parsed as XPO criteria to load that entity. Its email is used only
        /// when MailDestination names the same level. A null filter fills the list from the
        /// subscription's store cluster.
        /// </summary>
        private void GetEntityInfo(string groupFilter, out string entityCode, out string entityEmail, out List<Stores> storesList)
        {
            entityCode = "Tot";
            entityEmail = null;
            storesList = new List<Stores>();
            if (groupFilter != null)
            {
                if (groupFilter.StartsWith("CompanyId"))
                {
                    Companies company = session.FindObject<Companies>(CriteriaOperator.Parse(groupFilter));
                    if (company != null)
                    {
                        entityCode = company.Code;
                        if (subscription.MailDestination != null && subscription.MailDestination == fileDepthCompany)
                            entityEmail = company.Email;
                    }
                }
                else if (groupFilter.StartsWith("StoreId"))
                {
                    Stores store = session.FindObject<Stores>(CriteriaOperator.Parse(groupFilter));
                    if (store != null)
                    {
                        entityCode = store.Code;
                        if (subscription.MailDestination != null && subscription.MailDestination == fileDepthStore)
                            entityEmail = store.Email;

                        storesList.Add(store);
                    }
                }
            }
            else
            {
                foreach (StoreClusterDetails store in subscription.StoreClusterId.StoreClusterDetailsCollection)
                {
                    storesList.Add(store.StoreId);
                }
            }
        }

        private void SendReportToEmail(string address)
        {
            string subject = string.Format("{0} {1}", subscription.ReportId.Name, DateTime.Now.ToString("yyyyMMdd"));

            string emailBody;

            List<Attachment> attachmentsList = new List<Attachment>();
            // Attaching the report takes priority. Without an attachment, the email is only a
            // notice, so it requires a Url where the file was saved; otherwise the subscription
            // fails.
            if (this.subscription.AttachReportToEmail)
            {
                emailBody = this.subscription.ReportId.Name;
                // Rewinds the stream so the attachment reads it from the start, whatever position
                // LoadData left.
                docStream.Seek(0, SeekOrigin.Begin);
                Attachment xlsAttachment = new Attachment(docStream, document.FileName, "Application/xls");
                attachmentsList.Add(xlsAttachment);
            }
            else if (!string.IsNullOrEmpty(this.subscription.Url))
            {
                emailBody = "A report has been successfully generated";
            }
            else throw new Exception("When AttachReportToEmail = false the URL must be set!");

            mailSender.SendEmail(address, subject, emailBody, attachmentsList);
        }

        private void WriteReportToDisk()
        {
            // The Url must be an existing directory; it is never created here.
            if (!Directory.Exists(this.subscription.Url))
                throw new Exception("The subscription URL is not valid.");

            string filePath = Path.Combine(this.subscription.Url, document.FileName);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (FileStream file = new FileStream(filePath, FileMode.Create))
            {
                // ToArray copies the whole buffer regardless of the stream position, so the file
                // always gets the full document.
                file.Write(docStream.ToArray(), 0, (int)docStream.Length);
            }

            // Subscribers receive the full path of the written file.
            if (ReportFileGenerated != null)
                ReportFileGenerated(this, filePath);
        }

        /// <summary>
        /// Convert the query result in a DataView
        /// </summary>

        private XPDataView CreateDataView(SelectedData data)
        {
            // In the metadata result set, each row describes one column: value 0 is its name and
            // value 2 is a DBColumnType name that is parsed into a .NET type. A type name that
            // does not parse throws.
            XPDataView dataView = new XPDataView();
            foreach (SelectStatementResultRow column in data.ResultSet[0].Rows)
            {
                dataView.AddProperty((string)column.Values[0], DBColumn.GetType(
                        (DBColumnType)Enum.Parse(typeof(DBColumnType), (string)column.Values[2])
                        ));
            }

            // The second result set holds the data rows, loaded against the properties defined
            // above.
            dataView.LoadData(new SelectedData(data.ResultSet[1]));
            return dataView;
        }



        /// <summary>
        /// Split the report in filtered collection based on the FileDepth parameter
        /// </summary>
        /// <returns></returns>
        private List<string> GetGroupFilters()
        {
            // The list holds one XPO filter string per group, or a single null when there is no
            // grouping.
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(subscription.FileDepth))
                list.Add(null);
            else
            {
                string fieldName = "";
                if (subscription.FileDepth == fileDepthStore)
                    fieldName = "StoreId";
                else if (subscription.FileDepth == fileDepthCompany)
                    fieldName = "CompanyId";

                // When the data has no StoreId or CompanyId column, one ungrouped document is
                // produced.
                if (dataView.Properties[fieldName] == null)
                {
                    list.Add(null);//No group filter
                    return list;
                }

                int groupVal = (int)dataView[0][fieldName];
                // Groups are runs of equal consecutive values, so the rows must be sorted by the
                // field. For example, StoreId values 3,3,5,5 give "StoreId = 3" and "StoreId = 5",
                // while 3,5,3 gives three filters with 3 repeated.
                foreach (DataViewRecord row in dataView)
                {
                    int rowVal = (int)row[fieldName];
                    if (rowVal != groupVal)
                    {
                        list.Add(fieldName + " = " + groupVal);
                        groupVal = (int)row[fieldName];
                    }
                }
                // The loop emits a group only when the value changes, so the final run is added
                // here.
                list.Add(fieldName + " = " + groupVal);//Add group for the last row
            }

            return list;
        }

        /// <summary>
        /// A template path takes precedence. Otherwise, stored template bytes are written to a
        /// timestamped .xlsx in the temp folder, and that path is returned.
        /// </summary>
        private string GetLayoutFile(Reports report)
        {
            if (!string.IsNullOrEmpty(report.TemplateFilePath))
                return report.TemplateFilePath;
            else if (report.TemplateFileContent != null)
            {
                string tempFile = string.Format(@"{0}TemplateLayout_{1:yyyyMMdd_HHmmss}.xlsx", Path.GetTempPath(), DateTime.Now);
                File.WriteAllBytes(tempFile, report.TemplateFileContent);
                return tempFile;
            }
            else throw new Exception("The layout of the report could not be found.");

        }

    }
}
