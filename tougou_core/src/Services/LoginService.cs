using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaviVex.LocalStorageLib;
using QuaviVex.SystemManager;
using tougou_core.Common.Constants;
using tougou_core.Common.Security;
using tougou_core.Common.Services;
using tougou_core.Config;
using tougou_core.Models.APIsResponse;
using tougou_core.Models.Login;
using tougou_core.ViewModels;
using tougou_core.Views;

namespace tougou_core.Services
{
    /// <summary>
    /// Signs in at the backend and keeps the login on the device; a stored login is signed in again
    /// at start and on resume.
    /// </summary>
    public class LoginService
    {
        /// <summary>The external unique id of the last login, which the main page registers at NCMB.</summary>
        public static string ExternalUniqueID { get; set; }

        LocalStorage local = new LocalStorage();
        string encryptedUserName;
        string encryptedPassword;
        Type nextPage;

        public LoginModel Login { get; private set; }
        public string ErrorCode { get; private set; }
        public ErrorMessage Error { get; private set; }

        /// <summary>
        /// Reads the stored credentials, and at start switches to the stored domain.
        /// </summary>
        public void LoadLocalData(bool isResumeApp)
        {
            encryptedUserName = Load(AppConst.ENCRYPTED_USER_NAME_LOGIN);
            encryptedPassword = Load(AppConst.ENCRYPTED_PASSWORD_LOGIN);
            if (!isResumeApp)
            {
                SwitchDomain(Load("domain"));
            }
        }

        /// <summary>
        /// Signs in again with the stored credentials and stores the renewed login; when that
        /// fails, the stored login is removed and there is no next page.
        /// </summary>
        public async Task AutoLogin()
        {
            nextPage = null;
            if (encryptedUserName == null || encryptedPassword == null)
            {
                return;
            }
            await SignIn(AESEncrypt.Decrypt(encryptedUserName, AppSetting.KEY_AES_CREDENTIALS),
                AESEncrypt.Decrypt(encryptedPassword, AppSetting.KEY_AES_CREDENTIALS));
            if (Error != null)
            {
                // A refusal ends the stored login; a network failure keeps it for the next try.
                if (ErrorCode != "")
                {
                    DeleteLogin();
                }
                return;
            }
            Save(Login);
            // A stored false means the contract is still to be chosen.
            nextPage = Load(AppConst.TOS_SETDEAL_KEY) == false.ToString() ? typeof(PagingPage) : typeof(MasterPage);
        }

        public Type GetNextPage()
        {
            return nextPage;
        }

        /// <summary>
        /// Signs in and fetches the user's information. On success Login holds the result and the
        /// domain is switched to the user's brand; otherwise Error and ErrorCode tell why.
        /// </summary>
        public async Task SignIn(string userName, string password)
        {
            Login = null;
            Error = null;
            var form = ApiRequest.Form();
            form["username"] = userName ?? "";
            form["password"] = password ?? "";
            form["device"] = new SystemManager().DeviceCode;
            var login = await ApiRequest.Create(Configuration.AppSetting.Config.Api.loginUrl, form).Run();
            if (login.HasErrors)
            {
                Fail("", ApiRequest.NETWORK_ERROR);
                return;
            }
            var pw = JsonConvert.DeserializeObject<APIResponse<PWLoginApiResponse>>(login.Target);
            var forU = JsonConvert.DeserializeObject<APIResponse<ForULoginApiResponse>>(login.Target);
            if (pw.Result != AppSetting.ERROR_CODE_SUCCESS)
            {
                Fail(pw.Result, pw.ReturnValue?.Message ?? forU.ReturnValue?.Detail);
                return;
            }
            SwitchDomain(pw.ReturnValue.BrandCode);
            AppConst.CERTIFICATE_KEY_VALUE = pw.ReturnValue.Certificate ?? forU.ReturnValue.Token;

            var info = await ApiRequest.Create(Configuration.AppSetting.Config.Api.getUserInfoUrl, ApiRequest.Form()).Run<APIResponse<UserInforData>>();
            if (info.HasErrors || info.Target.Result != AppSetting.ERROR_CODE_SUCCESS)
            {
                Fail(info.Target?.Result ?? "", info.HasErrors ? ApiRequest.NETWORK_ERROR : info.Target.ReturnValue?.Message);
                return;
            }
            ExternalUniqueID = info.Target.ReturnValue.ExternalUniqueID;
            Login = new LoginModel
            {
                UserName = userName,
                EncryptedUserName = AESEncrypt.Encrypt(userName, AppSetting.KEY_AES_CREDENTIALS),
                EncryptedPassword = AESEncrypt.Encrypt(password, AppSetting.KEY_AES_CREDENTIALS),
                Certificate = AppConst.CERTIFICATE_KEY_VALUE,
                ExternalUniqueID = ExternalUniqueID,
                BrandCode = pw.ReturnValue.BrandCode,
                DealCount = forU.ReturnValue.DealCount,
                NumberDateRelogin = info.Target.ReturnValue.NumberDateRelogin,
                UserSystem = info.Target.ReturnValue.BrandType,
                // A ForU user with several contracts chooses one first.
                NextPage = pw.ReturnValue.BrandCode == "ForU" && forU.ReturnValue.DealCount > 1 ? typeof(PagingPage) : typeof(MasterPage)
            };
        }

        /// <summary>
        /// Stores the login: the token, the encrypted credentials, the day limit, the user system and
        /// the deal count.
        /// </summary>
        public void Save(LoginModel login)
        {
            Store(AppConst.STORAGE_TOKEN_KEY, login.Certificate);
            Store(AppConst.ENCRYPTED_USER_NAME_LOGIN, login.EncryptedUserName);
            Store(AppConst.ENCRYPTED_PASSWORD_LOGIN, login.EncryptedPassword);
            Store(AppConst.OVER_TIME_LATE, login.NumberDateRelogin.ToString());
            Store(AppConst.STORAGE_USER_SISTEM_KEY, login.UserSystem);
            Store("deal_count", login.DealCount.ToString());
        }

        public void DeleteLogin()
        {
            foreach (var key in new[] { AppConst.STORAGE_TOKEN_KEY, AppConst.ENCRYPTED_USER_NAME_LOGIN, AppConst.ENCRYPTED_PASSWORD_LOGIN,
                AppConst.OVER_TIME_LATE, AppConst.STORAGE_USER_SISTEM_KEY, "deal_count", AppConst.TOS_SETDEAL_KEY, "contractno", AppSetting.MENU_JSON_DATA })
            {
                local.Delete(key);
            }
        }

        public void Store(string key, string value)
        {
            var data = new Data { Key = key, Value = value };
            local.Add(data);
            if (local.ErrorCode != 0)
            {
                local.Update(data);
            }
        }

        string Load(string key)
        {
            local.Load(key);
            return local.ErrorCode == 0 ? local.Result.Value : null;
        }

        void Fail(string code, string message)
        {
            ErrorCode = code;
            Error = new ErrorMessage { Message = message ?? "" };
        }

        static void SwitchDomain(string brand)
        {
            switch (brand)
            {
                case "PW": DomainService.SwitchDomainPW(); break;
                case "WS": DomainService.SwitchDomainWS(); break;
                case "ForU": DomainService.SwitchDomainForU(); break;
                case "LC": DomainService.SwitchDomainLC(); break;
            }
        }
    }
}
