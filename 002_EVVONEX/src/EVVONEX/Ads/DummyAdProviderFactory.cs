/*
 * Always creates a DummyAdProvider from the given config, ignoring bfid.
 */
using System.Collections.Generic;

namespace EVVONEX.Ads
{
    public class DummyAdProviderFactory : IBFAdProviderFactory
    {
        public IBFAdProvider Create(Dictionary<string, object> config, long bfid)
        {
            return new DummyAdProvider(config);
        }
    }
}
