using System;
using System.Reflection;
using user;
using Xunit;

namespace Enterprise.Tests
{
    public class ProfileStatusTests
    {
        static bool Status(Guid domain)
        {
            return (bool)typeof(WcfWebService.Service1).GetMethod("CheckProfileStatus", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new WcfWebService.Service1(), new object[] { domain });
        }

        // B11: the order of CheckProfileStatus: a fresh ACTIVE status, then the reseller expiry
        // (the installed licence on a packaged install: none is installed here), then the billing
        // profile (the billing stand-in answers unpaid).
        [Fact]
        public void B11_ProfileStatusBranches()
        {
            Guid active = Guid.NewGuid(), reseller = Guid.NewGuid(), billing = Guid.NewGuid();
            DB.xaf_put_named_value2(active, "PaypalProfileId_Status", "ACTIVE", "acct_info");
            DB.xaf_put_named_value2(reseller, "ResellerExpireDate", DateTime.Now.AddYears(1).ToString(), "acct_info");
            DB.xaf_put_named_value2(billing, "PaypalProfileId", "P-1", "acct_info");
            Assert.True(Status(active));
            Assert.False(Status(reseller));
            Assert.False(Status(billing));
            Assert.False(Status(Guid.NewGuid()));
            new WcfWebService.Service1().CheckAllProfileStatus();
        }
    }
}
