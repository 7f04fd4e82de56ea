/*
 * Holds shared constants and helpers for pricing, storage descriptors and XML persistence. The
 * price tables feed UpgradeDiscountPercent and GetPaymentInfo, which pick a tier by user count and
 * fill a PaymentInfo. GetPaymentInfo uses AnnualPrice for yearly amounts and calls itself once
 * more for a prof plan with a trial. GeneratePassword draws every character through SecureNext
 * from one shared RNGCryptoServiceProvider. VelteZoDescriptor persists through XMLBaseObject:
 * toXml serializes the runtime type, and fromXml deserializes into a fresh instance and has
 * CopyFields copy it onto the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Diagnostics;

namespace user
{
    /// <summary>
    /// Each nonzero value is a distinct single bit, so a uint mask combines several with | and
    /// tests one with &amp;. For example, READ | WRITE | LIST is 8 + 0x10 + 0x40 = 0x58, and
    /// GLAD_PERM_NONE (0) can only be tested by comparing the whole mask to zero.
    /// </summary>
    public class FileItemPermFlag
    {
        public static uint GLAD_PERM_NONE = 0;
        public static uint GLAD_PERM_SHAREROOT = 1;
        public static uint GLAD_PERM_REMOTELOCAL = 2;
        public static uint GLAD_PERM_LOCAL = 4;
        public static uint GLAD_PERM_READ = 8;
        public static uint GLAD_PERM_WRITE = 0x10;
        public static uint GLAD_PERM_DELETE = 0x20;
        public static uint GLAD_PERM_LIST = 0x40;
        public static uint GLAD_PERM_VERSIONED = 0x80;
        public static uint GLAD_PERM_SHARE = 0x100;
        public static uint GLAD_PERM_ROOT = 0x200;
        public static uint GLAD_PERM_TEAMFOLDER = 0x400;
    }

    /// <summary>
    /// Result of GetPaymentInfo. These field defaults come back unchanged for an edition its switch
    /// does not handle, so such a call reports zero prices with the MONT period.
    /// </summary>
    public class PaymentInfo
    {
        public double UnitPrice = 0;
        public double UpfrontAmount = 0;
        public double RecurringAmount = 0;
        public string RecurringPeriod = "MONT";
        public string UnitDesc = "Per User";
        public int StartInDays = 3000;
    }
    public class Common
    {
        /// <summary>The folder that holds files made at a tenant's root when the tenant forces versioning.</summary>
        public static readonly string RootVersionedFolderGuidStr = "5B0E3A64-7C1D-4F0B-9E7A-2D6C1F8A9B30";
        /// <summary>
        /// Standard per-user prices by user-count tier; the suffix names the range and the last
        /// tier covers 150 and up. GetPaymentInfo and UpgradeDiscountPercent both select among them
        /// with the cut-offs &lt; 5, &lt; 10, &lt; 25, &lt; 50 and &lt; 150, so a new tier has to
        /// be added to both chains.
        /// </summary>
        public const double Pro1_4 = 49.99;
        public const double Pro5_9 = 45.99;
        public const double Pro10_24 = 44.99;
        public const double Pro25_49 = 33.49;
        public const double Pro50_149 = 24.99;
        public const double Pro150 = 19.99;

        /// <summary>
        /// Academic per-user prices on the same tiers; GetPaymentInfo uses them only when Academic
        /// is true and UpgradePrice is false.
        /// </summary>
        public const double ProAcd1_4 = 29.99;
        public const double ProAcd5_9 = 27.59;
        public const double ProAcd10_24 = 26.99;
        public const double ProAcd25_49 = 19.99;
        public const double ProAcd50_149 = 14.99;
        public const double ProAcd150 = 11.99;

        /// <summary>
        /// Upgrade per-user prices on the same tiers. GetPaymentInfo uses them whenever
        /// UpgradePrice is true, ignoring Academic, and UpgradeDiscountPercent compares each one
        /// against the matching standard price.
        /// </summary>
        public const double ProUpg1_4 = 19.99;
        public const double ProUpg5_9 = 17.99;
        public const double ProUpg10_24 = 15.99;
        public const double ProUpg25_49 = 13.99;
        public const double ProUpg50_149 = 11.99;
        public const double ProUpg150 = 9.99;

        /// <summary>
        /// Percentages as plain numbers, not read in this file. GetPaymentInfo's Discount parameter
        /// is also a percent, so passing 20 scales its amounts by 0.8.
        /// </summary>
        public const double ReferralDiscount = 5;
        public const double PartnerDiscount = 20;

        public const string ResellerExpireStr = "ResellerExpireDate";

        /// <summary>
        /// Distinct single bits, so they combine in one long value: versioning plus CIFS is 2 | 4 =
        /// 6, and one flag is tested with (flags &amp; FlagEnableVersion) != 0.
        /// </summary>
        public const long FlagDisableSharing = 1;
        public const long FlagEnableVersion = 2;
        public const long FlagEnableCifs = 4;

        public const string ShortCircuitUrl = "ShortCircuitUrlToNamespace";

        /// <summary>
        /// Seventeen display names, numbered 0 to 16, followed by seventeen short codes in the same
        /// order. No code in this file links the two lists, so keep both in step when adding or
        /// reordering an entry.
        /// </summary>
        public const string BYOC0 = "Google Cloud Storage";
        public const string BYOC1 = "Amazon S3";
        public const string BYOC2 = "Amazon S3 Compatible";
        public const string BYOC3 = "Rackspace Cloud Files US";
        public const string BYOC4 = "Rackspace Cloud Files UK";
        public const string BYOC5 = "Internap XipCloud";
        public const string BYOC6 = "Open Stack";
        public const string BYOC7 = "HP Cloud";
        public const string BYOC8 = "EMC Atmos 1.x";
        public const string BYOC9 = "Citrix ShareFile";
        public const string BYOC10 = "Windows Azure Blob";
        public const string BYOC11 = "Brasavex";
        public const string BYOC12 = "EMC Atmos 2.x";
        public const string BYOC13 = "HPCloud Storage";
        public const string BYOC14 = "Google Drive";
        public const string BYOC15 = "IBM SmartCloud Object Storage";
        public const string BYOC16 = "Open Stack (KeyStone 2.0)";

        public const string BYOC_GOOGLE = "GSD";
        public const string BYOC_AMAZONS3 = "S3";
        public const string BYOC_AMAZONS3_OTHERS = "S3CLONE";
        public const string BYOC_OPENSTACK_RACK_US = "OPENSTACK_RACK_US";
        public const string BYOC_OPENSTACK_RACK_UK = "OPENSTACK_RACK_UK";
        public const string BYOC_OPENSTACK_INTERNAP = "OPENSTACK_INAP";
        public const string BYOC_OPENSTACK_OTHERS = "OPENSTACK";
        public const string BYOC_OPENSTACK_HPC = "OPENSTACK_HPC";
        public const string BYOC_ATMOS = "ATMOS";
        public const string BYOC_SHAREFILE = "ShareFile";
        public const string BYOC_AZURE = "AZURE";
        public const string BYOC_BRASAVEX = "BRASAVEX";
        public const string BYOC_ATMOS2 = "ATMOS2";
        public const string BYOC_HPCLOUD2 = "HPCLOUD2";
        public const string BYOC_GOOGLEDRIVE = "GOOGDRIVE";
        public const string BYOC_IBMSMARTCLOUD = "IBMSMARTCLOUD";
        public const string BYOC_KEYSTONE = "KEYSTONE";

        /// <summary>
        /// Fixed identifiers kept as upper-case strings without braces. Guid.ToString() produces
        /// lower-case text, so matching one against a parsed Guid needs a case-insensitive
        /// comparison or a parse of this string.
        /// </summary>
        public const string LDAP_TEAM_USER = "569E5E4B-A5A2-4305-BADC-2815ED469D2A";
        public const string LDAP_ENT_USER = "18C17928-BD40-4ABC-ADD3-D90BD2D4AF37";
        public const string LDAP_ADS_USER = "19DEA6B4-2167-4E35-8A21-703ED3CC196E";
        public const string LDAP_DEFAULT_USER = "9379F3BF-16C4-4B24-8FF7-5164142F0A47";
        public const string LDAP_LEGACY_AD_USER = "EC37CFCB-3D31-46B8-BB17-FF1D54E7CFAB";

        public const string STORAGE_FILESVR = "F98CC6A0-78EA-4B31-AD79-F4F493AA340C";

        /// <summary>
        /// Plan prices not read in this file. The _BYWC set covers the same user counts from two
        /// users up, each at a higher price than its plain counterpart.
        /// </summary>
        public const double S1U = 4.99;
        public const double S2U = 9.99;
        public const double S5U = 19.99;
        public const double S10U = 34.99;
        public const double S20U = 64.99;
        public const double S50U = 149.99;
        public const double S100U = 249.99;
        public const double S200U = 299.99;

        public const double S2U_BYWC = 12.99;
        public const double S5U_BYWC = 25.99;
        public const double S10U_BYWC = 45.99;
        public const double S20U_BYWC = 84.99;
        public const double S50U_BYWC = 195.99;
        public const double S100U_BYWC = 299.99;
        public const double S200U_BYWC = 329.99;

        public const double S50G = 14.99;
        public const double S200G = 59.99;
        public const double S500G = 149.99;

        public const double ExtraUser = 4.99;
        public const double Extra10GB = 2.99;

        /// <summary>
        /// Fixed string keys. Anything comparing against them sees only the quoted text, so
        /// renaming a constant changes nothing, while changing its text changes the key itself.
        /// </summary>
        public const string StorageDescriptorTag = "service_storage";
        public const string AccountInfoTag = "acct_info";
        public const string PartnerInfoTag = "partner_info";
        public const string FolderPermissionTag = "folder_acls";
        public const string FolderSubscription = "folder_subscription";
        public const string GroupPolicyTag = "group_policy";
        public const string GroupTag = "group";
        public const string RoleTag = "role";
        public const string AdminRole = "admin";
        public const string PublicUrl = "public_url";
        public const string Ticket = "ticket";
        public const string LDAP = "ldap";
        public const string LDAP_ENDPOINT = "ldap_endpoint";
        public const string DEFAULT_DOMAIN_AUTH = "default_domain_auth";
        public const string DEFAULT_DOMAIN_ID = "default_domain_id";
        public const string DEFAULT_ADMIN_ID = "default_admin_id";
        public const string TEAM_USERMGR = "team_usermgr";
        public const string TEAM_GROUPMGR = "group_usermgr";
        public const string GlobalTag = "global";
        public const string ExternalDNS = "externaldns";
        public const string UseLDAPHomeDrive = "use_ldap_homedrv";
        public const string WORKER_NODES = "worker_nodes";
        public const string StarTrialTime = "cluster_info";
        public const string EntProfileId = "ent_profileid";
        public const string Zones = "zones";
        public const string PendingDeleteStorage = "pending_delete_storage";
        public const string RecurringProfile = "recurring_profile";
        public const string LeftoverUserPlan = "left_over";

        /// <summary>
        /// Service type codes. VelteZoDescriptor starts at ServiceType_Others, and both share
        /// constructors set ServiceType_ShareDir; the numbers are codes, not an ordered range.
        /// </summary>
        public const int ServiceType_Main = 9;
        public const int ServiceType_HomeDir = 8;
        public const int ServiceType_ShareDir = 7;
        public const int ServiceType_Others = 0;

        /// <summary>
        /// Scales the price by 1.2 and rounds half up to whole cents by adding 0.5 before the int
        /// cast. For example, 49.99 gives 5998.8 + 0.5 = 5999.3, cut to 5999 and returned as 59.99.
        /// The cast truncates toward zero, so this rounding holds only for non-negative prices.
        /// </summary>
        public static double AnnualPrice(double GCDPrice)
        {
            return ((int)(GCDPrice * 1.2 * 100 + 0.5)) / 100.0;
        }

        /// <summary>
        /// Returns the whole-number percent that the upgrade price saves over the standalone price,
        /// at the tier for the given user count.
        /// </summary>
        public static int UpgradeDiscountPercent(string UserCountText)
        {
            // The count is one user when the text is null. When TryParse fails it writes 0 into
            // UserCount, and 0, like any negative count, falls into the first tier.
            int UserCount = 1;
            if (UserCountText != null)
            {
                Int32.TryParse(UserCountText.Trim(), out UserCount);
            }

            double StandalonePrice = Pro1_4;
            double UpgradePrice = ProUpg1_4;

            if (UserCount < 5)
            {
                StandalonePrice = Pro1_4;
                UpgradePrice = ProUpg1_4;
            }
            else if (UserCount < 10)
            {
                StandalonePrice = Pro5_9;
                UpgradePrice = ProUpg5_9;
            }
            else if (UserCount < 25)
            {
                StandalonePrice = Pro10_24;
                UpgradePrice = ProUpg10_24;
            }
            else if (UserCount < 50)
            {
                StandalonePrice = Pro25_49;
                UpgradePrice = ProUpg25_49;
            }
            else if (UserCount < 150)
            {
                StandalonePrice = Pro50_149;
                UpgradePrice = ProUpg50_149;
            }
            else
            {
                StandalonePrice = Pro150;
                UpgradePrice = ProUpg150;
            }

            // The cast truncates. For "7", the 5–9 tier gives (45.99 - 17.99) * 100 / 45.99 =
            // 60.88, returned as 60.
            int Discount = (int)((StandalonePrice - UpgradePrice) * 100 / StandalonePrice);


            return Discount;
        }

        /// <summary>
        /// Builds a price quote in three steps: a per-user Price from the tier chains (plus a fixed
        /// TeamPrice on the non-upgrade path), then edition-specific amounts, then an optional
        /// percent discount. Yearly affects only team, and WithTrial affects only prof.
        /// </summary>
        public static PaymentInfo GetPaymentInfo(ProductEdition Edition, bool Academic, int UserCount, bool WithTrial, bool Yearly, bool UpgradePrice = false, double Discount = 0)
        {
            PaymentInfo info = new PaymentInfo();
            double Price = 0;
            double TeamPrice = 0;

            // Upgrade pricing ignores Academic and leaves TeamPrice at 0, so a team quote on this
            // path has zero unit and recurring amounts.
            if (UpgradePrice)
            {
                if (UserCount < 5)
                {
                    Price = ProUpg1_4;
                }
                else if (UserCount < 10)
                {
                    Price = ProUpg5_9;
                }
                else if (UserCount < 25)
                {
                    Price = ProUpg10_24;
                }
                else if (UserCount < 50)
                {
                    Price = ProUpg25_49;
                }
                else if (UserCount < 150)
                {
                    Price = ProUpg50_149;
                }
                else
                {
                    Price = ProUpg150;
                }
            }
            else
            {
                if (UserCount < 5)
                {
                    Price = Academic ? ProAcd1_4 : Pro1_4;
                }
                else if (UserCount < 10)
                {
                    Price = Academic ? ProAcd5_9 : Pro5_9;
                }
                else if (UserCount < 25)
                {
                    Price = Academic ? ProAcd10_24 : Pro10_24;
                }
                else if (UserCount < 50)
                {
                    Price = Academic ? ProAcd25_49 : Pro25_49;
                }
                else if (UserCount < 150)
                {
                    Price = Academic ? ProAcd50_149 : Pro50_149;
                }
                else
                {
                    Price = Academic ? ProAcd150 : Pro150;
                }
                TeamPrice = 9.99;
            }

            switch (Edition)
            {
                // prof is a one-time upfront charge of Price times users. Its recurring fields are
                // 0.99 with period NONE and a start 3000 days out, unless a trial replaces them.
                case ProductEdition.prof:
                    info.RecurringAmount = 0.99;
                    info.RecurringPeriod = "NONE";
                    info.UnitDesc = "Per User";
                    info.UnitPrice = Price;
                    info.UpfrontAmount = info.UnitPrice * UserCount;
                    info.StartInDays = 3000;
                    if (WithTrial)
                    {
                        // Borrows the yearly prem amounts for the same tier. Passing Discount 0
                        // keeps the nested quote undiscounted, so the discount below is applied
                        // only once. The prem case never recurses, so this nests only one level.
                        PaymentInfo premInfo = GetPaymentInfo(ProductEdition.prem, Academic, UserCount, false, true, UpgradePrice, 0);
                        info.StartInDays = 365;
                        info.RecurringAmount = premInfo.RecurringAmount;
                        info.RecurringPeriod = premInfo.RecurringPeriod;
                    }
                    break;
                // prem charges the yearly unit price times users, both up front and as the
                // recurring amount. For example, 3 standard users at 49.99 give a unit price of
                // 59.99 and 179.97 for both amounts.
                case ProductEdition.prem:
                    info.UnitPrice = AnnualPrice(Price);
                    info.RecurringAmount = info.UnitPrice * UserCount;
                    info.RecurringPeriod = "YEAR";
                    info.UnitDesc = "Per User / Year";
                    info.UpfrontAmount = info.RecurringAmount;
                    info.StartInDays = 365;
                    break;
                case ProductEdition.team:
                    if (Yearly)
                    {
                        // The yearly team price is twelve months at 90%, truncated to cents: 9.99
                        // * 12 * 0.9 * 100 = 10789.2, cut to 10789, which is 107.89 per user.
                        int cents = (int)(TeamPrice * 12 * 0.9 * 100);
                        info.RecurringPeriod = "YEAR";
                        info.UnitPrice = cents / 100.0;
                    }
                    else
                    {
                        info.RecurringPeriod = "MONT";
                        info.UnitPrice = TeamPrice;
                    }
                    info.RecurringAmount = info.UnitPrice * UserCount;
                    info.UnitDesc = "Per User / Year";
                    // Every team quote charges 0.01 up front and starts recurring after 30 days,
                    // whichever the period.
                    info.UpfrontAmount = 0.01;
                    info.StartInDays = 30;
                    break;
            }

            // Discount is a percent and is applied only when above 0.1. Each amount is scaled,
            // then rounded to cents on its own with Math.Round's default to-even midpoint rule.
            // For example, 20 turns 179.97 into 143.976 and then 143.98, and turns a unit price of
            // 59.99 into 47.99. The rounded recurring amount can therefore differ by a cent from
            // unit price times users (143.97).
            if (Discount > 0.1)
            {
                info.RecurringAmount *= 1 - Discount / 100;
                info.UnitPrice *= 1 - Discount / 100;
                info.UpfrontAmount *= 1 - Discount / 100;
                info.RecurringAmount = Math.Round(info.RecurringAmount, 2);
                info.UnitPrice = Math.Round(info.UnitPrice, 2);
                info.UpfrontAmount = Math.Round(info.UpfrontAmount, 2);
            }

            return info;
        }

        /// <summary>
        /// VelteZoDescriptor.Quota starts at this value, zero.
        /// </summary>
        public const int Quota_Unlimited = 0;

        public const int ResellerSale_CreditLine = 0;
        public const int ResellerSale_SelfPaid = 1;
        public const int ResellerSale_Referral = 2;

        public static readonly string CloudSyncFolderGuidStr = "43811DCD-8C5A-4EF9-B903-2EEA9CE88487";


        /// <summary>
        /// These are parsed once, during the class's static initialization. The Guid constructor
        /// accepts both the braced form and the plain hyphenated form used for
        /// ShareFolderServiceGuid, so either text yields the same value.
        /// </summary>
        public static readonly Guid Atmos1ServiceGuid = new Guid("{F5C75FF3-EC1F-487B-AE96-E5AD148DDDE1}");
        public static readonly Guid NameSpaceServiceGuid = new Guid("{AEEF8314-F40A-4115-8393-9A04DDB125A0}");
        public static readonly Guid VelteZoGuid = new Guid("{9b15b8cf-3299-40f2-92d2-9f4b60235ac1}");

        public static readonly Guid AllUsersGroupGuid = new Guid("{4A752142-ACC7-4bfb-B25D-1F36E73E0024}");
        public static readonly Guid ByocSignupInfoGuid = new Guid("{D566F1C9-1B64-495e-891D-2A1FDD85E600}");
        public static readonly Guid AzurePlugin = new Guid("{A131568B-3935-440B-BDC2-FD4CBB7D15AA}");
        public static readonly Guid GooglePlugin = new Guid("{4AA3B40C-804F-479F-B89E-4A9703ACDBE9}");
        public static readonly Guid OpenStackPlugin = new Guid("{7D063939-6D4A-4360-A84D-0835F145A0EA}");
        public static readonly Guid S3ClonePlugin = new Guid("{F481003A-FF6F-432D-89CA-2E28093431C2}");
        public static readonly Guid ShareFilePlugin = new Guid("{EA60872B-9FE8-4F03-8A8B-C7123DC8360B}");
        public static readonly Guid NivanixPlugin = new Guid("{FEC1CEED-C87D-4957-A07F-870C5BF1CD07}");
        public static readonly Guid ClusterSettingId = new Guid("{2CD45C43-114F-406C-998C-C6B477148FC3}");
        public static readonly Guid HomeStorageServiceGuid = new Guid("{41ED6C26-D5F8-424F-A311-BB4FF88140E5}");
        public static readonly Guid ShareFolderServiceGuid = new Guid("12D56FBD-B7FC-48B9-8B11-6B989BDFB572");
        public static readonly string PeerShareFolderGuidString = "69A884C0-9F3B-4736-AF57-CCA7C3CDC1B8";

        /// <summary>
        /// Formats with the default "D" pattern, lower-case and without braces, so its text differs
        /// in case and braces from the literal in HomeStorageServiceGuid's initializer.
        /// </summary>
        public static string HomeStorageServiceString
        {
            get { return HomeStorageServiceGuid.ToString(); }
        }

        /// <summary>
        /// Decides from appSettings values checked in order. InstalledApp equal to "true", in any
        /// letter case, returns false first. Otherwise a non-empty PackageApplication makes the
        /// answer depend on NamespaceServer containing one fixed service path. With
        /// PackageApplication empty or missing, the answer is true.
        /// </summary>
        public static Boolean IsTallanorInstallation()
        {
            String appApp = System.Configuration.ConfigurationManager.AppSettings["PackageApplication"];
            String installed = System.Configuration.ConfigurationManager.AppSettings["InstalledApp"];

            if (string.IsNullOrEmpty(installed) == false && String.Compare(installed, "true", true) == 0)
                return false;

            if (string.IsNullOrEmpty(appApp) == false)
            {
                String azureServer = System.Configuration.ConfigurationManager.AppSettings["NamespaceServer"];
                if (azureServer.Contains("tallanor.com/namespace/n.svc") == true)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a random string of len characters. At each position a draw from 0..len-1 that
        /// falls below numCount yields a digit; otherwise a letter is chosen, upper- or lower-case
        /// with even odds. Digits therefore appear with probability numCount/len per position
        /// rather than as an exact count. For example, len 8 with numCount 2 gives each position a
        /// 1-in-4 chance, and numCount &gt;= len gives all digits.
        /// </summary>
        public static string GeneratePassword(int len, int numCount)
        {
            StringBuilder sb = new StringBuilder();

            // Any length of 2 or less, including zero or negative, becomes 6.
            if (len <= 2)
            {
                len = 6;
            }


            for (int i = 0; i < len; i++)
            {
                int offset = SecureNext(len);
                if (offset < numCount)
                {
                    offset = SecureNext(10);
                    sb.Append(offset);
                }
                else
                {
                    int flag = SecureNext(100);
                    if (flag < 50)
                    {
                        offset = SecureNext(26);
                        char c1 = (char)('a' + offset);
                        sb.Append(c1);
                    }
                    else
                    {
                        offset = SecureNext(26);
                        char c1 = (char)('A' + offset);
                        sb.Append(c1);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// One generator shared by every SecureNext call for the life of the process.
        /// </summary>
        private static readonly RNGCryptoServiceProvider secureRand = new RNGCryptoServiceProvider();

        /// <summary>
        /// Returns an unbiased integer in 0..maxValue-1 by rejection sampling: raw 32-bit values at
        /// or above the largest multiple of maxValue are drawn again. For maxValue 10,
        /// uint.MaxValue % 10 is 5, so limit is 4294967290 and only the top six values are
        /// rejected.
        /// </summary>
        private static int SecureNext(int maxValue)
        {
            // A maxValue of 1 or less returns 0 without drawing, which also avoids a modulo by
            // zero below.
            if (maxValue <= 1) return 0;

            byte[] buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                secureRand.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            return (int)(value % (uint)maxValue);
        }

        /// <summary>
        /// A clock-seeded System.Random; GeneratePassword does not use it and draws only from
        /// secureRand.
        /// </summary>
        public static Random rand = new Random((int)DateTime.Now.Ticks);
    }

    /// <summary>
    /// A data contract with an empty namespace; the Order values fix the member order on the wire
    /// as GroupName, GroupId, Users, Sid.
    /// </summary>
    [DataContract(Namespace = "")]
    public class TallanorGroup
    {
        string _groupName = null;
        string _groupId = null;
        [DataMember(Order = 0)]
        public string GroupName { get { return _groupName; } set { _groupName = value; } }
        [DataMember(Order = 1)]
        public string GroupId { get { return _groupId; } set { _groupId = value; } }

        string _Users = "";
        [DataMember(Order = 2)]
        public string Users { get { return _Users; } set { _Users = value; } }
        string _Sid = "";
        [DataMember(Order = 3)]
        public string Sid { get { return _Sid; } set { _Sid = value; } }
    }
    /// <summary>
    /// Adds an in-memory user list; m_Users is a plain field without DataMember.
    /// </summary>
    public class TallanorGroupWithUser : TallanorGroup
    {
        public List<SingleUser> m_Users = new List<SingleUser>();
    }
    /// <summary>
    /// Pairs an access token with one VelteZoDescriptor and reports the descriptor's connection
    /// fields; each getter returns null (0 for port) when no descriptor is set. The access time
    /// starts at construction and moves forward on each Touch, and TokenDays measures from it.
    /// </summary>
    public class StorageInfo
    {
        private DateTime granttime;

        private DateTime accesstime;


        public string username;

        public string ipaddr;

        public long userid;

        /// <summary>
        /// Set only by the two-argument constructor. There is no setter, so a default-constructed
        /// instance keeps a null token.
        /// </summary>
        private string token = null;

        private VelteZoDescriptor gsd = null;
        public string Token { get { return token; } }
        public VelteZoDescriptor GSD { get { return gsd; } set { gsd = value; } }

        /// <summary>
        /// Returns the same AccessKeyId as accesskey, and appname returns the same Bucket as
        /// bucket.
        /// </summary>
        public string appkey
        {
            get
            {
                if (gsd == null) return null;

                return gsd.AccessKeyId;
            }
        }

        public string appname
        {
            get
            {
                if (gsd == null) return null;

                return gsd.Bucket;
            }
        }

        public string storageusername
        {
            get
            {
                if (gsd == null) return null;

                return gsd.UserName;
            }
        }

        public string accesskey
        {
            get
            {
                if (gsd == null) return null;

                return gsd.AccessKeyId;

            }
        }

        public string secretkey
        {
            get
            {
                if (gsd == null) return null;

                return gsd.SecretKey;
            }
        }

        public string bucket
        {
            get
            {
                if (gsd == null) return null;

                return gsd.Bucket;
            }
        }

        public string folder
        {
            get
            {
                if (gsd == null) return null;

                return gsd.Folder;
            }
        }

        public string accesspoint
        {
            get
            {
                if (gsd == null) return null;
                return gsd.AccessPoint;
            }
        }
        public string storageregion
        {
            get
            {
                if (gsd == null) return null;
                return gsd.StorageRegion;
            }
        }

        /// <summary>
        /// Returns the port of the access point read as a URI. It is 0 without a descriptor or
        /// access point, and 0 when the text is not an absolute URI (the exception is traced). When
        /// no port is written, it is the scheme's default, for example 443 for https.
        /// </summary>
        public int port
        {
            get
            {
                if (gsd == null) return 0;
                if (gsd.AccessPoint == null) return 0;

                try
                {
                    Uri apUri = new Uri(gsd.AccessPoint);
                    return apUri.Port;
                }
                catch (System.Exception exp)
                {
                    System.Diagnostics.Trace.WriteLine(exp.Message);
                    return 0;
                }
            }
        }
        public void Touch()
        {
            this.accesstime = DateTime.Now;
        }

        /// <summary>
        /// Fractional days since the last Touch or construction, both taken from local
        /// DateTime.Now; for example, 36 hours gives 1.5.
        /// </summary>
        public Double TokenDays
        {
            get
            {
                TimeSpan days = DateTime.Now.Subtract(accesstime);

                return days.TotalDays;
            }
        }

        public bool UseDefaultConfigAccout { get; set; }

        public StorageInfo()
        {
            this.granttime = DateTime.Now;
            this.accesstime = DateTime.Now;
        }

        public StorageInfo(string _token, VelteZoDescriptor _gsd)
        {
            this.token = _token;
            this.gsd = _gsd;
            this.granttime = DateTime.Now;
            this.accesstime = DateTime.Now;
        }
        /// <summary>
        /// Builds "&lt;access point&gt;-&lt;access key&gt;", using "default" for a null or empty
        /// access point. For example, access point ap1 and key K1 give "ap1-K1", and "default-"
        /// results when both are missing.
        /// </summary>
        public string CacheKey()
        {
            string accessString = null;
            if (string.IsNullOrEmpty(accesspoint))
            {
                accessString = "default";
            }
            else
            {
                accessString = accesspoint;
            }

            accessString = accessString + "-";
            accessString = accessString + accesskey;
            return accessString;
        }

        /// <summary>
        /// Combines access key and user name, for example key K1 and user u1 give "hp-K1:u1";
        /// unlike CacheKey, the access point plays no part.
        /// </summary>
        public string HPCloudCacheKey()
        {
            string s = string.Format("hp-{0}:{1}", accesskey, username);
            return s;
        }
    }

    /// <summary>
    /// Base for types saved as XML with XmlSerializer. The serializer is built from GetType(), so a
    /// subclass is written and read as its own type and root element. fromXml relies on the
    /// subclass's CopyFields to move the parsed values onto this instance.
    /// </summary>
    public abstract class XMLBaseObject
    {

        public virtual String toXml()
        {
            String stringOut = null;

            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd namespace declarations to the root.
            XmlSerializerNamespaces names = new XmlSerializerNamespaces();
            names.Add("", "");

            XmlSerializer serializer = new XmlSerializer(this.GetType());

            using (MemoryStream stream = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
            {
                serializer.Serialize(writer, this, names);
                // Flush pushes buffered output into the stream, and Seek rewinds it. Without both,
                // the reader would start at the end and return an empty string.
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                using (StreamReader reader = new StreamReader(stream))
                {
                    stringOut = reader.ReadToEnd();
                    reader.Close();
                }
            }

            return stringOut;
        }
        public void toRawXml()
        {
            // Stores this object's current XML as RawXml, replacing any text kept by an earlier
            // fromXml.
            _rawxml = toXml();
        }
        /// <summary>
        /// Writes the text into a memory stream as UTF-8 and deserializes a new instance of the
        /// runtime type from it. Any deserialization error propagates to the caller.
        /// </summary>
        protected object fromXml_Internal(string s)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType(), "");

            using (MemoryStream stream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8))
            {

                writer.Write(s);
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                // With DTD processing prohibited and no resolver, a document containing a DOCTYPE
                // throws instead of being expanded, and no external entity is fetched.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                using (XmlReader xmlReader = XmlReader.Create(stream, settings))
                {
                    object o = serializer.Deserialize(xmlReader);

                    return o;
                }
            }
        }
        private string _rawxml = null;

        [XmlIgnore]
        public string RawXml { get { return _rawxml; } }

        /// <summary>
        /// Keeps the input as RawXml before parsing, so RawXml holds the text even when parsing
        /// fails. Parse errors are traced and swallowed, leaving every field as it was; on success,
        /// CopyFields copies the parsed object's values in.
        /// </summary>
        public virtual void fromXml(String s)
        {
            _rawxml = s;

            try
            {
                object o1 = fromXml_Internal(s);

                if (o1 != null)
                {
                    CopyFields(o1);
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.Message);
            }
        }

        /// <summary>
        /// Receives an instance of the runtime type from fromXml and copies its values onto this
        /// object.
        /// </summary>
        public abstract void CopyFields(object o1);
    }

    /// <summary>
    /// Read and write rights carried with a descriptor; both default to allowed.
    /// </summary>
    public class ACE
    {
        public bool CanRead = true;
        public bool CanWrite = true;
    }

    /// <summary>
    /// Storage descriptor serialized under the root element StorageDescriptor. XmlSerializer writes
    /// its public read/write properties and fields except those marked XmlIgnore. The DataMember
    /// attributes do not affect that serializer, so ServiceType and DataAtRestEncryption are
    /// written too.
    /// </summary>
    [XmlRoot("StorageDescriptor")]
    public class VelteZoDescriptor : XMLBaseObject
    {
        /// <summary>No storage here keeps a file's versions itself: the namespace keeps them.</summary>
        public bool IsInplaceVersioned() { return false; }
        [XmlIgnore]
        public bool IsDir { get; set; }
        [XmlIgnore]
        public long FileSize { get; set; }

        string _serviceName = "Tallanor Storage";
        [XmlIgnore]
        public ACE AccessControl = new ACE();

        [DataMember(Order = 0)]
        public string Name
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        System.Guid _serviceGuid = System.Guid.Empty;
        [DataMember(Order = 1)]
        public string Guid
        {
            // The GUID is stored parsed, and the getter returns lower-case "D" text. The setter
            // throws on null or malformed input; during fromXml, that error is caught, traced and
            // leaves the object unchanged.
            get { return _serviceGuid.ToString(); }
            set { _serviceGuid = new System.Guid(value); }
        }


        string _serviceEndpoint = "";
        [DataMember(Order = 2)]
        public string Endpoint
        {
            get { return _serviceEndpoint; }
            set { _serviceEndpoint = value; }
        }

        int _serviceType = Common.ServiceType_Others;
        public int ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; }
        }

        int _quota = Common.Quota_Unlimited;
        [DataMember(Order = 4)]
        public int Quota
        {
            get { return _quota; }
            set { _quota = value; }
        }

        /// <summary>
        /// Expiry date, defaulting to DateTime.MaxValue. The getter converts to UTC and formats
        /// with the "u" pattern (yyyy-MM-dd HH:mm:ssZ). The setter parses the text back, turning a
        /// trailing Z into local time; on null or unparsable text it stores the current local time
        /// instead.
        /// </summary>
        DateTime _expires = DateTime.MaxValue;
        [DataMember(Order = 5)]
        public string Expire
        {

            get { return _expires.ToUniversalTime().ToString("u"); }
            set
            {
                if (value == null)
                {
                    _expires = DateTime.Now;
                }
                else
                {
                    try
                    {
                        _expires = DateTime.Parse(value);
                    }
                    catch (Exception exp)
                    {
                        System.Diagnostics.Trace.WriteLine(exp.Message);
                        _expires = DateTime.Now;
                    }
                }
            }
        }

        string _alias = "";
        [DataMember(Order = 6)]
        public string NameAlias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        string _username = null;
        [DataMember(Order = 7)]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        string _accessid = null;
        [DataMember(Order = 8)]
        public string AccessKeyId
        {
            get { return _accessid; }
            set { _accessid = value; }
        }

        string _secretkey = null;
        [DataMember(Order = 9)]
        public string SecretKey
        {
            get { return _secretkey; }
            set { _secretkey = value; }
        }

        string _bucket = "";
        [DataMember(Order = 10)]
        public string Bucket
        {
            get { return _bucket; }
            set { _bucket = value; }
        }

        string _folder = null;
        [DataMember(Order = 11)]
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        string _vendorData = null;
        [DataMember(Order = 12)]
        public string VendorData
        {
            get { return _vendorData; }
            set { _vendorData = value; }

        }

        string _accesspoint = null;
        [DataMember(Order = 13)]
        public string AccessPoint
        {
            get { return _accesspoint; }
            set { _accesspoint = value; }
        }

        string _region = null;
        [DataMember(Order = 14)]
        public string StorageRegion
        {
            get { return _region; }
            set { _region = value; }
        }

        string _storageName = null;
        [DataMember(Order = 15)]
        public string StorageName
        {
            get { return _storageName; }
            set { _storageName = value; }
        }
        string _StorageType = null;
        [DataMember(Order = 15)]
        public string StorageType
        {
            get { return _StorageType; }
            set { _StorageType = value; }
        }


        /// <summary>
        /// Aliases without their own storage. Publisher_UserGuid reads and writes AccessKeyId's
        /// field, while Publisher_NvGuid and Publisher_ShareGuid both use SecretKey's, so setting
        /// any alias changes the matching key property. XmlIgnore keeps them out of the XML.
        /// </summary>
        [XmlIgnore]
        public string Publisher_UserGuid { get { return _accessid; } set { _accessid = value; } }
        [XmlIgnore]
        public string Publisher_NvGuid { get { return _secretkey; } set { _secretkey = value; } }
        [XmlIgnore]
        public string Publisher_ShareGuid { get { return _secretkey; } set { _secretkey = value; } }

        public VelteZoDescriptor()
        {
        }

        /// <summary>
        /// Describes a share: service type ShareDir, the publisher id stored in AccessKeyId through
        /// Publisher_UserGuid, the share's name and folder, and its read and write flags.
        /// </summary>
        public VelteZoDescriptor(ShareForSys share)
        {
            ServiceType = Common.ServiceType_ShareDir;
            Publisher_UserGuid = share.PublisherId.ToString();
            Name = share.ShareName;
            Folder = share.Dir;
            AccessControl.CanRead = share.CanRead;
            AccessControl.CanWrite = share.CanWrite;
        }

        /// <summary>
        /// Same mapping for a received peer share, taking the owner id and the path location.
        /// </summary>
        public VelteZoDescriptor(PeerShareReceived share)
        {
            ServiceType = Common.ServiceType_ShareDir;
            Publisher_UserGuid = share.OwnerUid.ToString();
            Name = share.ShareName;
            Folder = share.PathLocation;
            AccessControl.CanRead = share.CanRead;
            AccessControl.CanWrite = share.CanWrite;
        }

        /// <summary>
        /// Copies the 17 serialized properties from a parsed instance and ignores an object of any
        /// other type. Guid and Expire pass through their string forms and setters. IsDir,
        /// FileSize, AccessControl and DataAtRestEncryption keep their current values.
        /// </summary>
        public override void CopyFields(object o1)
        {
            VelteZoDescriptor source = o1 as VelteZoDescriptor;
            if (source == null) return;

            Name = source.Name;
            Guid = source.Guid;
            Endpoint = source.Endpoint;
            ServiceType = source.ServiceType;
            Quota = source.Quota;
            Expire = source.Expire;
            NameAlias = source.NameAlias;
            UserName = source.UserName;
            AccessKeyId = source.AccessKeyId;
            SecretKey = source.SecretKey;
            Bucket = source.Bucket;
            Folder = source.Folder;
            AccessPoint = source.AccessPoint;
            StorageRegion = source.StorageRegion;
            VendorData = source.VendorData;
            StorageName = source.StorageName;
            StorageType = source.StorageType;
        }

        /// <summary>The storage's files are encrypted at rest by this install (business accounts).</summary>
        public bool DataAtRestEncryption { get; set; }
    }  
}
