/*
 * Pause action: run leaves the view untouched and completes with true after the stored
 * milliseconds, holding a sequence before its next step.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class delay : IAction
    {
        private int _duration;

        public delay(int duration)
        {
            this._duration = duration;
        }

        public async Task<bool> run(View view)
        {
            await Task.Delay(_duration);
            return true;
        }
    }
}
