/*
 * Each method switches the app to one service domain: it upserts the domain code into local
 * storage under the key "domain", then overwrites the shared AppSetting.Config fields with that
 * domain's URLs. The four methods differ only in the stored code and the URL values. MenuViewModel
 * later reads Config.domain to choose its auth headers and Config.Api.menuUrl as its endpoint, so
 * a switch should finish before the menu is fetched. AppSetting.Config and its Api member must
 * already be non-null or these assignments throw NullReferenceException.
 */
using QuaviVex.LocalStorageLib;
using tougou_core.Configuration;

namespace tougou_core.Common.Services
{
    public static class DomainService
    {
        public static void SwitchDomainWS()
        {
            var local = new LocalStorage();
            var item = new Data()
            {
                Key = "domain",
                Value = "WS"
            };

            // A nonzero ErrorCode after Load is taken to mean no stored entry, so Add creates it;
            // otherwise Update replaces the stored value.
            local.Load(key: "domain");
            if (local.ErrorCode != 0)
            {
                local.Add(item);
            }
            else
            {
                local.Update(item);
            }

            // These static assignments take effect for every later reader at once; nothing here
            // keeps the previous values.
            AppSetting.Config.domain = "WS";
            AppSetting.Config.baseUrl = "https://service-b.example";
            AppSetting.Config.rootUrl = "service-b.example/mypage";
            AppSetting.Config.topPageUrl = "/mypage/top/index/";
            // WS keeps the menu API on service-a even though its baseUrl is service-b.
            AppSetting.Config.Api.menuUrl = "https://service-a.example/mypage/api_server/get_app_menu";
            AppSetting.Config.baseTopPageUrl = "/mypage/top";
        }

        public static void SwitchDomainPW()
        {
            var local = new LocalStorage();
            var item = new Data()
            {
                Key = "domain",
                Value = "PW"
            };

            local.Load(key: "domain");
            if (local.ErrorCode != 0)
            {
                local.Add(item);
            }
            else
            {
                local.Update(item);
            }

            AppSetting.Config.domain = "PW";
            AppSetting.Config.baseUrl = "https://service-a.example";
            AppSetting.Config.rootUrl = "service-a.example/mypage";
            AppSetting.Config.topPageUrl = "/mypage/top/index/";
            AppSetting.Config.Api.menuUrl = "https://service-a.example/mypage/api_server/get_app_menu";
            AppSetting.Config.baseTopPageUrl = "/mypage/top";
        }

        public static void SwitchDomainForU()
        {
            var local = new LocalStorage();
            var item = new Data()
            {
                Key = "domain",
                Value = "ForU"
            };

            local.Load(key: "domain");
            if (local.ErrorCode != 0)
            {
                local.Add(item);
            }
            else
            {
                local.Update(item);
            }

            AppSetting.Config.domain = "ForU";
            AppSetting.Config.baseUrl = "https://service-c.example";
            AppSetting.Config.rootUrl = "service-c.example/mypage";
            // ForU's top page path has no trailing slash and is reused as baseTopPageUrl, and its
            // menu API sits on its own host rather than service-a.
            AppSetting.Config.topPageUrl = "/mypage/home/index";
            AppSetting.Config.Api.menuUrl = "https://service-c.example/foruAuthApi/api/AllowedMenu";
            AppSetting.Config.baseTopPageUrl = "/mypage/home/index";
        }

        public static void SwitchDomainLC()
        {
            var local = new LocalStorage();
            var item = new Data()
            {
                Key = "domain",
                Value = "LC"
            };

            local.Load(key: "domain");
            if (local.ErrorCode != 0)
            {
                local.Add(item);
            }
            else
            {
                local.Update(item);
            }

            AppSetting.Config.domain = "LC";
            // LC differs from PW only in the lc. subdomain of baseUrl and rootUrl.
            AppSetting.Config.baseUrl = "https://lc.service-a.example";
            AppSetting.Config.rootUrl = "lc.service-a.example/mypage";
            AppSetting.Config.topPageUrl = "/mypage/top/index/";
            AppSetting.Config.Api.menuUrl = "https://service-a.example/mypage/api_server/get_app_menu";
            AppSetting.Config.baseTopPageUrl = "/mypage/top";
        }
    }
}
