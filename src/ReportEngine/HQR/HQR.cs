/*
 * Maps the report subscription tables to XPO lite objects. A subscription reaches its report and
 * its store cluster through reference properties. Its parameter rows, and a cluster's detail rows,
 * are instead found by matching a plain integer foreign key against the parent's key. Each object
 * is bound to the Session passed to its constructor, and the two collection getters query through
 * that same session. Nothing is cached, so each read of a collection property builds a new
 * XPCollection with a fresh criterion.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace ReportEngine.HQR
{
    public class ReportSubscriptions : XPLiteObject
    {
        public ReportSubscriptions(Session session) : base(session)
        {
        }

        [Key]
        public int ReportSubscriptionId { get; set; }
        public string ExecutionIndex { get; set; }
        /// <summary>
        /// Despite the Id name, this holds the Reports object, not its key.
        /// </summary>
        public Reports ReportId { get; set; }
        public string FileDepth { get; set; }
        public string MailDestination { get; set; }
        public string RecipientEmail { get; set; }
        public string Url { get; set; }
        public bool AttachReportToEmail { get; set; }
        public int PreviousPeriod { get; set; }
        /// <summary>
        /// Holds the StoreClusters object, whose StoreClusterDetailsCollection lists the stores
        /// belonging to the cluster.
        /// </summary>
        public StoreClusters StoreClusterId { get; set; }

        /// <summary>
        /// The criterion uses the key's value at the moment of the read, so ReportSubscriptionId
        /// must be loaded or set first.
        /// </summary>
        public XPCollection<ReportSubscriptionsParameters> ReportSubscriptionsParametersCollection
        {
            get { return new XPCollection<ReportSubscriptionsParameters>(Session, new BinaryOperator("ReportSubscriptionId", ReportSubscriptionId)); }
        }
    }

    public class ReportSubscriptionsParameters : XPLiteObject
    {
        public ReportSubscriptionsParameters(Session session) : base(session)
        {
        }

        [Key]
        public int ReportSubscriptionsParameterId { get; set; }
        /// <summary>
        /// Holds the parent subscription's key as a plain int;
        /// ReportSubscriptionsParametersCollection selects rows by equality on this column.
        /// </summary>
        public int ReportSubscriptionId { get; set; }
        public ReportParameters ReportParameterId { get; set; }
        public string ParameterValue { get; set; }
    }

    public class ReportParameters : XPLiteObject
    {
        public ReportParameters(Session session) : base(session)
        {
        }

        [Key]
        public int ReportParameterId { get; set; }
        public string Name { get; set; }
    }

    public class Reports : XPLiteObject
    {
        public Reports(Session session) : base(session)
        {
        }

        [Key]
        public int ReportId { get; set; }
        public string Name { get; set; }
        public string StoreProcedure { get; set; }
        public string FileNameFormat { get; set; }
        public string TemplateFilePath { get; set; }
        public byte[] TemplateFileContent { get; set; }
    }

    public class Seasons : XPLiteObject
    {
        public Seasons(Session session) : base(session)
        {
        }

        [Key]
        public int SeasonId { get; set; }
        public string Code { get; set; }
    }

    public class Companies : XPLiteObject
    {
        public Companies(Session session) : base(session)
        {
        }

        [Key]
        public int CompanyId { get; set; }
        public string Code { get; set; }
        public string Email { get; set; }
    }

    public class Stores : XPLiteObject
    {
        public Stores(Session session) : base(session)
        {
        }

        [Key]
        public int StoreId { get; set; }
        public string Code { get; set; }
        public string Email { get; set; }
    }

    public class StoreClusters : XPLiteObject
    {
        public StoreClusters(Session session) : base(session)
        {
        }

        [Key]
        public int StoreClusterId { get; set; }

        /// <summary>
        /// Selects detail rows by this cluster's key; each detail's StoreId then gives the Stores
        /// row with its Code and Email.
        /// </summary>
        public XPCollection<StoreClusterDetails> StoreClusterDetailsCollection
        {
            get { return new XPCollection<StoreClusterDetails>(Session, new BinaryOperator("StoreClusterId", StoreClusterId)); }
        }
    }

    public class StoreClusterDetails : XPLiteObject
    {
        public StoreClusterDetails(Session session) : base(session)
        {
        }

        [Key]
        public int StoreClusterDetailId { get; set; }
        public int StoreClusterId { get; set; }
        public Stores StoreId { get; set; }
    }
}
