-- HQR tables read by the report engine, on PostgreSQL
CREATE TABLE "Reports" ("ReportId" int PRIMARY KEY, "Name" text, "StoreProcedure" text, "FileNameFormat" text, "TemplateFilePath" text, "TemplateFileContent" bytea);
CREATE TABLE "ReportParameters" ("ReportParameterId" int PRIMARY KEY, "Name" text);
CREATE TABLE "Seasons" ("SeasonId" int PRIMARY KEY, "Code" text);
CREATE TABLE "Companies" ("CompanyId" int PRIMARY KEY, "Code" text, "Email" text);
CREATE TABLE "Stores" ("StoreId" int PRIMARY KEY, "Code" text, "Email" text);
CREATE TABLE "StoreClusters" ("StoreClusterId" int PRIMARY KEY);
CREATE TABLE "StoreClusterDetails" ("StoreClusterDetailId" int PRIMARY KEY, "StoreClusterId" int REFERENCES "StoreClusters", "StoreId" int REFERENCES "Stores");
CREATE TABLE "ReportSubscriptions" ("ReportSubscriptionId" int PRIMARY KEY, "ExecutionIndex" text, "ReportId" int REFERENCES "Reports", "FileDepth" text, "MailDestination" text,
    "RecipientEmail" text, "Url" text, "AttachReportToEmail" boolean NOT NULL DEFAULT false, "PreviousPeriod" int NOT NULL DEFAULT 0, "StoreClusterId" int REFERENCES "StoreClusters");
CREATE TABLE "ReportSubscriptionsParameters" ("ReportSubscriptionsParameterId" int PRIMARY KEY, "ReportSubscriptionId" int REFERENCES "ReportSubscriptions",
    "ReportParameterId" int REFERENCES "ReportParameters", "ParameterValue" text);
