/*
 * Action that animates a view's Scale to a stored absolute factor over a stored millisecond
 * duration.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class scaleTo : IAction
    {
        private double _scale;
        private uint _duration;

        public scaleTo(double scale, uint duration)
        {
            this._scale = scale;
            this._duration = duration;
        }

        public Task<bool> run(View view)
        {
            // A factor of 1 restores the original size; 2 doubles it.
            return view.ScaleTo(this._scale, this._duration);
        }
    }
}
