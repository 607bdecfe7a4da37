using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuaviVex.RestServiceApi;

namespace QuaviVex.ResourcesManager
{
    /// <summary>
    /// UI texts by key, imported from an XML file of the form
    /// &lt;resources&gt;&lt;string name="key"&gt;text&lt;/string&gt;&lt;/resources&gt;.
    /// </summary>
    public class XResourceText
    {
        Dictionary<string, string> texts;

        public XResourceText(IDictionary<string, string> texts)
        {
            this.texts = texts == null ? new Dictionary<string, string>() : new Dictionary<string, string>(texts);
        }

        public Dictionary<string, string> GetAll()
        {
            return texts;
        }

        /// <summary>
        /// Downloads the XML at url. Its texts replace the held ones, or are added to them with
        /// merge; a failed download keeps what is held.
        /// </summary>
        public async Task ImportPath(string url, bool merge)
        {
            var result = await new RestService { Url = url, Method = "GET", Timeout = 10 }.Run().ConfigureAwait(false);
            if (result.HasErrors)
            {
                return;
            }
            var imported = merge ? new Dictionary<string, string>(texts) : new Dictionary<string, string>();
            try
            {
                foreach (var element in XDocument.Parse(result.Target).Root.Elements("string"))
                {
                    imported[(string)element.Attribute("name")] = element.Value;
                }
            }
            catch (System.Xml.XmlException)
            {
                return;
            }
            texts = imported;
        }
    }
}
