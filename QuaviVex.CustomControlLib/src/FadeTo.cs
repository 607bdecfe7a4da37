/*
 * Animates a view's opacity to a stored target over a stored millisecond duration.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class fadeTo : IAction
    {
        private double _opacity;
        private uint _duration;

        public fadeTo(double opacity, uint duration)
        {
            this._opacity = opacity;
            this._duration = duration;
        }

        public Task<bool> run(View view)
        {
            // Passes on the Xamarin.Forms task, whose result is true if the fade was cancelled.
            return view.FadeTo(this._opacity, this._duration);
        }
    }
}
