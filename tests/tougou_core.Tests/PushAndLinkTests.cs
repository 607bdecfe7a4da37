/*
 * Device-level tests for push tokens and notifications, deep links, device registration, and
 * resources downloaded at start. They combine device commands such as token, push, open and sleep
 * with reads of preferences, data-directory files and backend state through Backend. Several tests
 * run devices one after another on the same directory to check what survives a restart.
 * DownloadedResourceTests first start a ServerProcess whose data the test edits, and attach the
 * device to it.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace tougou_core.Tests
{
    public class PushAndLinkTests : DeviceDataTest
    {
        [Fact]
        public void NewTokenIsRegisteredForThisDeviceAfterALogin()
        {
            using var device = new DeviceProcess(DataDir);
            // A token received before login is kept as new_firebase_token and in
            // NotificationLibs.json. After login it becomes firebase_token and is registered as
            // the installation's deviceToken.
            device.Do("token token-a");
            Assert.Equal("token-a", device.Preferences()["new_firebase_token"]);
            Assert.Contains("token-a", File.ReadAllText(Path.Combine(DataDir, "shared_prefs/NotificationLibs.json")));
            device.LogIn("ws001", "pass-ws001");
            Assert.Equal("token-a", device.Preferences()["firebase_token"]);
            Assert.Contains("token-a", Backend.PushTokens());
            Assert.Equal("token-a", (string)JsonNode.Parse(Backend.Installations(device))[0]["deviceToken"]);
        }

        [Fact]
        public void IncomingPushIsShownAndOpensItsAddress()
        {
            using var device = new DeviceProcess(DataDir);
            // A push arriving before login is still listed. Opening it writes its address to the
            // notification file, as the next assertion shows.
            device.Do("push {\"title\":\"t1\",\"message\":\"m1\",\"url\":\"https://service-a.example/mypage/early/\"}");
            Assert.Contains("notification 1: t1 / m1", device.Screen);
            device.Do("open 1");
            Assert.Contains("https://service-a.example/mypage/early/", File.ReadAllText(Path.Combine(DataDir, "shared_prefs/NotificationLibs.json")));
            device.LogIn("pw001", "pass-pw001");
            device.Do("push {\"title\":\"t2\",\"body\":\"b2\",\"url\":\"https://service-a.example/mypage/notice/\"}");
            // Notifications are numbered by arrival, and either "body" or "message" is shown as
            // the text. Opening number 1 removes it, so t3 becomes number 1 for the second open.
            var shown = device.Do("push {\"title\":\"t3\",\"message\":\"m3\",\"url\":\"https://service-a.example/mypage/fcm/\"}");
            Assert.Contains("notification 1: t2 / b2", shown);
            Assert.Contains("notification 2: t3 / m3", shown);
            Assert.Contains("web 200 https://service-a.example/mypage/notice/", device.Do("open 1"));
            Assert.Contains("web 200 https://service-a.example/mypage/fcm/", device.Do("open 1"));
            // An address outside the current site is not opened in the web view.
            device.Do("push {\"title\":\"t4\",\"message\":\"m4\",\"url\":\"https://elsewhere.example/x\"}");
            Assert.DoesNotContain("elsewhere.example", device.Do("open 1"));
        }

        [Fact]
        public void LinksOpenTheirMyPagePathOrTheTopPage()
        {
            using var device = new DeviceProcess(DataDir);
            device.LogIn("pw001", "pass-pw001");
            // A link whose path starts with /mypage opens that path on the current site with a
            // trailing slash; a link to another host opens the top page.
            Assert.Contains("web 200 https://service-a.example/mypage/abc/", device.Do("open welravex://service-host.example/mypage/abc"));
            Assert.Contains("web 200 https://service-a.example/mypage/top/index/", device.Do("open welravex://elsewhere.example/x"));
        }

        [Fact]
        public void DeviceIsRegisteredOnceAndUpdatedForAnotherId()
        {
            using (var device = new DeviceProcess(DataDir))
            {
                device.LogIn("pw001", "pass-pw001");
                // 8 × 24 × 60 = 11520, the number of minutes in eight days.
                device.Do("sleep " + 8 * 24 * 60);
            }
            string objectId;
            using (var again = new DeviceProcess(DataDir))
            {
                // After a restart exactly one installation exists, carrying this login's external
                // ID and the app's package name.
                var records = JsonNode.Parse(Backend.Installations(again)).AsArray();
                Assert.Single(records);
                objectId = (string)records[0]["objectId"];
                Assert.Equal("EXT-PW-001", (string)records[0]["external_unique_id"]);
                Assert.Equal("com.example.tougoucore", (string)records[0]["packageName"]);
                // Logging in with another ID updates that same record (same objectId) instead of
                // adding a second.
                again.LogIn("lc001", "pass-lc001");
                records = JsonNode.Parse(Backend.Installations(again)).AsArray();
                Assert.Single(records);
                Assert.Equal(objectId, (string)records[0]["objectId"]);
                Assert.Equal("EXT-LC-001", (string)records[0]["external_unique_id"]);
            }
            // A third start goes straight to the main page, and the record still has the same
            // objectId.
            using var third = new DeviceProcess(DataDir);
            Assert.Contains("== MasterPage", third.Screen);
            Assert.Equal(objectId, (string)JsonNode.Parse(Backend.Installations(third)).AsArray().Single()["objectId"]);
        }
    }

    public class DownloadedResourceTests : DeviceDataTest
    {
        [Fact]
        public void NewerVersionsDownloadTheLogosAndTheTexts()
        {
            // The server lists foru.png at version 1, and the device downloads it to Documents at
            // start; after login the header shows the default logo.
            using (var server = new ServerProcess(data => data["logos"] = new JsonObject { ["foru.png"] = 1 }))
            using (var device = new DeviceProcess(DataDir, server))
            {
                Assert.True(File.Exists(Path.Combine(DataDir, "Documents/foru.png")));
                Assert.Contains("welravex_default_header_logo.png", device.LogIn("pw001", "pass-pw001"));
            }
            using (var server = new ServerProcess(data =>
            {
                // Raising both versions to 2, adding welravex.png at 2 and changing one text makes
                // the next start download the image, store version_resource 2 and show the new
                // text.
                data["pageConfig"] = new JsonObject { ["VersionResource"] = "2", ["VersionImage"] = "2" };
                data["logos"]["welravex.png"] = 2;
                data["languageTexts"]["アプリを終了しますか？"] = "終了しますか？（新しい文言）";
            }))
            using (var device = new DeviceProcess(DataDir, server))
            {
                Assert.True(File.Exists(Path.Combine(DataDir, "Documents/welravex.png")));
                Assert.Equal("2", device.Preferences()["version_resource"]);
                Assert.Contains("終了しますか？（新しい文言）", device.Do("back"));
            }
            // Started without the server, the device still lists the downloaded welravex.png at
            // version 2.
            using var restarted = new DeviceProcess(DataDir);
            Assert.Contains("[2] welravex.png", restarted.Screen);
        }

        [Fact]
        public void ImagesThatFailedToDownloadAreFetchedAtTheNextStart()
        {
            using (var server = new ServerProcess(data =>
            {
                // With VersionImage 2, a logo listed at version 3 is expected not to be fetched
                // while welravex.png is.
                data["pageConfig"]["VersionImage"] = "2";
                data["logos"]["foru.png"] = 3;
            }))
            using (new DeviceProcess(DataDir, server))
            {
                Assert.True(File.Exists(Path.Combine(DataDir, "Documents/welravex.png")));
                Assert.False(File.Exists(Path.Combine(DataDir, "Documents/foru.png")));
            }
            using (var server = new ServerProcess(data =>
            {
                data["pageConfig"]["VersionImage"] = "2";
                // With foru.png at version 2, the next start fetches the image it missed and
                // records curr_image_version 2.
                data["logos"]["foru.png"] = 2;
            }))
            using (var device = new DeviceProcess(DataDir, server))
            {
                Assert.True(File.Exists(Path.Combine(DataDir, "Documents/foru.png")));
                Assert.Equal("2", device.Preferences()["curr_image_version"]);
            }
        }
    }
}
