/*
 * Loads the app menu and turns it into display rows. MergeDataMenu and MergeDataMenuForU post to
 * the configured menu API through GetDataServerAsync, parse one of two JSON shapes, cache the raw
 * JSON through SaveDataLocal, and on any exception fall back to the cached copy via GetDataLocal.
 * ConvertMenu then flattens the returned tree into MenuItems with depth-based styling. Outcomes
 * are reported through Message, MenuCode and the static DataReturn as side effects, so callers
 * read them after the merge call returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using QuaviVex.LocalStorageLib;
using QuaviVex.RestServiceApi;
using QuaviVex.RestServiceApi.Result;
using QuaviVex.SystemManager;
using Newtonsoft.Json;
using tougou_core.Common.Constants;
using tougou_core.Common.Helpers;
using tougou_core.Configuration;
using Xamarin.Forms;
using static tougou_core.Config.AppSetting;

namespace tougou_core.Models
{
    public class MenuViewModel
    {
        /// <summary>
        /// Static, so every instance shares it, and nothing here clears it; a value set by an
        /// earlier failure stays visible after a later successful load.
        /// </summary>
        public static ReturnValue DataReturn;
        LocalStorage local;
        SystemManager systemManager;

        /// <summary>メッセージ</summary>
        public string Message { get; set; }

        /// <summary>メニュー情報のエラーコード</summary>
        public MenuErrorCode MenuCode { get; set; }

        public MenuViewModel()
        {
            local = new LocalStorage();
            systemManager = new SystemManager();
        }

        /// <summary>
        /// ForU selects the shape whose returnValue is the item list itself; otherwise the list
        /// sits at returnValue.menuData. Both shapes share one cache key, so a cache written in the
        /// other shape fails to deserialize and yields null with MenuCode Exeception.
        /// </summary>
        List<MenuItemObject> GetDataLocal(bool ForU = false)
        {
            local.Load(MENU_JSON_DATA);
            if (local.ErrorCode != 0)
            {
                // Message receives the storage key name here, not an error text.
                MenuCode = MenuErrorCode.LocalError;
                Message = MENU_JSON_DATA;
                return null;
            }
            else
            {
                try
                {
                    // A null Result or Value, or JSON that parses to null, throws here or on the
                    // returnValue access and is handled by the catch below.
                    string jsonData = local.Result.Value.ToString();

                    if(ForU){
                        return JsonConvert.DeserializeObject<MenuObject<List<MenuItemObject>>>(jsonData).returnValue;

                    } else {
                        return JsonConvert.DeserializeObject<MenuObject<ReturnValue>>(jsonData).returnValue.menuData;

                    }
                }
                catch(Exception e)
                {
                    Message = e.Message;
                    MenuCode = MenuErrorCode.Exeception;
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs the request on a thread-pool thread and returns the raw body, or an empty string
        /// when offline or when the call reports errors; the offline path leaves MenuCode and
        /// Message untouched.
        /// </summary>
        Task<string> GetDataServerAsync()
        {
            return Task.Run(() =>
            {
                if(AppConst.IsNetworkConnected)
                {
                    // An empty parsed collection whose ToString yields a URL-encoded form body,
                    // here device=<device code>.
                    NameValueCollection pairs = HttpUtility.ParseQueryString(string.Empty);
                    pairs["device"] = systemManager.DeviceCode;

                    RestService rest = new RestService();
                    rest.Url = Configuration.AppSetting.Config.Api.menuUrl;
                    rest.AddHeader("User-Agent", systemManager.UserAgent + " Mobile lorsazo_app");
                    rest.Body = pairs.ToString();
                    rest.Method = "Post";
                    rest.Timeout = 10.0;
                    // PW, WS and LC send Basic credentials plus the certificate in a jwtoken
                    // header; any other domain value, ForU or null included, sends the certificate
                    // as a Bearer token.
                    if(Configuration.AppSetting.Config.domain == "PW" || Configuration.AppSetting.Config.domain == "WS" || Configuration.AppSetting.Config.domain == "LC")
                    {
                        rest.AddHeader("Authorization", HEADER_AUTHORIZATION_VALUE);
                        rest.AddHeader("jwtoken", AppConst.CERTIFICATE_KEY_VALUE);
                    }
                    else
                    {
                        rest.AddHeader("Authorization", "Bearer " + AppConst.CERTIFICATE_KEY_VALUE);
                    }

                    DataResult<string> result = rest.Run().Result;
                    if (result.HasErrors)
                    {
                        string msg = "";
                        // Joins every error's exception message with a trailing space and newline;
                        // MenuCode becomes ApiError only when at least one error exists.
                        foreach (ErrorDescriber errorDescriber in result.Errors)
                        {
                            msg += errorDescriber.Exception.Message + " \n";
                            MenuCode = MenuErrorCode.ApiError;
                        }
                        Message = msg;

                        // An empty body deserializes to null in the callers, whose result access
                        // then throws, so both the offline and error paths end in the cached-menu
                        // fallback, which overwrites this Message and MenuCode.
                        return string.Empty;
                    }
                    else
                    {
                        return result.Target;
                    }
                }
                else
                {
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// Fetches the ForU-shaped menu, whose result is "OK", "NG" or "ERROR"; the calling thread
        /// blocks on the server task.
        /// </summary>
        public List<MenuItemObject> MergeDataMenuForU()
        {
            string jsonData = "";
            try
            {
                List<MenuItemObject> menuData = null;

                jsonData = GetDataServerAsync().Result;
                MenuObject<List<MenuItemObject>> model = JsonConvert.DeserializeObject<MenuObject<List<MenuItemObject>>>(jsonData);

                // Any result other than the three listed returns null without setting DataReturn
                // or caching.
                switch(model.result) {
                    case "OK":
                        menuData = model.returnValue;
                        SaveDataLocal(jsonData);
                    break;

                    // Failures return null and set DataReturn to fixed title and detail strings
                    // rather than server text.
                    case "NG":
                    case "ERROR":
                        DataReturn = new ReturnValue()
                        {
                            title = "menuTitle_00001",
                            detail = "menuDetail_00001",
                            menuData = null,
                        };
                        break;
                }

                return menuData;
            }
            catch (Exception e)
            {
                Message = e.Message;
                MenuCode = MenuErrorCode.Exeception;

                // Falls back to the cache in the ForU shape; any failure inside GetDataLocal
                // overwrites the Message and MenuCode set just above.
                var deviceMenu = GetDataLocal(ForU:true);

                if (deviceMenu == null)
                {
                    DataReturn = new ReturnValue()
                    {
                        title = "Notification",
                        detail = "Data menu local not exists",
                        menuData = null,
                    };
                    return null;
                }
                else
                {
                    return deviceMenu;
                }
            }
        }

        /// <summary>
        /// Same flow as MergeDataMenuForU for the other domains, where result "1" carries the list
        /// in returnValue.menuData.
        /// </summary>
        public List<MenuItemObject> MergeDataMenu()
        {
            string jsonData = "";
            try
            {
                List<MenuItemObject> menuData = null;

                jsonData = GetDataServerAsync().Result;
                MenuObject<ReturnValue> model = JsonConvert.DeserializeObject<MenuObject<ReturnValue>>(jsonData);

                switch (model.result)
                {
                    case "1":
                        menuData = model.returnValue.menuData;
                        SaveDataLocal(jsonData);
                        break;

                    // Results 2 and 3 pass the server's own title and detail to DataReturn and
                    // return null.
                    case "2":
                    case "3":
                        DataReturn = model.returnValue;
                        break;
                }

                return menuData;
            }
            catch (Exception e)
            {
                Message = e.Message;
                MenuCode = MenuErrorCode.Exeception;

                var deviceMenu = GetDataLocal();

                if (deviceMenu == null)
                {
                    DataReturn = new ReturnValue()
                    {
                        title = "Notification",
                        detail = "Data menu local not exists",
                        menuData = null,
                    };
                    return null;
                }
                else
                {
                    return deviceMenu;
                }
            }
        }

        /// <summary>
        /// Upserts the raw JSON on a task nobody awaits, so the caller returns before the write
        /// finishes and any exception in it goes unobserved.
        /// </summary>
        void SaveDataLocal(string jsonData)
        {
            Task.Run(() =>
            {
                QuaviVex.LocalStorageLib.Data item = new QuaviVex.LocalStorageLib.Data();
                item.Key = MENU_JSON_DATA;
                item.Value = jsonData;

                local.Load(MENU_JSON_DATA);
                if (local.ErrorCode != 0)
                {
                    local.Add(item);
                }
                else
                {
                    local.Update(item);
                }
            });
        }

        /// <summary>
        /// Appends items depth-first in pre-order to menuItems and returns that same list, or null
        /// when data is null. Pass 0 for the top level: child is incremented before use. Example:
        /// item A with child B, called with 0, adds A (Child 1, light blue, size 20, no icon) then
        /// B (Child 2, white, size 18, icon shown).
        /// </summary>
        public List<MenuItems> ConvertMenu(List<MenuItems> menuItems, List<MenuItemObject> data, int child)
        {
            if (data != null)
            {
                string icon = IMAGE_ARROW;

                child++;
                foreach (var item in data)
                {
                    // A null item is skipped together with its whole subtree.
                    if (item != null)
                    {
                        bool showIcon = true;
                        int fontSize = 18;
                        int iconHeight = 25;
                        Thickness paddingIcon = new Thickness(5, 10, 0, 0);
                        Thickness paddingTitle = Device.RuntimePlatform == "iOS" ? new Thickness(0, 12, 0, 5) : new Thickness(0, 10, 0, 5);
                        Color backGround = Color.White;

                        if (child == 1)
                        {
                            showIcon = false;
                            backGround = Color.LightBlue;
                            fontSize = 20;
                            iconHeight = 33;
                            paddingTitle = new Thickness(10, 8, 0, 5);
                        }

                        string title = "";
                        if ((item.title != null))
                        {
                            // Title, url and action all go through LanguageHelper.GetString; a
                            // null source becomes an empty string instead.
                            title = LanguageHelper.GetString(item.title, true);
                        }

                        string url = "";
                        if ((item.url != null))
                        {
                            url = LanguageHelper.GetString(item.url, true);
                        }

                        string action = "";
                        if ((item.action != null))
                        {
                            action = LanguageHelper.GetString(item.action, true);
                        }

                        menuItems.Add(new MenuItems()
                        {
                            Key = item.key ?? "",
                            Title = title,
                            PaddingTitle = paddingTitle,
                            FontSize = fontSize,
                            Icon = getUnicode(icon),
                            IconHeight = iconHeight,
                            PaddingIcon = paddingIcon,
                            Url = url,
                            Action = action,
                            Child = child,
                            ShowIcon = showIcon,
                            BackGround = backGround,
                            ShowVersion = false,
                            TextColor = TextColor,
                            Script = item.script ?? ""
                        });

                        // The return value is ignored because the recursion appends to the same
                        // list; a leaf's null items just returns null.
                        ConvertMenu(menuItems, item.items, child);
                    }
                }
                return menuItems;
            } else
              return null;
        }

        /// <summary>
        /// Maps a four-hex-digit code string to its single character; any unlisted code, null
        /// included, keeps the default. ConvertMenu always passes IMAGE_ARROW, "f138".
        /// </summary>
        string getUnicode(string code)
        {
            string unicodeFa = "\uf059";

            switch (code)
            {
                case "f015":
                    unicodeFa = IMAGE_HOME;
                    break;
                case "f0ec":
                    unicodeFa = "\uF0EC";
                    break;
                case "f08b":
                    unicodeFa = "\uF08B";
                    break;
                case "f138":
                    unicodeFa = "\uF138";
                    break;
                case "f054":
                    unicodeFa = "\uF054";
                    break;
            }
            return unicodeFa;
        }
    }
}
