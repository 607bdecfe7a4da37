/*
 * Implements IAction as a fade-in that animates a view's opacity to fully opaque over a duration
 * fixed at construction.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class fadeIn : IAction
    {
        private uint _duration;

        public fadeIn(uint duration)
        {
            this._duration = duration;
        }

        /// <summary>
        /// The animation's task is returned, so callers can await it.
        /// </summary>
        public Task<bool> run(View view)
        {
            // Animates opacity to 1 over the given milliseconds.
            return view.FadeTo(1, this._duration);
        }
    }
}
