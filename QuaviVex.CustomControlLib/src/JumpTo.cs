/*
 * Action that snaps a view to an absolute layout position with a zero-length translation.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class jumpTo : IAction
    {
        private Vec2 _position;

        public jumpTo(Vec2 position)
        {
            this._position = position;
        }

        public Task<bool> run(View view)
        {
            // Translation is relative to layout X, Y: target (100,50) from (20,10) gives (80,40).
            var x = this._position.X - view.X;
            var y = this._position.Y - view.Y;
            return view.TranslateTo(x, y, 0);
        }
    }
}
