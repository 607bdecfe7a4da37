/*
 * Tests the REST client and the resource downloaders against the test server. A request reports
 * failures through HasErrors and Errors instead of throwing, and Run<T> turns the JSON body into
 * T. The resource tests import a language XML into a text table and an image into a directory, and
 * check that a failed download keeps what was already there.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaviVex.ResourcesManager;
using QuaviVex.RestServiceApi;
using Xunit;

namespace tougou_core.Tests
{
    /// <summary>Runs against the backend stand-in (stubs/with-server.sh).</summary>
    public class RestServiceTests
    {
        [Fact]
        public async Task FormPostCarriesHeadersAndBodyAndDeserializes()
        {
            // Basic authorization from base64 of "user:password". The method is written "Post"
            // here and "POST" below, and both reach the server.
            var login = await new RestService
            {
                Url = "https://service-a.example/mypage/api_server/login",
                Method = "Post",
                Body = "username=pw001&password=pass-pw001",
                BodyType = "application/x-www-form-urlencoded",
                Timeout = 10,
            }.AddHeader("Authorization", "Basic " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("YOUR_BASIC_AUTH_USER:YOUR_BASIC_AUTH_PASSWORD"))).Run<JObject>();
            Assert.False(login.HasErrors);
            // A successful login answers result "0" and, for this ID, brand_code "PW".
            Assert.Equal("0", (string)login.Target["result"]);
            Assert.Equal("PW", (string)login.Target["returnValue"]["brand_code"]);

            // Without an Authorization header the server answers 401; StatusCode is read from the
            // service object, and Target holds the raw body text.
            var unauthorized = new RestService { Url = "https://service-a.example/mypage/api_server/login", Method = "POST", Body = "username=pw001" };
            var refused = await unauthorized.Run();
            Assert.True(refused.HasErrors);
            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
            Assert.Contains("unauthorized", refused.Target);
        }

        [Fact]
        public async Task FailuresLandInErrorsAndAreNotThrown()
        {
            // Three failures, each expected only in HasErrors: a missing path, a host under the
            // reserved .invalid domain (which never resolves, so the exception is kept), and a
            // body that is XML, not JSON, read as JObject.
            var missing = await new RestService { Url = "https://app.example/nothing-here" }.Run();
            Assert.True(missing.HasErrors);
            var unreachable = await new RestService { Url = "https://unreachable.invalid/", Timeout = 5 }.Run();
            Assert.True(unreachable.HasErrors);
            Assert.NotNull(unreachable.Errors[0].Exception);
            var notJson = await new RestService { Url = "https://app.example/public/api_lang/jp/resource_language.xml" }.Run<JObject>();
            Assert.True(notJson.HasErrors);
        }
    }

    public class ResourceDownloadTests : DeviceDataTest
    {
        [Fact]
        public async Task LanguageTextsAreImported()
        {
            var texts = new XResourceText(null);
            await texts.ImportPath("https://app.example/public/api_lang/jp/resource_language.xml", false);
            Assert.Equal("ホーム", texts.GetAll()["menu_home"]);
            // A failed import leaves the texts loaded before it in place.
            await texts.ImportPath("https://app.example/missing.xml", false);
            Assert.Equal("ホーム", texts.GetAll()["menu_home"]);
        }

        [Fact]
        public async Task ImageIsStoredThenFoundByName()
        {
            // Images are written under this directory, named by their key.
            var images = new XResourceImage { Path = DataDir };
            Assert.False(images.CheckKey("foru.png"));
            // A successful download returns true, and the key is then found at DataDir plus the
            // key.
            Assert.True(await images.UpdateByPath("foru.png", "https://water-service.example/public/mypage/img/header/1/header_logo_foru.png", true));
            Assert.True(images.CheckKey("foru.png"));
            Assert.Equal(Path.Combine(DataDir, "foru.png"), ((Xamarin.Forms.FileImageSource)images.LoadByPath("foru.png")).File);
            // A logo the server does not have returns false and stores nothing under its key.
            Assert.False(await images.UpdateByPath("other.png", "https://water-service.example/public/mypage/img/header/1/header_logo_other.png", true));
            Assert.False(images.CheckKey("other.png"));
        }
    }
}
