using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuaviVex.ResourcesManager
{
    /// <summary>
    /// Image files kept by name in the folder Path.
    /// </summary>
    public class XResourceImage
    {
        static readonly HttpClient client = new HttpClient();

        public string Path { get; set; }

        public XResourceImage(string path = null)
        {
            Path = path;
        }

        public bool CheckKey(string fileName)
        {
            return File.Exists(System.IO.Path.Combine(Path, fileName));
        }

        public ImageSource LoadByPath(string fileName)
        {
            return ImageSource.FromFile(System.IO.Path.Combine(Path, fileName));
        }

        /// <summary>
        /// Downloads url and saves it as fileName; an existing file is replaced only with overwrite.
        /// Returns false when nothing was saved.
        /// </summary>
        public async Task<bool> UpdateByPath(string fileName, string url, bool overwrite)
        {
            var file = System.IO.Path.Combine(Path, fileName);
            if (!overwrite && File.Exists(file))
            {
                return false;
            }
            try
            {
                var bytes = await client.GetByteArrayAsync(url).ConfigureAwait(false);
                Directory.CreateDirectory(Path);
                File.WriteAllBytes(file, bytes);
                return true;
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }
    }
}
