/*
 * Passes the login page's inputs and results between bindings and the one LoginService it owns.
 * The inputs raise PropertyChanged through Set, and ProcessLogin signs in with them. After that
 * task completes, the error, error code, locked check and next page read what the service then
 * holds. Saving the login depends on service.Login having been set by a sign-in.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using tougou_core.Config;
using tougou_core.Services;

namespace tougou_core.ViewModels
{
    /// <summary>
    /// The login page: its inputs, the remember-ID checkbox and the outcome of the login.
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        readonly LoginService service = new LoginService();
        string userName;
        string password;
        bool currentCheckboxValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName { get => userName; set => Set(ref userName, value); }
        public string Password { get => password; set => Set(ref password, value); }
        public bool CurrentCheckboxValue { get => currentCheckboxValue; set => Set(ref currentCheckboxValue, value); }

        /// <summary>The checkbox value after a tap.</summary>
        public bool SetCheckboxValue => !CurrentCheckboxValue;

        public Task ProcessLogin()
        {
            return service.SignIn(UserName, Password);
        }

        public bool GetResultError()
        {
            return service.Error != null;
        }

        public ErrorMessage GetErrorMessage()
        {
            return service.Error;
        }

        public string GetErrorCode()
        {
            return service.ErrorCode;
        }

        public bool CheckLoginIDLocked()
        {
            // True only when the last sign-in left exactly this error code.
            return service.ErrorCode == AppSetting.ERROR_CODE_GO_FORGOT_PASS_SCREEN;
        }

        /// <summary>Removes the previous user's stored login.</summary>
        public void DeleteOldDataLogin()
        {
            service.DeleteLogin();
        }

        /// <summary>Stores the new login and its login ID.</summary>
        public void SaveNewDataLogin()
        {
            // Both calls read service.Login, so they belong after a sign-in that set it; the login
            // ID goes under the key username.
            service.Save(service.Login);
            service.Store("username", service.Login.UserName);
        }

        public void SaveDataLocalStorage(string key, string value)
        {
            service.Store(key, value);
        }

        public Type GetNextPage()
        {
            // Null while the service holds no login.
            return service.Login?.NextPage;
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even of an unchanged value; CallerMemberName
        /// supplies the calling property's name, such as UserName.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
