/*
 * Reads a subscription's FromDate and ToDate parameters through
 * ReportEngine.GetReportParameterValue, using today's date when a value is null. A value that is
 * set must be a date string that DateTime.Parse accepts in the current culture, or parsing throws.
 */
using DevExpress.Xpo;
using ReportEngine.HQR;
using System;

namespace ReportEngine
{
    public class ReportPeriod
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        public ReportPeriod(int reportSubscriptionId)
        {
            // The parameterless Session uses the default data layer, which must be set before this
            // constructor runs.
            using (Session session = new Session())
            {
                ReportSubscriptions subscription = session.GetObjectByKey<ReportSubscriptions>(reportSubscriptionId);
                FromDate = GetDate(subscription, "FromDate");
                ToDate = GetDate(subscription, "ToDate");
            }
        }

        private static DateTime GetDate(ReportSubscriptions subscription, string parameterName)
        {
            string value = ReportEngine.GetReportParameterValue(subscription, parameterName);
            return value == null ? DateTime.Today : DateTime.Parse(value);
        }
    }
}
