-- Tenant-admin logs and tables (portal SearchAuditPage, SearchDevicesPage, SearchFileChangeLog;
-- user.GladAuditTraceMgr, GladDBDevices, GladDBFileChangeLog). Applied after user.sql.
CREATE TABLE dbo."xaf_AuditTraces" (
    "TraceId" bigserial PRIMARY KEY,
    "DomainId" uuid NOT NULL,
    "UserId" uuid NOT NULL,
    "UserEmail" varchar(200),
    "FullName" varchar(200),
    "Action" varchar(100) NOT NULL,
    "Trace" text,
    "TraceTime" timestamp NOT NULL
);
CREATE INDEX ON dbo."xaf_AuditTraces" ("DomainId", "TraceTime");

-- Status: accepted or rejected by the admin; SyncStatus 1-6 as SearchDevicesPage lists them.
CREATE TABLE dbo."xaf_Devices" (
    "InstanceId" varchar(100) PRIMARY KEY,
    "DomainId" uuid NOT NULL,
    "UserId" uuid NOT NULL,
    "UserEmail" varchar(200),
    "DeviceType" varchar(100),
    "HostName" varchar(200),
    "OsVer" varchar(100),
    "ClientVer" varchar(100),
    "Status" varchar(50),
    "SyncStatus" integer,
    "LastLogin" timestamp,
    "LastReport" timestamp
);
CREATE INDEX ON dbo."xaf_Devices" ("DomainId");

-- TraceTime is UTC.
CREATE TABLE dbo."xaf_FileChangeLogs" (
    "LogId" bigserial PRIMARY KEY,
    "DomainId" uuid NOT NULL,
    "UserId" uuid NOT NULL,
    "UserEmail" varchar(200),
    "Action" varchar(100),
    "FileName" text,
    "ResolvedUserId" varchar(100),
    "ResolvedFileName" text,
    "Trace" text,
    "HostId" varchar(100),
    "AbbrevName" varchar(100),
    "TraceTime" timestamp NOT NULL
);
CREATE INDEX ON dbo."xaf_FileChangeLogs" ("DomainId", "TraceTime");
