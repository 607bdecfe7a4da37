/*
 * Exposes push and app-information operations to shared code through IPushNotification. Most calls
 * return a DataResult whose StatusCode is Success, Error or Exception and whose Message explains
 * it, instead of throwing. All work goes through the application context captured when the object
 * is created. Init starts Firebase; topic subscription uses FirebaseMessaging, while channel
 * management and dismissing notifications go through NotificationManager. The token and the "url"
 * value are read from the private "NotificationLibs" preferences, the same file FCMService writes
 * the token into. DeleteRichURL removes the url, so a later GetRichURL reports Error.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Firebase.Messaging;
using Firebase;
using Xamarin.Forms;
using Android.Gms.Common;

namespace QuaviVex.PushNotificationLib
{
    public class PushNotification : IPushNotification
    {
        /// <summary>
        /// The application context outlives every activity, so keeping it in a field holds no
        /// screen in memory and works before any activity exists.
        /// </summary>
        Context _Context = Android.App.Application.Context;

        public void Init()
        {
            // Starts the default Firebase app from the stored context; FirebaseMessaging.Instance,
            // used by the topic methods, belongs to that default app.
            FirebaseApp.InitializeApp(_Context);
        }

        public DataResult<string> CreateTopic(string name)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                // SubscribeToTopic starts a background task that is not awaited here, so Success
                // means the request was issued, not that the subscription has completed.
                FirebaseMessaging.Instance.SubscribeToTopic(name);
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "Create topic successfully";
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            return rentData;
        }

        public DataResult<string> UnSubscribeTopic(string name)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                // As with subscribing, Success only reports that the unsubscribe request was
                // issued.
                FirebaseMessaging.Instance.UnsubscribeFromTopic(name);
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "Remove topic successfully";
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            return rentData;
        }

        public DataResult<string> IsPlayServicesAvailable()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(_Context);
                // Any code other than Success makes the result Error. If the user can resolve the
                // problem, for example by updating or enabling Play services, the library's own
                // text for that code is returned; otherwise a generic unsupported-device message
                // is returned.
                if (resultCode != ConnectionResult.Success)
                {
                    rentData.StatusCode = StatusCode.Error;
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    {
                        rentData.Message = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                    }
                    else
                    {
                        rentData.Message = "This device is not supported";
                    }
                }
                else
                {
                    rentData.StatusCode = StatusCode.Success;
                    rentData.Message = "Playservice is available";
                }
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            return rentData;
        }

        public DataResult<string> CreateNotificationChannel(string channelId, string name, string description)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                // Notification channels exist only from API 26, so older versions return Error
                // without touching NotificationManager.
                if (IsNotificationChannelAvailable())
                {
                    // Creating a channel with an id that already exists updates its name and
                    // description instead of adding a second channel.
                    NotificationChannel mChannel = new NotificationChannel(channelId, name, NotificationImportance.Default)
                    {
                        Description = description
                    };
                    NotificationManager notificationManager = (NotificationManager)_Context.GetSystemService(Android.Content.Context.NotificationService);
                    notificationManager.CreateNotificationChannel(mChannel);
                    rentData.StatusCode = StatusCode.Success;
                    rentData.Message = "Notification channel is created";
                }
                else
                {
                    rentData.StatusCode = StatusCode.Error;
                    rentData.Message = "This device does not support notification channel.";
                }
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            return rentData;
        }

        public DataResult<string> DeleteNotificationChannel(string channelId)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                if (IsNotificationChannelAvailable())
                {
                    // The channel is looked up by id only, so the same id passed to
                    // CreateNotificationChannel must be used here.
                    NotificationManager notificationManager = (NotificationManager)_Context.GetSystemService(Android.Content.Context.NotificationService);
                    notificationManager.DeleteNotificationChannel(channelId);
                    rentData.StatusCode = StatusCode.Success;
                    rentData.Message = "Notification channel is removed";
                }
                else
                {
                    rentData.StatusCode = StatusCode.Error;
                    rentData.Message = "This device does not support notification channel.";
                }
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            return rentData;
        }

        public DataResult<string> GetToken()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                ISharedPreferences prefs = _Context.GetSharedPreferences("NotificationLibs", FileCreationMode.Private);
                // If no token has been stored yet, GetString falls back to an empty string.
                // Success can therefore come back with empty Data, which callers should read as
                // "no token yet".
                if (prefs != null)
                {
                    rentData.StatusCode = StatusCode.Success;
                    rentData.Message = "";
                    rentData.Data = prefs.GetString("firebase_token", "");
                }
                else
                {
                    rentData.StatusCode = StatusCode.Error;
                    rentData.Message = "FirebaseToken not found";
                    rentData.Data = null;
                }
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }
            return rentData;
        }

        private bool IsNotificationChannelAvailable()
        {
            // BuildVersionCodes.O is API 26, the first version with notification channels; both
            // channel methods depend on this check.
            return (Build.VERSION.SdkInt >= BuildVersionCodes.O);
        }

        public DataResult<string> GetAppVersion()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                // Flag 0 asks for no extra package details. VersionName is the human-readable
                // version text from the manifest, for example "1.2.0".
                rentData.Data = _Context.PackageManager.GetPackageInfo(_Context.PackageName, 0).VersionName;
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }

            return rentData;
        }

        public DataResult<string> GetBuildNumber()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                // VersionCode is the integer build number from the manifest, returned as text, so
                // 42 becomes "42".
                rentData.Data = _Context.PackageManager.GetPackageInfo(_Context.PackageName, 0).VersionCode.ToString();
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }

            return rentData;
        }

        public DataResult<string> GetAppName()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                // LoadLabel resolves the manifest's application label, which may be a localized
                // resource, into display text.
                rentData.Data = _Context.ApplicationInfo.LoadLabel(_Context.PackageManager).ToString();
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }

            return rentData;
        }

        public DataResult<string> GetDeviceType()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                rentData.Data = "android";
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }

            return rentData;
        }

        public DataResult<string> GetRichURL()
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                ISharedPreferences prefs = _Context.GetSharedPreferences("NotificationLibs", FileCreationMode.Private);
                // An absent or empty "url" yields Error, so callers get Data only while a
                // non-empty value is stored.
                string url = prefs.GetString("url", "");
                if (prefs != null && !string.IsNullOrEmpty(url))
                {
                    rentData.StatusCode = StatusCode.Success;
                    rentData.Message = "";
                    rentData.Data = url;
                }
                else
                {
                    rentData.StatusCode = StatusCode.Error;
                    rentData.Message = "Not notification click";
                    rentData.Data = null;
                }
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }
            return rentData;
        }
        /// <summary>
        /// Removing "url" makes the next GetRichURL return Error, so a stored address is reported
        /// only until it is cleared here.
        /// </summary>
        public void DeleteRichURL()
        {
            ISharedPreferences prefs = _Context.GetSharedPreferences("NotificationLibs", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.Remove("url");
            editor.Apply();
        }

        /// <summary>
        /// CancelAll removes every notification this app has posted, including those shown by
        /// FCMService.
        /// </summary>
        public void CloseALL()
        {
            if (_Context != null)
            {
                var notificationManager = _Context.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;
                notificationManager.CancelAll();
            }
        }
    }
}
