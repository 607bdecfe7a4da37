using System.IO;
using System.Threading.Tasks;

namespace QuaviVex.ResourcesManager
{
    /// <summary>
    /// Platform file pickers, resolved through DependencyService. Each task completes when the user
    /// has picked an item.
    /// </summary>
    public interface IPick
    {
        Task<string> PickImageAsync();
        Task<Stream> PickFileStreamAsync();
        Task<string> PickAllAsync();
        Task<string> PickAudioAsync();
        Task<string> PickVideoAsync();
        Task<string> PickFileAsync();
        Task<string> GetFileNameFromUriAsync(string Uri);
        Task<byte[]> GetByteFromUriAsync(string Uri);
    }
}
