-- Schema of the "user" database (PostgreSQL). Run once on a new database.
-- Names are quoted in the case the code uses: LINQ to SQL mappings (022 User.cs xaf_User,
-- 021 reseller DataClassesResellerDataContext) and user.DB (001_user/src/DB.cs).
CREATE SCHEMA dbo;

CREATE TABLE dbo."xaf_Users" (
    "UserGuid" uuid PRIMARY KEY,
    "FirstName" varchar(100) NOT NULL,
    "LastName" varchar(100) NOT NULL,
    "Password" varchar(300) NOT NULL,
    "IsActivated" boolean NOT NULL,
    "IsAdmin" boolean NOT NULL,
    "IsRootAdmin" boolean NOT NULL,
    "Email" varchar(200) NOT NULL,
    "EmailLowerCase" varchar(200) NOT NULL,
    "Created" timestamp NOT NULL,
    "IsSubDomain" boolean NOT NULL,
    "LastVisit" timestamp NOT NULL,
    "DomainId" uuid NOT NULL,
    "IsDeleted" boolean NOT NULL,
    "UserType" varchar(50),
    "AssignedServer" varchar(100) NOT NULL,
    "Description" text
);
CREATE INDEX ON dbo."xaf_Users" ("EmailLowerCase");
CREATE INDEX ON dbo."xaf_Users" ("DomainId");

-- Per user or per domain (root admins' quota sits on the DomainId).
CREATE TABLE dbo."xaf_Quotas" (
    "UserGuid" uuid PRIMARY KEY,
    "Quota" bigint NOT NULL,
    "Used" bigint NOT NULL,
    "TotalFile" bigint NOT NULL,
    "TotalDir" bigint NOT NULL
);

-- Meta values (tags acct_info, service_storage, sys, appsys ...); a name may repeat under a tag.
CREATE TABLE dbo."xaf_NamedValues" (
    "NvGuid" uuid PRIMARY KEY,
    "UserGuid" uuid NOT NULL,
    "Name" varchar(200) NOT NULL,
    "Value" text,
    "Tag" varchar(100) NOT NULL,
    "LastAccessTime" timestamp NOT NULL
);
CREATE INDEX ON dbo."xaf_NamedValues" ("UserGuid", "Tag", "Name");

-- Activation and change-password tokens.
CREATE TABLE dbo."xaf_ActivateTokens" (
    "Token" varchar(200) PRIMARY KEY,
    "UserGuid" uuid NOT NULL,
    "Created" timestamp NOT NULL
);

CREATE TABLE dbo."xaf_QuotaActivities" (
    "UserGuid" uuid NOT NULL,
    "Path" text NOT NULL,
    "OldSize" bigint NOT NULL,
    "OldSizeDate" timestamp NOT NULL,
    "NewSize" bigint NOT NULL,
    "NewSizeDate" timestamp NOT NULL,
    PRIMARY KEY ("UserGuid", "Path")
);

-- Domain shares and their ACLs (UserUid is a user, or the domain id for all users).
CREATE TABLE dbo."xaf_Shares" (
    "ShareUid" uuid PRIMARY KEY,
    "ShareName" varchar(200) NOT NULL,
    "Publisher" uuid NOT NULL,
    "DirLocation" text NOT NULL,
    "CreateTime" timestamp NOT NULL,
    "WillExpire" boolean NOT NULL,
    "ExpireTime" timestamp NOT NULL,
    "DomainId" uuid NOT NULL
);

CREATE TABLE dbo."xaf_ShareACLs" (
    "PkId" bigserial PRIMARY KEY,
    "ShareUid" uuid NOT NULL,
    "UserUid" uuid NOT NULL,
    "AllowDeny" boolean NOT NULL,
    "CanWrite" boolean NOT NULL,
    "CanRead" boolean NOT NULL,
    "DomainId" uuid NOT NULL,
    UNIQUE ("ShareUid", "UserUid")
);
CREATE INDEX ON dbo."xaf_ShareACLs" ("UserUid");

-- Peer (link) shares and the e-mails they are granted to.
CREATE TABLE dbo."xaf_PeerShares" (
    "ShareUid" uuid PRIMARY KEY,
    "ShareName" varchar(200),
    "OwnerUid" uuid NOT NULL,
    "PathLocation" text NOT NULL,
    "IsDir" boolean NOT NULL,
    "CreateTime" timestamp NOT NULL,
    "WillExpire" boolean NOT NULL,
    "ExpireTime" timestamp NOT NULL,
    "Memo" text,
    "Password" varchar(100),
    "FileSize" bigint NOT NULL
);
CREATE INDEX ON dbo."xaf_PeerShares" ("OwnerUid");

CREATE TABLE dbo."xaf_PeerShareACLs" (
    "PkId" uuid PRIMARY KEY,
    "ShareUid" uuid NOT NULL,
    "UserEmail" varchar(200),
    "CanWrite" boolean NOT NULL,
    "CanRead" boolean NOT NULL,
    "CanDelete" boolean NOT NULL,
    "Password" varchar(100),
    "Expiration" timestamp NOT NULL,
    UNIQUE ("ShareUid", "UserEmail")
);
CREATE INDEX ON dbo."xaf_PeerShareACLs" ("UserEmail");

-- Resellers (021 ResellerAccount, ResellerUpdate, ResellerWebAppPage).
CREATE TABLE dbo."xaf_Resellers" (
    "CompanyId" uuid PRIMARY KEY,
    "CompanyName" varchar(200),
    "ContactName" varchar(200),
    "Address1" varchar(200),
    "Address2" varchar(200),
    "City" varchar(100),
    "State" varchar(100),
    "ZipCode" varchar(50),
    "Country" varchar(100),
    "Phone" varchar(50),
    "Fax" varchar(50),
    "Url" varchar(300),
    "Email" varchar(200),
    "EmailLowerCase" varchar(200),
    "Password" varchar(100),
    "CreateDate" timestamp NOT NULL,
    "IsApproved" boolean NOT NULL,
    "ResellerLevel" integer NOT NULL,
    "UserLine" integer NOT NULL,
    "StorageLine" integer NOT NULL
);

-- As mapped by 021 reseller/xaf_ResellerSale.cs; "Ticket" (the payment profile id that
-- DB.txt_insert_reseller_sale also writes) is not mapped there.
CREATE TABLE dbo."xaf_ResellerSale" (
    "SaleId" uuid PRIMARY KEY,
    "SellById" uuid,
    "ContractName" varchar(200) NOT NULL,
    "UserPlan" integer NOT NULL,
    "StoragePlan" integer NOT NULL,
    "ProductType" varchar(20) NOT NULL,
    "RecurringPeriod" varchar(10) NOT NULL,
    "NextPayDay" timestamp NOT NULL,
    "IsActive" boolean NOT NULL,
    "CreateDate" timestamp NOT NULL,
    "Memo" varchar(500),
    "Price" varchar(100) NOT NULL,
    "IsSellToEndUser" boolean NOT NULL,
    "SellToId" uuid NOT NULL,
    "ExpireDate" timestamp,
    "IsSuspended" boolean,
    "IsTerminated" boolean,
    "SaleType" integer,
    "Ticket" varchar(200)
);

-- The catalogue of applications and storage services the install offers (enumapps, enumstorage).
CREATE TABLE dbo."xaf_Applications" (
    "Uid" uuid PRIMARY KEY,
    "Name" varchar(200) NOT NULL,
    "IconUrl" text,
    "ActionUrl" text,
    "SignupUrl" text,
    "Help" text,
    "Description" text,
    "IsStorage" boolean NOT NULL
);
INSERT INTO dbo."xaf_Applications" ("Uid", "Name", "ActionUrl", "Description", "IsStorage") VALUES
    ('41ED6C26-D5F8-424F-A311-BB4FF88140E5', 'Tallanor Storage', 'http://localhost:8080/localstor/n.svc/', 'Home storage', true),
    ('AEEF8314-F40A-4115-8393-9A04DDB125A0', 'Namespace', 'http://localhost/namespace/n.svc/', 'File namespace', false);

-- The quota service (quota/): one stored file per ETag and size, its key in FullPath
-- (quota.svc fullpath records it, delete drops it).
CREATE TABLE dbo."xaf_FileEtags" (
    "ETag" varchar(200) NOT NULL,
    "Size" bigint NOT NULL,
    "FullPath" text NOT NULL,
    PRIMARY KEY ("ETag", "Size")
);
