/*
 * Action that rotates a view to an absolute angle over a stored millisecond duration.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class rotateTo : IAction
    {
        private double _rotation;
        private uint _duration;

        public rotateTo(double rotation, uint duration)
        {
            this._rotation = rotation;
            this._duration = duration;
        }

        public Task<bool> run(View view)
        {
            // The angle is in degrees; a true result means the rotation was cancelled.
            return view.RotateTo(this._rotation, this._duration);
        }
    }
}
