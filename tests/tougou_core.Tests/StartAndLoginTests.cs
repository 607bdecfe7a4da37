using System.IO;
using Xunit;

namespace tougou_core.Tests
{
    public class StartAndLoginTests : DeviceDataTest
    {
        [Fact]
        public void NewInstallStartsOnTheLoginPageWithTheVersion()
        {
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("== LoginPage", device.Screen);
            Assert.Contains("1.0.0", device.Screen);
            Assert.Contains("(ログインID)", device.Screen);
        }

        [Fact]
        public void LoginOpensTheMainPageWithTheTokenAndStoresTheLogin()
        {
            using var device = new DeviceProcess(DataDir);
            var screen = device.LogIn("pw001", "pass-pw001");
            Assert.Contains("== MasterPage", screen);
            Assert.Contains("web 200 https://service-a.example/mypage/top/index/", screen);
            Assert.Contains("山田 太郎 様", screen);
            var stored = device.Preferences();
            Assert.False(string.IsNullOrEmpty(stored["certificate"]));
            Assert.NotEqual("pw001", stored["encrypted_username"]);
            Assert.Equal("7", stored["over_time_late"]);
            Assert.Equal("PW", stored["domain"]);
        }
    }
}
