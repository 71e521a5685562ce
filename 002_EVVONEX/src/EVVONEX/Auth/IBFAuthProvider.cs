/*
 * A sign-in source set up from a config dictionary; Authenticate and GetVerificationToken answer
 * through callbacks that carry either a result or an exception.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Auth
{
    public interface IBFAuthProvider
    {
        event EventHandler<BFAuthLoginEventArgs> LoginStatusChangedEvent;

        string Name { get; }

        void Initialize(Dictionary<string, object> config);

        void Authenticate(Action<BFProviderAuthData, Exception> callback);

        void GetVerificationToken(Action<string, Exception> callback);
    }
}
