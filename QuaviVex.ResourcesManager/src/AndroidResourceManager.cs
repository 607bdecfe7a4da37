/*
 * Launches Android content pickers and reads the picked content back through the activity's
 * content resolver. Each pick method starts a chooser with a request code from ResultConst and
 * stores a new TaskCompletionSource in a static slot on ActivityResultFunction. Building an
 * ActivityResultFunction subclass from the activity result completes that slot. The two helpers
 * then turn a returned URI string into a display name or into the full content bytes.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.App;
using Android.Provider;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuaviVex.ResourcesManager
{
    public class ActivityObject
    {
       /// <summary>
       /// Set from Forms.Context the first time the class is used. It can be reassigned, but a
       /// manager keeps the activity it captured when it was created.
       /// </summary>
       public static Activity Instance { get; set; } = (Activity) Forms.Context;
    }

    public class ResultConst
    {
        /// <summary>
        /// Codes 110 to 114 complete the string task and 115 completes the stream task. SwitchData
        /// checks cancelled string picks by this numeric range, so new string codes must stay
        /// inside 110–114.
        /// </summary>
        public const int CodePickAll = 110;
        public const int CodePickFile = 111;
        public const int CodePickImage = 112;
        public const int CodePickVideo = 113;
        public const int CodePickAudio = 114;
        public const int CodePickImageStream = 115;
    }

    public abstract class ActivityResultFunction
    {
        public int RequestCode { get; set; }
        public Result ResultCode { get; set; }
        public Intent Data { get; set; }
        /// <summary>
        /// These static sources are shared by every pick. Only one pick per result type can be
        /// pending, because starting another pick replaces the source that the next result
        /// completes.
        /// </summary>
        public static TaskCompletionSource<bool> ResultBool { get; set; }
        public static TaskCompletionSource<byte[]> ResultByte { get; set; }
        public static TaskCompletionSource<string> ResultString { get; set; }
        public static TaskCompletionSource<Stream> ResultStream { get; set; }

        public abstract void SwitchData();

        /// <summary>
        /// The fields are assigned before SwitchData runs, so the override can read them. The
        /// derived constructor body has not run yet at that point.
        /// </summary>
        public ActivityResultFunction(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
            SwitchData();
        }
    }

    public class AndroidResourceManager : IPick
    {
        private Activity MActivity = ActivityObject.Instance;

        public Task<string> PickImageAsync()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            // The source is created after the chooser is launched. The activity result arrives
            // asynchronously, so the source is in place before it is completed.
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select Image"), ResultConst.CodePickImage);
            ActivityResultFunction.ResultString = new TaskCompletionSource<string>();

            return ActivityResultFunction.ResultString.Task;
        }

        public Task<Stream> PickFileStreamAsync()
        {
            var intent = new Intent();
            intent.SetType("*/*");
            intent.SetAction(Intent.ActionGetContent);
            // The stream request code makes the result complete ResultStream with an opened input
            // stream instead of a URI string.
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select Image"), ResultConst.CodePickImageStream);
            ActivityResultFunction.ResultStream = new TaskCompletionSource<Stream>();

            return ActivityResultFunction.ResultStream.Task;
        }

        public Task<string> PickAllAsync()
        {
            var intent = new Intent();
            intent.SetType("*/*");
            intent.SetAction(Intent.ActionGetContent);
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select"), ResultConst.CodePickAll);
            ActivityResultFunction.ResultString = new TaskCompletionSource<string>();
            return ActivityResultFunction.ResultString.Task;
        }


        public Task<string> PickAudioAsync()
        {           
            var intent = new Intent();
            intent.SetType("audio/*");
            intent.SetAction(Intent.ActionGetContent);
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select Audio"), ResultConst.CodePickAudio);
            ActivityResultFunction.ResultString = new TaskCompletionSource<string>();
            return ActivityResultFunction.ResultString.Task;
        }

        public Task<string> PickVideoAsync()
        {
            var intent = new Intent();
            intent.SetType("video/*");
            intent.SetAction(Intent.ActionGetContent);
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select Video"), ResultConst.CodePickVideo);
            ActivityResultFunction.ResultString = new TaskCompletionSource<string>();

            return ActivityResultFunction.ResultString.Task;
        }

        public Task<string> PickFileAsync()
        {
            var intent = new Intent();
            intent.SetType("*/*");
            intent.SetAction(Intent.ActionGetContent);
            MActivity.StartActivityForResult(Intent.CreateChooser(intent, "Select File"), ResultConst.CodePickFile);
            ActivityResultFunction.ResultString = new TaskCompletionSource<string>();

            return ActivityResultFunction.ResultString.Task;
        }

        /// <summary>
        /// Queries the content resolver on a worker thread and returns the DisplayName column of
        /// the first row.
        /// </summary>
        public Task<string> GetFileNameFromUriAsync(string Uri)
        {
            return Task.Run(() =>
            {
                var result = "";

                var uri = Android.Net.Uri.Parse(Uri);

                using (var cursor = MActivity.ContentResolver.Query(uri, null, null, null, null))
                {
                    try
                    {
                        // A null cursor and a cursor with no rows both leave result as the empty
                        // string instead of throwing.
                        if (cursor != null && cursor.MoveToFirst())
                        {
                            result = cursor.GetString(cursor.GetColumnIndex(IOpenableColumns.DisplayName));
                        }
                    }
                    catch (System.Exception)
                    {
                        cursor.Close();
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Copies the whole content into memory. Any failure yields null instead of an exception: a
        /// bad URI, a failed open, or a null stream that makes CopyTo throw.
        /// </summary>
        public Task<byte[]> GetByteFromUriAsync(string Uri)
        {
            return Task.Run(() =>
            {
                try
                {
                    var uri = Android.Net.Uri.Parse(Uri);
                    using var msInput = MActivity.ContentResolver.OpenInputStream(uri);

                    var result = new MemoryStream();
                    msInput.CopyTo(result);

                    return result.ToArray();

                }
                catch
                {
                    return null;
                }
            });
        }
    }
}
