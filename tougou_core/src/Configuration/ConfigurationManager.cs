using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace tougou_core.Configuration
{
    /// <summary>
    /// Given by the platform: opens its packaged configuration XML.
    /// </summary>
    public interface IConfigurationStreamProviderFactory
    {
        Stream OpenConfiguration();
    }

    public class ConfigurationManager
    {
        static IConfigurationStreamProviderFactory factory;

        public static ConfigurationManager Instance { get; } = new ConfigurationManager();

        public static void Initialize(IConfigurationStreamProviderFactory streamProviderFactory)
        {
            factory = streamProviderFactory;
        }

        /// <summary>
        /// Reads the configuration at once, so the task is complete when it is returned.
        /// </summary>
        public Task<Configuration> GetAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var stream = factory.OpenConfiguration())
            {
                return Task.FromResult((Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream));
            }
        }
    }
}
