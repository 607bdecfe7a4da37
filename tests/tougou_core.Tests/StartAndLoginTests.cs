/*
 * End-to-end tests that drive the app through DeviceProcess with text commands such as tap, type,
 * sleep, resume, offline and online. They check the screen text, the stored preferences and the
 * pages opened in the browser. Each class inherits a new data folder from DeviceDataTest, so
 * stored state only passes between the DeviceProcess instances a test starts itself. Several tests
 * start one process to set up state, dispose it, then start another on the same folder.
 * VersionNoticeTests also start a ServerProcess with changed data.
 */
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
            Assert.DoesNotContain("button", device.Screen);
            // The texts were downloaded at start, so a popup shows the served text.
            Assert.Contains("電波の良い場所で再度お試しください。", device.Do("offline"));
        }

        [Fact]
        public void StartedOfflineTheNetworkPopupCloses()
        {
            using var setup = new DeviceProcess(DataDir);
            // The offline state set here carries over to the next process on the same DataDir,
            // which therefore starts on the network error popup.
            setup.Offline();
            setup.Dispose();
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("通信エラーが発生しました。", device.Screen);
            device.Do("online");
            // Once back online, closing the popup shows the empty login ID entry, numbered 1.
            Assert.Contains("[1] entry \"\" (ログインID)", device.Do("tap はい"));
        }

        [Fact]
        public void LoginOpensTheMainPageWithTheTokenAndStoresTheLogin()
        {
            using var device = new DeviceProcess(DataDir);
            var screen = device.LogIn("pw001", "pass-pw001");
            Assert.Contains("== MasterPage", screen);
            Assert.Contains("web 200 https://service-a.example/mypage/top/index/", screen);
            Assert.Contains("山田 太郎 様", screen);
            // After login the certificate is stored, the ID only in a form different from the
            // typed one, the day limit as "7", the user system and the domain.
            var stored = device.Preferences();
            Assert.False(string.IsNullOrEmpty(stored["certificate"]));
            Assert.NotEqual("pw001", stored["encrypted_username"]);
            Assert.Equal("7", stored["over_time_late"]);
            Assert.Equal("welravex", stored["user_system"]);
            Assert.Equal("PW", stored["domain"]);
            Assert.Contains("CurrentTimeLogin", stored.Keys);
        }

        [Fact]
        public void OfflineLoginShowsTheNetworkErrorAndOnlineLogsIn()
        {
            using var device = new DeviceProcess(DataDir);
            device.Do("offline");
            // Closes the popup that going offline raises, so the login below runs with no popup
            // open.
            device.Do("tap はい");
            var screen = device.LogIn("ws001", "pass-ws001");
            Assert.Contains("== LoginPage", screen);
            Assert.Contains("通信エラーが発生しました。電波の良い場所で再度お試しください。", screen);
            device.Do("tap はい");
            device.Do("online");
            // The typed ID and password are still in their entries, so tapping login alone now
            // succeeds.
            Assert.Contains("== MasterPage", device.Do("tap ログイン"));
        }

        [Fact]
        public void RefusedLoginShowsTheServersMessageAndKeepsThePageUsable()
        {
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("ログインIDまたはパスワードが正しくありません。", device.LogIn("pw001", "wrong"));
            // Closing the refusal popup keeps the typed ID in entry 1.
            Assert.Contains("[1] entry \"pw001\" (ログインID)", device.Do("tap はい"));
            device.Do("type 1 nobody");
            Assert.Contains("ログインIDまたはパスワードが正しくありません。", device.Do("tap ログイン"));
            device.Do("tap はい");
            // Typing nothing into entry 3 leaves the password empty, which gets the local prompt
            // instead of a server refusal.
            device.Do("type 3");
            Assert.Contains("ログインIDとパスワードを入力してください。", device.Do("tap ログイン"));
            device.Do("tap はい");
            Assert.Empty(device.BrowserOpened());
            // A locked ID also opens the forgotten-password page in the browser and stores no
            // certificate.
            Assert.Contains("ログインIDがロックされています。", device.LogIn("locked01", "pass-locked01"));
            Assert.Equal(new[] { "https://mypage.example/mypage/authenticate/forget_password" }, device.BrowserOpened());
            Assert.DoesNotContain("certificate", device.Preferences().Keys);
        }

        [Fact]
        public void RememberedIdIsFilledInOnTheNextStartOnlyWhenTicked()
        {
            using (var first = new DeviceProcess(DataDir))
            {
                // Tapping the label ticks the box, shown as check.png.
                Assert.Contains("check.png ログインIDを保存する。", first.Do("tap ログインIDを保存する"));
                first.Do("type 3 pass-ws001");
                first.Do("type 1 ws001");
                first.Do("tap ログイン");
                first.Do("tap navbar_btn_menu.png");
                first.Do("tap ログアウト");
                // Logging out through the menu leads back to the login page with the ID still
                // filled in.
                Assert.Contains("[1] entry \"ws001\" (ログインID)", first.Do("tap はい"));
            }
            using var second = new DeviceProcess(DataDir);
            Assert.Contains("[1] entry \"ws001\" (ログインID)", second.Screen);
            Assert.Contains("check.png", second.Screen);
            // Unticking before this login removes both the remember flag and the stored ID.
            second.Do("tap ログインIDを保存する");
            second.Do("type 3 pass-ws001");
            second.Do("tap ログイン");
            Assert.DoesNotContain("is_remember_credentials", second.Preferences().Keys);
            Assert.DoesNotContain("username", second.Preferences().Keys);
        }

        [Fact]
        public void EyeIconShowsAndMasksThePassword()
        {
            using var device = new DeviceProcess(DataDir);
            // The six letters of secret show as six asterisks until the eye icon is tapped.
            Assert.Contains("entry \"******\" (パスワード)", device.Do("type 3 secret"));
            Assert.Contains("entry \"secret\" (パスワード)", device.Do("tap eye.png"));
            Assert.Contains("entry \"******\" (パスワード)", device.Do("tap eye_close.png"));
        }
    }

    public class AutoLoginAndResumeTests : DeviceDataTest
    {
        /// <summary>
        /// Logs in on a process of its own and disposes it, leaving the stored login in DataDir for
        /// the next start.
        /// </summary>
        void LogInOnce(string id, string password)
        {
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("== MasterPage", device.LogIn(id, password));
        }

        [Fact]
        public void SecondStartWithinTheDayLimitGoesThroughTheLoadingPage()
        {
            LogInOnce("pw001", "pass-pw001");
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("shows LoadingPage", device.Output.ToString());
            Assert.Contains("== MasterPage", device.Screen);
        }

        [Fact]
        public void SecondStartPastTheDayLimitLandsOnTheLoginPage()
        {
            LogInOnce("pw001", "pass-pw001");
            using (var device = new DeviceProcess(DataDir))
            {
                // Sleeps 8 * 24 * 60 = 11520 minutes, eight days, which passes the 7-day limit
                // stored at login; the next start then drops the certificate.
                device.Do("sleep " + 8 * 24 * 60);
            }
            using var later = new DeviceProcess(DataDir);
            Assert.Contains("== LoginPage", later.Screen);
            Assert.DoesNotContain("certificate", later.Preferences().Keys);
        }

        [Fact]
        public void OfflineAutoLoginRetriesUntilOnline()
        {
            LogInOnce("lc001", "pass-lc001");
            // The offline state outlives this process, so the next start attempts its automatic
            // login offline.
            using (var setup = new DeviceProcess(DataDir)) setup.Offline();
            using var device = new DeviceProcess(DataDir);
            Assert.Contains("== LoadingPage", device.Screen);
            Assert.Contains("[1] button はい", device.Screen);
            // Tapping はい while still offline retries and shows the same popup again.
            Assert.Contains("[1] button はい", device.Do("tap はい"));
            device.Do("online");
            Assert.Contains("== MasterPage", device.Do("tap はい"));
        }

        [Fact]
        public void ResumeAfterThirtyMinutesLogsInAgainAndAfterLessStays()
        {
            using var device = new DeviceProcess(DataDir);
            // Forty minutes asleep with no login yet returns to the login page.
            device.Do("sleep 40");
            device.Do("resume");
            Assert.Contains("== LoginPage", device.Screen);
            device.LogIn("pw001", "pass-pw001");
            device.Do("sleep 29");
            device.Do("resume");
            // A pause of 29 minutes resumes without passing through the loading page.
            Assert.DoesNotContain("shows LoadingPage", device.Output.ToString());
            // Each pause of 30 minutes logs in again, however soon the clock moves after it.
            for (var round = 1; round <= 5; round++)
            {
                device.Do("sleep 30");
                Assert.Contains("== MasterPage", device.Do("resume"));
                // Counts over the whole output, which holds no LoadingPage line before the loop,
                // so round n expects exactly n.
                Assert.Equal(round, System.Text.RegularExpressions.Regex.Matches(device.Output.ToString(), "shows LoadingPage").Count);
            }
        }
    }

    public class ForgottenIdOrPasswordTests : DeviceDataTest
    {
        [Fact]
        public void CustomerNumberOpensTheRecoverySiteOrExplainsWhy()
        {
            using var device = new DeviceProcess(DataDir);
            device.Do("tap ログインIDを忘れた方はこちら");
            // An empty customer number gets a prompt, and an unknown one an explanation, instead
            // of opening a page.
            Assert.Contains("お客様番号を入力してください。", device.Do("tap 送 信"));
            device.Do("tap はい");
            device.Do("type 1 X1");
            Assert.Contains("お客様番号が確認できません。", device.Do("tap 送 信"));
            device.Do("tap はい");
            device.Do("type 1 k100");
            // A known number opens the recovery site and returns to the login page.
            Assert.Contains("== LoginPage", device.Do("tap 送 信"));
            device.Do("tap パスワードを忘れた方はこちら");
            device.Do("type 1 P200");
            device.Do("tap 送 信");
            // The ID recovery page comes first, then the password page, where the number 200 from
            // P200 is sent as customer_no.
            Assert.Equal(new[] { "https://my.account-portal.example/mypage/InformID/Identify?tcd=foru0001", "https://water-service.example/mypage/authenticate/forget_password?customer_no=200" }, device.BrowserOpened());
            device.Do("tap パスワードを忘れた方はこちら");
            Assert.Contains("== ForgetPasswordInfoModalPage", device.Do("tap お客様番号の確認方法"));
            Assert.Contains("== ResetPasswordPage", device.Do("tap close_x_icon.png"));
            // The info modal closes back to the reset page, which leads back to login.
            Assert.Contains("== LoginPage", device.Do("tap ログイン画面へ"));
        }
    }

    public class VersionNoticeTests : DeviceDataTest
    {
        [Fact]
        public void UpdateNoticeOpensTheStoreOnStartLoginMainPageAndResume()
        {
            // A minimum of 2.0.0 is above the app's 1.0.0, so the update notice shows at start.
            using var server = new ServerProcess(data => data["app"]["minimumVersion"] = "2.0.0");
            using var device = new DeviceProcess(DataDir, server);
            Assert.Contains("新しいバージョンがあります。", device.Screen);
            device.Do("tap アップデート");
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.tougoucore" }, device.BrowserOpened());
            device.Do("sleep");
            // A sleep with no minutes followed by resume shows the update button again.
            Assert.Contains("[1] button アップデート", device.Do("resume"));
        }

        [Fact]
        public void MaintenanceNoticeShowsOnTheMainPage()
        {
            // With maintenance set, the notice shows at start and again after login.
            using var server = new ServerProcess(data => data["app"]["maintenance"] = true);
            using var device = new DeviceProcess(DataDir, server);
            Assert.Contains("ただいまメンテナンス中です。", device.Screen);
            device.Do("tap はい");
            Assert.Contains("ただいまメンテナンス中です。", device.LogIn("pw001", "pass-pw001"));
        }
    }
}
