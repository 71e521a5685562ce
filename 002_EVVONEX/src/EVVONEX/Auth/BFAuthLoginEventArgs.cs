/*
 * Event data naming an auth provider, its login status change and an error string, held in public
 * writable fields that the constructor sets.
 */
using System;

namespace EVVONEX.Auth
{
    public class BFAuthLoginEventArgs : EventArgs
    {
        public string ProviderName;
        public BFAuthLoginStatusChange LoginStatus;
        public string Error;

        public BFAuthLoginEventArgs(string providerName, BFAuthLoginStatusChange loginStatus, string error)
        {
            ProviderName = providerName;
            LoginStatus = loginStatus;
            Error = error;
        }
    }
}
