/*
 * Checks two view-model rules directly, with no device or server: how the first character of a
 * customer number picks a recovery link, and when a URL counts as a bare domain root. Each case
 * builds its own view model and compares the returned string or bool.
 */
using tougou_core.ViewModels;
using Xunit;

namespace tougou_core.Tests
{
    public class ResetPasswordRuleTests
    {
        /// <summary>
        /// A fresh view model for each call, so no customer number carries over from one case to
        /// the next; the flag goes straight to ProcessResetPasssword.
        /// </summary>
        static string Link(string customerNo, bool forgetUsername)
        {
            return new ResetPasswordViewModel { CustomerNo = customerNo }.ProcessResetPasssword(forgetUsername);
        }

        [Fact]
        public void CustomerNumberPrefixChoosesTheRecoverySite()
        {
            // Expected mapping: "t123" with the flag set gives the ID page and "K123" without it
            // gives the password page, both with a fixed tcd. "P12p3" and "9876" go to the other
            // site with only their digits kept as customer_no (123 and 9876). An unknown first
            // letter or an empty number gives an empty string.
            Assert.Equal("https://my.account-portal.example/mypage/InformID/Identify?tcd=foru0001", Link("t123", true));
            Assert.Equal("https://my.account-portal.example/mypage/ChgPass/Identify?tcd=foru0001", Link("K123", false));
            Assert.Equal("https://water-service.example/mypage/authenticate/forget_password?customer_no=123", Link("P12p3", false));
            Assert.Equal("https://water-service.example/mypage/authenticate/forget_password?customer_no=9876", Link("9876", true));
            Assert.Equal("", Link("X123", true));
            Assert.Equal("", Link("", true));
        }
    }

    public class BodyRuleTests
    {
        [Fact]
        public void OnlyADomainRootAddressCountsAsRoot()
        {
            var rules = new BodyViewModel();
            // A root address may carry a query string after a bare "/", but any further path, or a
            // relative path, is not root.
            Assert.True(rules.isDomainRootUrl("https://xxxxxxx-xx.net/?pwurlext=1"));
            Assert.True(rules.isDomainRootUrl("https://service-a.example"));
            Assert.False(rules.isDomainRootUrl("https://service-a.example/mypage/?pwurlext=1"));
            Assert.False(rules.isDomainRootUrl("/mypage/top/index/"));
            Assert.True(rules.haveString("https://a.example/?pwurlext=1", "pwurlext"));
            // A null source is expected to give false rather than throw.
            Assert.False(rules.haveString(null, "pwurlext"));
        }
    }
}
