/*
 * Like jumpTo, but the view glides to the absolute position over the stored millisecond duration.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class moveTo : IAction
    {
        private Vec2 _position;
        private uint _duration;

        public moveTo(Vec2 position, uint duration)
        {
            this._position = position;
            this._duration = duration;
        }

        public Task<bool> run(View view)
        {
            // Offsets are taken from layout X, Y when run starts: target (0,0) from (30,40) gives
            // (-30,-40).
            var x = this._position.X - view.X;
            var y = this._position.Y - view.Y;
            return view.TranslateTo(x, y, this._duration);
        }
    }
}
