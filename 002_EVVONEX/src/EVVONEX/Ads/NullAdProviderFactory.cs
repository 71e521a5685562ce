/*
 * Returns the shared NullAdProvider.Instance whatever config or bfid it gets.
 */
using System.Collections.Generic;

namespace EVVONEX.Ads
{
    public class NullAdProviderFactory : IBFAdProviderFactory
    {
        public IBFAdProvider Create(Dictionary<string, object> config, long bfid)
        {
            return NullAdProvider.Instance;
        }
    }
}
