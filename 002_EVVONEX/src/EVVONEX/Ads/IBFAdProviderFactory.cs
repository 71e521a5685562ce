/*
 * Creates an ad provider from config and a bfid, taking the same arguments as the
 * AdProviderFactoryMethod delegate.
 */
using System.Collections.Generic;

namespace EVVONEX.Ads
{
    public interface IBFAdProviderFactory
    {
        IBFAdProvider Create(Dictionary<string, object> config, long bfid);
    }
}
