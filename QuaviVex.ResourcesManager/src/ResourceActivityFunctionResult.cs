/*
 * Turns an activity result into completion of the pending pick task. The base constructor runs
 * SwitchData immediately. SwitchData chooses ResultString or ResultStream by request code and
 * fills it with the result's URI string or an opened input stream.
 */
using Android.App;
using Android.Content;
using System.IO;

namespace QuaviVex.ResourcesManager
{
    public class ResourceActivityFunctionResult : ActivityResultFunction
    {
       public ResourceActivityFunctionResult(int requestCode, Result resultCode, Intent data) : base(requestCode, resultCode, data)
        {
        }

        /// <summary>
        /// Results marked Ok complete a task with the pick; a cancelled or failed pick completes it
        /// with null. Unknown request codes leave the pending task incomplete.
        /// </summary>
        public override void SwitchData()
        {
            if (ResultCode == Result.Ok)
            {
                switch (RequestCode)
                {
                    case ResultConst.CodePickAll:
                        // SetResult throws InvalidOperationException if the source was already
                        // completed, so each pending source may receive only one result.
                        ResultString.SetResult(ResultPath());
                        break;

                    case ResultConst.CodePickFile:
                        ResultString.SetResult(ResultPath());
                        break;

                    case ResultConst.CodePickImage:
                        ResultString.SetResult(ResultPath());
                        break;

                    case ResultConst.CodePickImageStream:
                        ResultStream.SetResult(ResultStreamByte());
                        break;

                    case ResultConst.CodePickVideo:
                        ResultString.SetResult(ResultPath());
                        break;

                    case ResultConst.CodePickAudio:
                        ResultString.SetResult(ResultPath());
                        break;
                }
            }
            else if (RequestCode == ResultConst.CodePickImageStream)
            {
                ResultStream.SetResult(null);
            }
            else if (RequestCode >= ResultConst.CodePickAll && RequestCode <= ResultConst.CodePickAudio)
            {
                ResultString.SetResult(null);
            }
        }

        /// <summary>
        /// Returns the picked URI as text. A missing intent makes the access throw, and the method
        /// returns null.
        /// </summary>
        public string ResultPath()
        {
            try
            {
                return Data.DataString;
            }
            catch (System.Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Opens the picked content and hands the open stream to whoever awaits ResultStream, and
        /// that caller must dispose it. Any failure, including a missing intent, gives null.
        /// </summary>
        public Stream ResultStreamByte()
        {
            try
            {
                var activity = ActivityObject.Instance;
                var uri = Data.Data ;
                var msInput = activity.ContentResolver.OpenInputStream(uri);
                return msInput;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
