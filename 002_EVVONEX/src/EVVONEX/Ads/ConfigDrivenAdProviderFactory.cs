/*
 * Creates ad providers by name from config. A table maps provider keys to creation methods, and
 * Create picks the one named by defaultProvider and hands it that provider's settings. The
 * constructor registers the dummy provider; AddProviderSupport can add more before Create is
 * called.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Config;

namespace EVVONEX.Ads
{
    public class ConfigDrivenAdProviderFactory : IBFAdProviderFactory
    {
        private readonly Dictionary<string, AdProviderFactoryMethod> _supportedProviders =
            new Dictionary<string, AdProviderFactoryMethod>();

        public ConfigDrivenAdProviderFactory()
        {
            AddProviderSupport(DummyAdProvider.cProviderKey, (config, bfid) => new DummyAdProvider(config));
        }

        public void AddProviderSupport(string providerKey, AdProviderFactoryMethod factoryMethod)
        {
            if (string.IsNullOrEmpty(providerKey))
            {
                throw new ArgumentException("'providerKey' is null or empty");
            }
            if (factoryMethod == null)
            {
                throw new ArgumentNullException("factoryMethod");
            }

            // Dictionary.Add throws ArgumentException for a key already registered, including the
            // dummy key.
            _supportedProviders.Add(providerKey, factoryMethod);
        }

        public IBFAdProvider Create(Dictionary<string, object> config, long bfid)
        {
            IBFAdProvider instance = null;

            if (config != null)
            {
                BuildConfig buildConfig = new BuildConfig(config);
                // A missing defaultProvider gives null, which TryGetValue rejects with
                // ArgumentNullException before the unsupported-provider message is reached.
                var defaultProvider = buildConfig.GetValue<string>("defaultProvider", null);

                AdProviderFactoryMethod factoryMethod;
                if (!_supportedProviders.TryGetValue(defaultProvider, out factoryMethod))
                {
                    throw new InvalidOperationException(
                        string.Format("Invalid or unsupported provider '{0}'", defaultProvider));
                }

                // For the dummy provider this passes "providers.dummyAdProvider"; bfid goes to the
                // creation method unchanged.
                var providerConfig = buildConfig.GetValueAsDictionary<object>("providers." + defaultProvider);
                instance = factoryMethod(providerConfig, bfid);
            }

            // A null config, or a creation method returning null, yields the shared
            // NullAdProvider.
            return instance ?? NullAdProvider.Instance;
        }
    }
}
