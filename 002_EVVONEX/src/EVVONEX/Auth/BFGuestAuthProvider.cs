/*
 * Creates a guest account by POSTing the build version and platform to the server's
 * create_guest_account endpoint, then turns the JSON reply into provider auth data. Initialize
 * must run before Authenticate, because it builds the HTTP client and the config that Authenticate
 * reads. The result reaches the caller through the callback, while LoginStatusChangedEvent
 * separately reports Succeeded or Failed. This provider cannot supply a verification token.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Config;
using EVVONEX.Networking;

namespace EVVONEX.Auth
{
    public class BFGuestAuthProvider : IBFAuthProvider
    {
        public event EventHandler<BFAuthLoginEventArgs> LoginStatusChangedEvent;

        public string Name { get { return "bfguest"; } }

        private IBFHttpClient _client;
        private BuildConfig _config;

        public void Initialize(Dictionary<string, object> config)
        {
            _client = BFNetworking.CreateHttpClient();
            _config = new BuildConfig(config);
        }

        public void Authenticate(Action<BFProviderAuthData, Exception> callback)
        {
            // A missing server url or client id is reported through the callback rather than
            // thrown, so the caller always hears back.
            var serverUrl = _config.GetValue<string>("serverUrl");
            if (String.IsNullOrEmpty(serverUrl))
            {
                callback(null, new InvalidOperationException("BFGuestAuthProvider is missing a server url"));
                return;
            }

            // Get our client id
            var clientID = _config.GetValue<string>("client");
            if (String.IsNullOrEmpty(clientID))
            {
                callback(null, new InvalidOperationException("BFGuestAuthProvider is missing a client id"));
                return;
            }

            // Errors while building or starting the request are passed to the callback instead of
            // escaping.
            try
            {
                // Format the data we want to pass
                var parts = new List<string>(2);
                parts.Add("version=" + _config.GetValue<string>("version"));
                parts.Add("platform=" + _config.GetValue<string>("platform"));

                // Build our request
                var req = new BFHttpRequest ();
                req.Method = "POST";
                req.Content = string.Join("&", parts.ToArray());
           		req.Headers["bf-client"] = clientID;
                req.Url = serverUrl + "/account/create_guest_account";

                // Start the request
                _client.StartRequest(req, (req1, res) => {
                    OnCreateGuestAccountComplete(res, callback);
                });
            }
            catch (Exception e)
            {
                callback(null, e);
            }
        }

        /// <summary>
        /// Guest accounts have no verification token to fetch, so this always fails with
        /// InvalidOperationException; the token comes back from Authenticate instead.
        /// </summary>
        public void GetVerificationToken(Action<string, Exception> callback)
        {
            callback(null, new InvalidOperationException());
        }

        /// <summary>
        /// On failure the callback is called before the Failed event; on success the Succeeded
        /// event fires before the callback.
        /// </summary>
        private void OnCreateGuestAccountComplete(BFHttpResponse res, Action<BFProviderAuthData, Exception> callback)
        {
            // Check for an error
            if (res.Error != null)
            {
                callback(null, res.Error);
                OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, BFAuthLoginStatusChange.Failed, res.Error.ToString()));
                return;
            }

            try
            {
                // Parse the result
                var result = MiniJSON.Json.Deserialize(res.Content);
                var auth = new BFProviderAuthData();
                auth.provider = Name;
                // The server's bfid becomes the uuid. If bfid or token is missing, IsValid is
                // false, and the throw below lands in the catch, which reports the error and a
                // Failed event.
                auth.uuid = MiniJSON.Json.GetValue<string>(result, "bfid");
                auth.token = MiniJSON.Json.GetValue<string>(result, "token");
                if (!auth.IsValid)
                {
                    throw new Exception("Server returned invalid auth data");
                }

                OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, BFAuthLoginStatusChange.Succeeded, null));
                callback(auth, null);
            }
            catch (Exception e)
            {
                callback(null, e);
                OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, BFAuthLoginStatusChange.Failed, e.ToString()));
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; the sender is this provider.
        /// </summary>
        protected virtual void OnLoginStatusChangedEvent(BFAuthLoginEventArgs args)
        {
            // Have our event get called
            if (LoginStatusChangedEvent != null)
            {
                LoginStatusChangedEvent(this, args);
            }
        }
    }
}
