// Stand-in for the vendor's control library (STHControls / STHControlsR3X_1_0_0 / VALLATECControlsR3X_1_0_0), which is
// not in the repository: the registry of the providers the data-bound controls read, by provider name.
using System.Collections.Generic;

namespace STHControls.component.data.provider
{
    public static class DataProvider
    {
        private static readonly Dictionary<string, IDataProvider> providers = new Dictionary<string, IDataProvider>();

        public static void addProvider(IDataProvider provider)
        {
            lock (providers) providers[provider.getProviderName()] = provider;
        }

        /// <summary>The provider added under this name (null if none).</summary>
        public static IDataProvider getProvider(string name)
        {
            IDataProvider provider;
            lock (providers) return providers.TryGetValue(name, out provider) ? provider : null;
        }

        /// <summary>Forgets every provider (the plug-in that added them ends).</summary>
        public static void dispose()
        {
            lock (providers) providers.Clear();
        }
    }
}
