// Stand-in for the framework's global features (switched on by the host at start) and the
// feature checker (values from the host's settings, "Features:<name>", on by default).
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Volo.Abp.GlobalFeatures
{
    public abstract class GlobalFeature
    {
        public abstract string FeatureName { get; }
    }

    public class GlobalFeatureManager
    {
        public static GlobalFeatureManager Instance { get; } = new();

        public GlobalFeatureManager()
        {
            Modules = new GlobalModuleFeaturesDictionary(this);
        }

        public GlobalModuleFeaturesDictionary Modules { get; }

        private readonly HashSet<string> _enabledFeatures = new();

        public bool IsEnabled(string featureName)
        {
            lock (_enabledFeatures)
            {
                return _enabledFeatures.Contains(featureName);
            }
        }

        public bool IsEnabled<TFeature>() where TFeature : GlobalFeature, new() => IsEnabled(new TFeature().FeatureName);

        public void Enable(string featureName)
        {
            lock (_enabledFeatures)
            {
                _enabledFeatures.Add(featureName);
            }
        }

        public void Disable(string featureName)
        {
            lock (_enabledFeatures)
            {
                _enabledFeatures.Remove(featureName);
            }
        }
    }

    public class GlobalModuleFeaturesDictionary
    {
        public GlobalModuleFeaturesDictionary(GlobalFeatureManager featureManager)
        {
            FeatureManager = featureManager;
        }

        public GlobalFeatureManager FeatureManager { get; }
    }
}

namespace Volo.Abp.Features
{
    public interface IFeatureChecker
    {
        Task<bool> IsEnabledAsync(string name);
    }

    public class ConfigurationFeatureChecker : IFeatureChecker
    {
        private readonly IConfiguration _configuration;

        public ConfigurationFeatureChecker(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Reads the host setting and treats a missing one as on; ABP's checker resolves the value
        /// through its feature value providers and throws for an undefined feature name.
        /// </summary>
        public Task<bool> IsEnabledAsync(string name) => Task.FromResult(_configuration.GetValue("Features:" + name, true));
    }
}
