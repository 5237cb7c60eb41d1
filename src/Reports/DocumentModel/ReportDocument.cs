using DevExpress.Xpo;
using ReportEngine.HQR;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReportEngine
{
    /// <summary>
    /// The engine sets Report, Subscription, Period, DataSource, StoresList, FileDepth, EntityName
    /// and FileName, then calls LoadLayout and then LoadData.
    /// </summary>
    public abstract class ReportDocument
    {
        private XPDataView dataSource;
        public Reports Report { get; set; }
        public ReportSubscriptions Subscription { get; set; }
        public ReportPeriod Period;
        public string EntityName { get; set; }
        public string FileName { get; set; }
        public string FileDepth { get; set; }
        public List<Stores> StoresList { get; set; }
        /// <summary>
        /// The same view is shared by every group's document. Its FilterString is changed before
        /// each one.
        /// </summary>
        public XPDataView DataSource { get => dataSource; set => dataSource = value; }

        public ReportDocument()
        {
        }

        /// <summary>
        /// Loads a report layout from a file.
        /// </summary>
        public virtual void LoadLayout(string fileName)
        {
        }
        /// <summary>
        /// Gets the stream containing the report's contents.
        /// </summary>
        public abstract MemoryStream LoadData();

        /// <summary>
        /// Gets the report file extension.
        /// </summary>
        public abstract string FileExtension { get; }
    }
}
