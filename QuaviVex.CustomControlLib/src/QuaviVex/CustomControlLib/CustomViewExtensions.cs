/*
 * Extension methods that give any View shortcuts to run actions, cancel its animations, and attach
 * or detach single- and double-tap handlers. The tap helpers find an existing TapGestureRecognizer
 * by its required tap count. Enabling skips when a match already exists, and disabling removes the
 * first match.
 */
namespace QuaviVex.CustomControlLib
{
    using Xamarin.Forms;
    using QuaviVex.CustomControlLib.Action;

    public static class CustomViewExtensions
    {
        /// <summary>
        /// Uses the same offset arithmetic as jumpTo, but the returned task is dropped.
        /// </summary>
        public static void JumpTo(this View view, double x, double y)
        {
            var _x = x - view.X;
            var _y = y - view.Y;
            view.TranslateTo(_x, _y, 0);
        }

        /// <summary>
        /// Starts run without awaiting it, so this returns once run first yields and its result is
        /// not observed.
        /// </summary>
        public static void RunAction(this View view, IAction action)
        {
            action.run(view);
        }

        public static void StopAllAction(this View view)
        {
            // Stops Xamarin.Forms animations on the view; a Task.Delay inside a delay action keeps
            // waiting.
            view.CancelAnimations();
        }

        public static void EnableTouch(this View view, System.EventHandler eventHandler)
        {
            foreach (var item in view.GestureRecognizers)
            {
                var recognizer = item as TapGestureRecognizer;
                if (recognizer != null &&
                    recognizer.NumberOfTapsRequired == 1)
                {
                    // A single-tap recognizer already exists, so the new handler is not attached.
                    return;
                }
            }

            var newRecognizer = new TapGestureRecognizer();
            newRecognizer.Tapped += (s, e) =>
            {
                eventHandler(s, e);
            };
            view.GestureRecognizers.Add(newRecognizer);
        }

        public static void DisableTouch(this View view)
        {
            foreach (var item in view.GestureRecognizers)
            {
                var recognizer = item as TapGestureRecognizer;
                if (recognizer != null &&
                    recognizer.NumberOfTapsRequired == 1)
                {
                    // Returning straight after Remove ends the loop before the enumerated
                    // collection is used again, and only the first match is removed.
                    view.GestureRecognizers.Remove(item);
                    return;
                }
            }
        }

        public static void EnableDoubleTap(this View view, System.EventHandler eventHandler)
        {
            foreach (var item in view.GestureRecognizers)
            {
                var recognizer = item as TapGestureRecognizer;
                if (recognizer != null &&
                    recognizer.NumberOfTapsRequired == 2)
                {
                    // A double-tap recognizer already exists, so eventHandler is ignored.
                    return;
                }
            }

            var newRecognizer = new TapGestureRecognizer();
            newRecognizer.NumberOfTapsRequired = 2;
            newRecognizer.Tapped += (s, e) =>
            {
                eventHandler(s, e);
            };
            view.GestureRecognizers.Add(newRecognizer);
        }

        public static void DisableDoubleTap(this View view)
        {
            foreach (var item in view.GestureRecognizers)
            {
                var recognizer = item as TapGestureRecognizer;
                if (recognizer != null &&
                    recognizer.NumberOfTapsRequired == 2)
                {
                    // Removes only the first double-tap recognizer, then stops before enumeration
                    // continues.
                    view.GestureRecognizers.Remove(item);
                    return;
                }
            }
        }
    }
}
