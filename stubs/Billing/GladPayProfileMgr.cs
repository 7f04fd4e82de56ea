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
    }
}
