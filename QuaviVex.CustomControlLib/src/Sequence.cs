/*
 * Awaits each child action in turn on the same view, so each starts only after the previous one
 * completes.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class sequence : IAction
    {
        private IAction[] _actions;

        public sequence(params IAction[] actions)
        {
            this._actions = actions;
        }

        public async Task<bool> run(View view)
        {
            foreach (var item in this._actions)
            {
                // Child results are ignored; with no actions, run completes at once with true.
                await item.run(view);
            }
            return true;
        }
    }
}
