using System.Collections.Generic;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Core
{
    public static class NamedValues
    {
        /// <summary>
        /// A dictionary from name, value pairs: Create("a", 1, "b", 2).
        /// </summary>
        public static Dictionary<string, object> Create(params object[] pairs_)
        {
            return pairs_.ToNamedValues();
        }
    }
}
