/*
 * Receives Firebase Cloud Messaging callbacks and turns each one into a DataResult. It broadcasts
 * that result through Xamarin.Forms MessagingCenter, so shared code can react without touching
 * Android types. A new registration token is saved in the private "NotificationLibs" preferences
 * under "firebase_token", where PushNotification.GetToken reads it back. An incoming message is
 * copied into a MessageResult. When its data carries both "title" and "message", a local
 * notification is shown whose tap opens MainActivity, with an optional "url" extra. The deletion,
 * send-success and send-error callbacks each publish their own message constant with a status and
 * text.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Firebase.Messaging;
using Xamarin.Forms;

namespace QuaviVex.PushNotificationLib
{
    // Service
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT", "com.google.firebase.INSTANCE_ID_EVENT" })]
    [Service(Exported = false)]
    public class FCMService : FirebaseMessagingService
    {
        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            ISharedPreferences prefs = GetSharedPreferences("NotificationLibs", FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString("firebase_token", p0);
            // Apply updates the in-memory preferences at once and writes to disk in the
            // background, so a GetToken call right after this already sees the new token.
            editor.Apply();
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // The result is filled by whichever of the try or catch blocks runs, and the finally
            // block publishes it in both cases, so subscribers get one message per received push
            // even when copying the message failed.
            DataResult<MessageResult> rentData = new DataResult<MessageResult>();
            try
            {
                var data = new MessageResult
                {
                    CollapseKey = message.CollapseKey,
                    MessageId = message.MessageId,
                    MessageType = message.MessageType,
                    Notification = message.GetNotification(),
                    From = message.From,
                    To = message.To,
                    Data = message.Data,
                    SentTime = message.SentTime
                };
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                rentData.Data = data;
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }
            finally
            {
                // The notification is built from the raw message data, not from the copied result,
                // so it still appears when building MessageResult threw. A message with only one
                // of "title" or "message" shows nothing but is still published below.
                if (message.Data != null)
                {
                    if (message.Data.TryGetValue("title", out string title) && message.Data.TryGetValue("message", out string body))
                    {
                        Intent resultIntent = new Intent(this, typeof(tougou_core.Droid.MainActivity));
                        // Without a "url" key the intent carries no extra, so the activity opened
                        // by the tap receives no address.
                        if (message.Data.TryGetValue("url", out string url))
                        {
                            resultIntent.PutExtra("url", url);
                        }
                        tougou_core.Droid.Common.Helpers.DisplayNotification.Create(this, title, body, tougou_core.Droid.Resource.Mipmap.icon, resultIntent);
                    }
                }

                // The sender here is the constant string itself, while the other callbacks pass
                // this service, so a subscriber to this message must name string as the sender
                // type to receive it.
                MessagingCenter.Send(Const.FCM_MESSAGE_RECEIVED, Const.FCM_MESSAGE_RECEIVED, rentData);
            }
        }

        public override void OnDeletedMessages()
        {
            // Data stays unset here, so subscribers only get the status and, on failure, the
            // exception text.
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                base.OnDeletedMessages();
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            finally
            {
                MessagingCenter.Send(this, Const.FCM_MESSAGE_DELETED, rentData);
            }
        }

        public override void OnMessageSent(string msgId)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                base.OnMessageSent(msgId);
                rentData.StatusCode = StatusCode.Success;
                rentData.Message = "";
                rentData.Data = msgId;
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
            }
            finally
            {
                MessagingCenter.Send(this, Const.FCM_MESSAGE_SENT, rentData);
            }
        }

        public override void OnSendError(string msgId, Java.Lang.Exception exception)
        {
            DataResult<string> rentData = new DataResult<string>();
            try
            {
                base.OnSendError(msgId, exception);
                // A send failure is reported as StatusCode.Error with the Firebase exception's
                // text; StatusCode.Exception is used only when this handler itself throws.
                rentData.StatusCode = StatusCode.Error;
                rentData.Message = exception.Message;
                rentData.Data = null;
            }
            catch (Exception e)
            {
                rentData.StatusCode = StatusCode.Exception;
                rentData.Message = e.Message;
                rentData.Data = null;
            }
            finally
            {
                MessagingCenter.Send(this, Const.FCM_SEND_ERROR, rentData);
            }
        }
    }
}
