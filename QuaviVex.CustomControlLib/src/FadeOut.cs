/*
 * Implements IAction as a fade-out that animates a view's opacity to fully transparent over a
 * duration fixed at construction.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class fadeOut : IAction
    {
        private uint _duration;

        public fadeOut(uint duration)
        {
            this._duration = duration;
        }

        /// <summary>
        /// The view stays in the layout; only its opacity changes.
        /// </summary>
        public Task<bool> run(View view)
        {
            // Animates opacity to 0 over the given milliseconds.
            return view.FadeTo(0, this._duration);
        }
    }
}
