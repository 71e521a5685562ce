/*
 * Signature of a function that builds an ad provider from a config dictionary and a bfid.
 */
using System.Collections.Generic;

namespace EVVONEX.Ads
{
    public delegate IBFAdProvider AdProviderFactoryMethod(Dictionary<string, object> config, long bfid);
}
