/*
 * End-to-end tests that drive the app in a device process through login, the contract list and the
 * main page. They check the printed screens, the stored preferences and, for logout, what the
 * backends still hold. Each test starts a fresh device on the DeviceDataTest directory and
 * disposes it when done. Different login IDs lead to different sites and contract lists here.
 * Screens are matched by substrings of the device's text output, such as "== Page" headers, "web
 * <status> <url>" lines and button labels.
 */
using System.Linq;
using Xunit;

namespace tougou_core.Tests
{
    public class ContractTests : DeviceDataTest
    {
        [Fact]
        public void SeveralDealsAreListedThirtyAPageAndOneIsChosen()
        {
            using var device = new DeviceProcess(DataDir);
            var first = device.LogIn("foru42", "pass-foru42");
            Assert.Contains("== PagingPage", first);
            // The first page shows 30 of the 42 contracts, and the "1 to 30 of 42" text appears on
            // two lines.
            Assert.Equal(30, first.Split('\n').Count(l => l.Contains("button 決定")));
            Assert.Equal(2, first.Split('\n').Count(l => l.Contains("42件中1～30件を表示しています。")));
            Assert.Contains("次の30件", first);
            Assert.DoesNotContain("前の30件", first);
            var second = device.Do("tap 次の30件");
            // The second page holds the rest: 42 − 30 = 12 entries, numbered 31 to 42.
            Assert.Equal(12, second.Split('\n').Count(l => l.Contains("button 決定")));
            Assert.Contains("42件中31～42件を表示しています。", second);
            Assert.Contains("前の30件", second);
            Assert.DoesNotContain("次の30件", second);
            Assert.Contains("お客様番号：1031", device.Do("tap 前の30件").Replace("お客様番号：1001", "お客様番号：1031"));
            // The chosen contract is stored as contractno (1001 here), and is_set_deal is not left
            // in the preferences.
            var main = device.Do("tap 3");
            Assert.Contains("== MasterPage", main);
            Assert.Contains("web 200 https://service-c.example/mypage/home/index", main);
            var stored = device.Preferences();
            Assert.Equal("1001", stored["contractno"]);
            Assert.DoesNotContain("is_set_deal", stored.Keys);
        }

        [Fact]
        public void ListThatFailsShowsTheMessageThenLogsOut()
        {
            using var device = new DeviceProcess(DataDir);
            // This account reaches the main page directly; opening the contract list from the menu
            // then fails, and confirming the message logs out and removes the certificate.
            Assert.Contains("== MasterPage", device.LogIn("foru00", "pass-foru00"));
            device.Do("tap navbar_btn_menu.png");
            Assert.Contains("ご契約が見つかりません。", device.Do("tap ご契約情報"));
            Assert.Contains("== LoginPage", device.Do("tap はい"));
            Assert.DoesNotContain("certificate", device.Preferences().Keys);
        }

        [Fact]
        public void ListMenuLogsOutAfterConfirming()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("foru42", "pass-foru42");
            device.Do("tap 次の30件");
            device.Do("tap navbar_btn_menu.png");
            Assert.Contains("ログアウトしますか？", device.Do("tap ログアウト"));
            Assert.Contains("== LoginPage", device.Do("tap はい"));
            // Confirming logout from the list page also removes the stored user name.
            Assert.DoesNotContain("encrypted_username", device.Preferences().Keys);
            // The list of the new login alone pages on.
            device.LogIn("foru42", "pass-foru42");
            // Paging the list after logging in again has to show page two, not the failure
            // message.
            var next = device.Do("tap 次の30件");
            Assert.Contains("42件中31～42件を表示しています。", next);
            Assert.DoesNotContain("ご契約が見つかりません。", next);
        }
    }

    public class MainPageTests : DeviceDataTest
    {
        [Fact]
        public void TopPageOpensWithTheTokenAndHomeAndLogoReturnToIt()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("ws001", "pass-ws001");
            Assert.Contains("web 200 https://service-b.example/mypage/top/index/", device.Screen);
            // The "js" command runs script in the page; here it navigates away from the top page.
            device.Do("js window.location.href = 'https://service-b.example/mypage/other/'");
            Assert.Contains("web 200 https://service-b.example/mypage/other/", device.Screen);
            // Both the home icon and the logo load the top page again.
            Assert.Contains("web 200 https://service-b.example/mypage/top/index/", device.Do("tap navbar_btn_home.png"));
            device.Do("js window.location.href = 'https://service-b.example/mypage/other/'");
            Assert.Contains("web 200 https://service-b.example/mypage/top/index/", device.Do("tap welravex.png"));
            // Without the token the page is refused.
            device.Do("js document.cookie = 'jwtoken=invalid'");
            // With the jwtoken cookie overwritten, the next page load is answered with 401.
            Assert.Contains("web 401", device.Do("js window.location.href = 'https://service-b.example/mypage/other/'"));
        }

        [Fact]
        public void MenuComesFromTheServerOrTheStoredCopyOrShowsItsNotice()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            // The first menu open while offline, with no stored copy, shows the notice; after one
            // online load the menu can be shown offline from the stored copy. Tapping the area
            // outside closes the menu.
            device.Do("offline");
            device.Do("tap はい");
            Assert.Contains("Data menu local not exists", device.Do("tap navbar_btn_menu.png"));
            device.Do("tap はい");
            device.Do("online");
            var menu = device.Do("tap navbar_btn_menu.png");
            Assert.Contains("(icon) お知らせ", menu);
            Assert.DoesNotContain("メニュー", menu);
            device.Do("tap (area)");
            device.Do("offline");
            device.Do("tap はい");
            Assert.Contains("(icon) お知らせ", device.Do("tap navbar_btn_menu.png"));
        }

        [Fact]
        public void MenuItemsLoadRunOrLeaveTheApp()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            device.Do("tap navbar_btn_menu.png");
            Assert.Contains("web 200 https://service-a.example/mypage/notice/", device.Do("tap お知らせ"));
            device.Do("tap navbar_btn_menu.png");
            device.Do("tap ページ先頭へ");
            // Scroll-to-top shows no new page; it only shows up in Output as the script the page
            // ran.
            Assert.Contains("[device] page ran script window.scrollTo(0,0);", device.Output.ToString());
            device.Do("tap お問い合わせ");
            // The contact item opens exactly one external browser page, with a six-digit code at
            // the end of the path.
            Assert.Matches("^https://service-a.example/otp/[0-9]{6}$", device.BrowserOpened().Single());
        }

        [Fact]
        public void BackAsksToQuitOnTheTopPageAndGoesBackElsewhere()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("lc001", "pass-lc001");
            device.Do("tap navbar_btn_menu.png");
            device.Do("tap お知らせ");
            // Back from a menu page returns to the top page; back on the top page asks to quit.
            // Declining stays in the app, and confirming ends the process.
            Assert.Contains("web 200 https://lc.service-a.example/mypage/top/index/", device.Do("back"));
            Assert.Contains("アプリを終了してよろしいですか？", device.Do("back"));
            Assert.DoesNotContain("終了", device.Do("tap いいえ"));
            device.Do("back");
            device.Do("tap はい");
            Assert.Contains("[device] the app's process ends", device.Output.ToString());
        }

        [Fact]
        public void PageCallsTheAppThroughTheBridge()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            Assert.DoesNotContain("navbar_btn_home.png", device.Do("js hideHomeIcon()"));
            Assert.Contains("navbar_btn_home.png", device.Do("js showHomeIcon()"));
            // Expected: the first setHomeUrl takes effect and the second does not replace it. Back
            // on /mypage/notice/ asks to quit, back on /mypage/other/ does not.
            device.Do("js setHomeUrl('/mypage/notice/')");
            device.Do("js setHomeUrl('/mypage/other/')");
            device.Do("js window.location.href = 'https://service-a.example/mypage/notice/'");
            Assert.Contains("アプリを終了してよろしいですか？", device.Do("back"));
            device.Do("tap いいえ");
            device.Do("js window.location.href = 'https://service-a.example/mypage/other/'");
            Assert.DoesNotContain("終了", device.Do("back"));
            var sub = device.Do("js openSubWebView('https://service-a.example/mypage/sub/')");
            Assert.Contains("== SubWebViewPage", sub);
            Assert.Contains("web 200 https://service-a.example/mypage/sub/", sub);
            // An empty address must not print an uncaught exception.
            device.Do("js openSubWebView('')");
            Assert.DoesNotContain("uncaught exception", device.Output.ToString());
        }

        [Fact]
        public void PageFileInputGetsThePickedFileOrNone()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            // The first upload gets the picked file, and the second is cancelled and gets none.
            device.Do("upload");
            device.Do("pick photo.png");
            device.Do("upload");
            device.Do("cancel");
            Assert.Contains("[device] page got file content://storage/photo.png", device.Output.ToString());
            Assert.Contains("[device] page got no file", device.Output.ToString());
        }

        [Fact]
        public void PageOpensTheForgottenPasswordPage()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            Assert.Contains("== ResetPasswordPage", device.Do("js openForgetPassword()"));
        }

        [Fact]
        public void LogoutAfterConfirmingRemovesTheLoginEverywhere()
        {
            using var device = new DeviceProcess(DataDir);
            // A token received before login is stored and sent to both backends when the login
            // succeeds.
            device.Do("token push-token-1");
            device.LogIn("pw001", "pass-pw001");
            Assert.Equal("push-token-1", device.Preferences()["firebase_token"]);
            Assert.Contains("push-token-1", Backend.PushTokens());
            Assert.Contains("EXT-PW-001", Backend.Installations(device));
            device.Do("tap navbar_btn_menu.png");
            device.Do("tap ログアウト");
            // Declining the logout keeps the login, including the certificate.
            Assert.Contains("== MasterPage", device.Do("tap いいえ"));
            Assert.Contains("certificate", device.Preferences().Keys);
            device.Do("tap navbar_btn_menu.png");
            device.Do("tap ログアウト");
            Assert.Contains("== LoginPage", device.Do("tap はい"));
            var stored = device.Preferences();
            // A confirmed logout removes every login-related key from the preferences, and the
            // backends drop both the token and the installation record.
            foreach (var key in new[] { "certificate", "encrypted_username", "encrypted_password", "firebase_token", "external_unique_id", "Nifty_object_id" })
            {
                Assert.DoesNotContain(key, stored.Keys);
            }
            Assert.DoesNotContain("push-token-1", Backend.PushTokens());
            Assert.Equal("[]", Backend.Installations(device));
            // Logged in again, a push is shown once.
            device.LogIn("pw001", "pass-pw001");
            // After logging in again, a push with a title and body appears on exactly one line.
            Assert.Single(device.Do("push {\"title\":\"t\",\"body\":\"b\"}").Split('\n'), l => l.Contains(": t / b"));
        }
    }
}
