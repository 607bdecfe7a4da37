/*
 * Restyles each CustomEntry on Android by giving its native text field the search_entry_border
 * drawable, a gray hint color and fixed padding. The OldElement check applies the style only when
 * the renderer first receives an element, not when an element is swapped. SetPadding takes raw
 * pixels in left, top, right, bottom order, so the padding does not scale with screen density.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using tougou_core.Common;
using tougou_core.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryAndroid))]
namespace tougou_core.Droid
{
    public class CustomEntryAndroid : EntryRenderer
    {
        public CustomEntryAndroid(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                Control.SetBackgroundResource(Resource.Drawable.search_entry_border);
                Control.SetHintTextColor(ColorStateList.ValueOf(Android.Graphics.Color.Gray));
                Control.SetPadding(43, 20, 108, 20);
            }
        }
    }
}
