-- Test data: {dir} is the test's temp folder
CREATE TABLE "Sales" ("StoreId" int, "CompanyId" int, "Item" text, "Qty" int);
INSERT INTO "Sales" VALUES (1, 1, 'A', 1), (1, 1, 'B', 2), (2, 2, 'C', 3);
CREATE FUNCTION SalesReport(ReportSubscriptionId int) RETURNS TABLE ("StoreId" int, "CompanyId" int, "Item" text, "Qty" int)
    AS 'SELECT * FROM "Sales" ORDER BY "StoreId"' LANGUAGE sql;
INSERT INTO "Stores" VALUES (1, 'S1', 's1@test'), (2, 'S2', 's2@test');
INSERT INTO "Companies" VALUES (1, 'C1', 'c1@test'), (2, 'C2', NULL);
INSERT INTO "Seasons" VALUES (1, 'SS26');
INSERT INTO "StoreClusters" VALUES (1);
INSERT INTO "StoreClusterDetails" VALUES (1, 1, 1), (2, 1, 2);
INSERT INTO "ReportParameters" VALUES (1, 'SeasonId'), (2, 'FromDate'), (3, 'ToDate');
INSERT INTO "Reports" VALUES (1, 'Sales', 'SalesReport', '{2}_{0:yyyyMMdd}_{1:yyyyMMdd}_{3}_{4}.xlsx', '{dir}/layout.xlsx', NULL),
    (2, 'Sales All', 'SalesReport', NULL, NULL, NULL), (3, 'No Layout', 'SalesReport', NULL, NULL, NULL), (4, 'Missing', 'NoSuchReport', NULL, '{dir}/layout.xlsx', NULL);
INSERT INTO "ReportSubscriptions" VALUES
    (1, '1', 1, 'Store', NULL, NULL, '{dir}/1', false, 1, 1), (2, '1', 2, NULL, NULL, NULL, '{dir}/1', false, 0, 1),
    (3, '2', 1, NULL, NULL, NULL, '{dir}/none', false, 0, 1), (4, '2', 3, NULL, NULL, NULL, '{dir}/1', false, 0, 1), (5, '2', 4, NULL, NULL, NULL, '{dir}/1', false, 0, 1),
    (6, '3', 1, 'Store', 'Store', NULL, NULL, true, 0, 1), (7, '3', 1, 'Company', 'Company', 'boss@test; ', '{dir}/3', false, 0, 1),
    (8, '3', 2, NULL, NULL, 'boss@test', NULL, false, 0, 1), (9, '4', 2, NULL, NULL, NULL, '{dir}/4', false, 0, 1);
INSERT INTO "ReportSubscriptionsParameters" VALUES (1, 1, 1, '1'), (2, 1, 2, '2026-01-01'), (3, 1, 3, '2026-01-31');
