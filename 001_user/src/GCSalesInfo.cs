/*
 * Describes reseller sales. ResellerSaleListResult returns the users sold to as a list of
 * ResellerSale records. Each record ties a sale to the seller's id, a contract name, user and
 * storage plan numbers, a product type, a recurring period, dates, an active flag, a memo, and the
 * buyer's name and email. UserBillingInfo is a separate plain holder of billing values kept as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    #region "Sales Info"
    [DataContract(Namespace = "")]
    public class ResellerSaleListResult : Result
    {
        /// <summary>
        /// A public field rather than a property, still serialized because of DataMember. It stays
        /// null until assigned, so callers must handle a missing list.
        /// </summary>
        [DataMember(Order = 4)]
        public List<ResellerSale> SellToUsers;
    }

    [DataContract(Namespace = "")]
    public class ResellerSale
    {
        /// <summary>
        /// The field initializers give readable defaults: empty Guids and strings, zero plans, and
        /// the current time for dates. DataContractSerializer runs neither initializers nor
        /// constructors when deserializing, so any member missing from the input comes back as
        /// null, zero or default instead.
        /// </summary>
        private Guid _SaleId = Guid.Empty;
        private Guid _SellById = Guid.Empty;
        private string _ContractName = "";
        private int _UserPlan = 0;
        private int _StoragePlan = 0;
        private string _ProductType = "";
        private string _RecurringPeriod = "";
        /// <summary>
        /// DateTime.Now is evaluated once per new instance, so these default dates are local times
        /// of Kind Local.
        /// </summary>
        private DateTime _NextPayDay = DateTime.Now;
        private bool _IsActive = false;
        private DateTime _CreateDate = DateTime.Now;
        private string _memo = "";

        private string _SellToEmail = "";
        private string _SellToFirstName = "";
        private string _SellToLastName = "";

        private DateTime _ExpireTime = DateTime.Now;

        [DataMember(Order = 1)]
        public Guid SaleId
        {
            get { return _SaleId; }
            set { _SaleId = value; }
        }

        [DataMember(Order = 2)]
        public Guid SellById
        {
            get { return _SellById; }
            set { _SellById = value; }
        }

        /// <summary>
        /// Contract name, supposed to be matched in the database
        /// so that if there is any name change, all the 
        /// direct subscription could be affected.
        /// </summary>
        [DataMember(Order = 3)]
        public string ContractName
        {
            get { return _ContractName; }
            set { _ContractName = value; }
        }

        [DataMember(Order = 4)]
        public int UserPlan
        {
            get { return _UserPlan; }
            set { _UserPlan = value; }
        }

        [DataMember(Order = 5)]
        public int StoragePlan
        {
            get { return _StoragePlan; }
            set { _StoragePlan = value; }
        }

        [DataMember(Order = 6)]
        public string ProductType
        {
            get { return _ProductType; }
            set { _ProductType = value; }
        }

        [DataMember(Order = 7)]
        public string RecurringPeriod
        {
            get { return _RecurringPeriod; }
            set { _RecurringPeriod = value; }
        }

        [DataMember(Order = 8)]
        public DateTime NextPayDay
        {
            get { return _NextPayDay; }
            set { _NextPayDay = value; }
        }

        [DataMember(Order = 9)]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        [DataMember(Order = 10)]
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }

        [DataMember(Order = 11)]
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        [DataMember(Order = 12)]
        public string SellToEmail
        {
            get { return _SellToEmail; }
            set { _SellToEmail = value; }
        }

        [DataMember(Order = 13)]
        public string SellToFirstName
        {
            get { return _SellToFirstName; }
            set { _SellToFirstName = value; }
        }

        [DataMember(Order = 14)]
        public string SellToLastName
        {
            get { return _SellToLastName; }
            set { _SellToLastName = value; }
        }

        /// <summary>
        /// The serialized member name is the property name exactly as written, ExipreTime, while
        /// the backing field is _ExpireTime.
        /// </summary>
        [DataMember(Order = 15)]
        public DateTime ExipreTime
        {
            get { return _ExpireTime; }
            set { _ExpireTime = value; }
        }
    }


    /// <summary>
    /// Plain public string fields, all null by default, with no data contract attributes. Nothing
    /// here parses or validates their contents.
    /// </summary>
    public class UserBillingInfo
    {
        public string STATUS = null;
        public string NEXTPAYMENT = null;
        public string AMT = null;
        public string PAYPERIOD = null;
        public string PROFILENAME = null;
    }
    #endregion "Sales Info"
}
