// Billing stand-in: the payment processor's recurring profiles (compiled into the `user` library as
// user.GladPayProfileMgr). No payment service is reachable here, so every profile answers unpaid.
namespace user
{
    public static class GladPayProfileMgr
    {
        /// <summary>No profile is active: the account is unpaid.</summary>
        public static bool IsProfileActive(string ProfileId)
        {
            return false;
        }

        /// <summary>An empty answer means updated; the stand-in always refuses.</summary>
        public static string UpdateRecurringProfile(string ProfileId, double ChargeNow, double RecurringAmount,
            string EndDate, string Period, string Description)
        {
            return "billing service not available";
        }

        /// <summary>Fraud screening before a card is sent; no screening service is reachable, so no buyer is held back here.</summary>
        public static bool CanCreateProfile(System.Guid UserId, string NameOnCard, string Email, string CardNo, string IPAddress)
        {
            return true;
        }

        /// <summary>
        /// Makes the recurring profile: an empty answer and a profile id when the payment is taken.
        /// No payment service is reachable, so every card is declined.
        /// </summary>
        public static string CreateTallanorCloudProfile(string NameOnCard, string Email, string Street, string State, string City,
            string Zip, string PhoneNo, string Country, string CardNo, string Cvv2, string ExpDate, string StartDate, string Period,
            double OptAmount, double RecurringAmount, out string ProfileId, string Memo)
        {
            ProfileId = null;
            return "Declined: the payment service is not available";
        }

        /// <summary>The outcome of a profile attempt, for later screening: traced.</summary>
        public static void RegisterSuccessCreateProfileEvent(System.Guid UserId, string NameOnCard, string Email, string CardNo, string IPAddress)
        {
            System.Diagnostics.Trace.WriteLine("[Billing]profile created for " + Email + " from " + IPAddress);
        }

        public static void RegisterFailedCreateProfileEvent(System.Guid UserId, string NameOnCard, string Email, string CardNo, string IPAddress)
        {
            System.Diagnostics.Trace.WriteLine("[Billing]profile refused for " + Email + " from " + IPAddress);
        }

        /// <summary>Cancels a recurring profile: an empty answer when cancelled. None is active, so none can be.</summary>
        public static string DeactiveProfile(string ProfileId)
        {
            return "no active profile: " + ProfileId;
        }
    }
}
