/*
 * Exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace EVVONEX.Ads
{
    public class AdFailedToLoadException : Exception
    {
        public AdFailedToLoadException(string message)
            : base(message)
        { }
    }
}
