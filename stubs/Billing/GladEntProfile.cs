// Billing stand-in: the Enterprise (GCE) licence profile at the payment processor (compiled into the
// `user` library as user.GladEntProfile). No payment service is reachable: prices are not known,
// every recurring profile and increase is declined. The trial is the install's own record.
using System;
using System.Globalization;

namespace user
{
    public static class GladEntProfile
    {
        /// <summary>Length of the Enterprise trial (CompactCheckout's DaysToTry).</summary>
        public const int TrialDays = 14;

        /// <summary>
        /// The trial runs TrialDays from the start CompactCheckout stores (encrypted, setting
        /// cluster_info, tag group_policy); Left is the whole days still to run. No start stored,
        /// or one that does not decrypt, is no trial.
        /// </summary>
        public static bool InTrial(out int Left)
        {
            Left = 0;
            string stored = ClusterSettings.GetSingleSetting(Common.StarTrialTime, Common.GroupPolicyTag);
            string start = string.IsNullOrEmpty(stored) ? null : AccessTicket.Decrypt(stored, 1);
            DateTime started;
            if (start == null || !DateTime.TryParseExact(start, "s", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out started))
                return false;

            TimeSpan rest = started.AddDays(TrialDays) - DateTime.Now;
            if (rest <= TimeSpan.Zero)
                return false;
            Left = (int)rest.TotalDays;
            return true;
        }

        /// <summary>The price list comes from the payment service: not reachable.</summary>
        public static GCEPlanResult GetGCEPrice()
        {
            return new GCEPlanResult { Success = false, Reason = "billing service not available" };
        }

        /// <summary>A recurring profile for the licence; its id in Context when the card is taken. Declined here.</summary>
        public static Result CreateGCERecurringProfile(string NameOnCard, string Email, string Street, string State, string City,
            string Zip, string PhoneNo, string Country, string CardNo, string Cvv2, string ExpDate, double OptAmount, double RecurringAmount)
        {
            return new Result { Success = false, Reason = "Declined: the payment service is not available" };
        }

        /// <summary>An empty answer when the profile's amount was raised; refused here.</summary>
        public static string IncreaseRecurringAmount(string ProfileId, double OptAmount, double RecurringAmountChange)
        {
            return "billing service not available";
        }
    }
}
