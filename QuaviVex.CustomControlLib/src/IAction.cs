/*
 * Contract shared by all actions: animate or wait on the given view.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public interface IAction
    {
        Task<bool> run(View view);
    }
}
