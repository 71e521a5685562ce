using System;
using System.Collections.Generic;
using EVVONEX.Config;
using EVVONEX.Networking;
using UnityEngine;
using MiniJSON;

namespace EVVONEX.Auth
{
    /// <summary>
    /// Static entry point that signs players in through registered providers and links social
    /// logins to guest accounts on the account server. It keeps one cached local credential per
    /// provider name, and every change to that cache is written straight to disk.
    /// </summary>
    public class BFAuth
    {
        public static event EventHandler<BFAuthLoginEventArgs> LoginStatusChangedEvent;

        public static readonly string CachedAuthDataPath = Application.persistentDataPath + "/bfauth_providers.json";

        /// <summary>
        /// The guest provider is registered from the static constructor, so Initialize always finds
        /// at least this one provider.
        /// </summary>
        private static readonly IBFAuthProvider _guestAuthProvider = new BFGuestAuthProvider();

        private static Dictionary<string, IBFAuthProvider> _providers = new Dictionary<string, IBFAuthProvider>();
        private static IBFHttpClient _client;
        private static BuildConfig _config;
        private static Dictionary<string, BFLocalAuthData> _cachedProviderAuths = new Dictionary<string, BFLocalAuthData>();

        static BFAuth()
        {
            RegisterAuthProvider(_guestAuthProvider);
        }

        public static void RegisterAuthProvider(IBFAuthProvider provider)
        {
            // Check our arguments to make sure they're valid
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            // Go ahead and initialize the provider
            if (_config != null)
            {
                // Providers registered after Initialize are initialised here with their own
                // "providers.<name>" section. Providers registered before Initialize are
                // initialised inside Initialize. Registering the same name again replaces the
                // earlier provider.
                provider.Initialize(_config.GetValueAsDictionary<object>("providers." + provider.Name));
            }

            // Register the provider
            _providers[provider.Name] = provider;
        }

        public static void RegisterAuthProvider<T>() where T : IBFAuthProvider, new()
        {
            RegisterAuthProvider(new T());
        }

        public static void Initialize(Dictionary<string, object> config)
        {
            // Check to see if we have at least 1 provider
            if (_providers == null || _providers.Count == 0)
            {
                // Because the guest provider registers itself, this check does not fire in
                // practice.
                throw new ArgumentNullException("BFAuth missing registered provider. Register provider before init");
            }

            // Grab our http client
            _client = BFNetworking.CreateHttpClient();

            // Grab our config and make sure required keys are present
            _config = new BuildConfig(config);

            // Initialize our registered providers
            foreach (KeyValuePair<string, IBFAuthProvider> kvp in _providers)
            {
                var name = kvp.Key;
                var provider = kvp.Value;
                var providerConfig = _config.GetValueAsDictionary<object>("providers." + name);

                provider.Initialize(providerConfig);
            }

            // Load up our cached auth data
            LoadCachedAuthData();
        }

        public static void Authenticate(string providerName, Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            // Check if provider name is null
            if (String.IsNullOrEmpty(providerName))
            {
                callback(null, new ArgumentNullException("provider"));
                return;
            }

            // Check if the provider is registered
            IBFAuthProvider provider = null;
            if (!_providers.TryGetValue(providerName, out provider))
            {
                callback(null, new ArgumentException(providerName + " is not a valid provider"));
                return;
            }

            Authenticate(provider, callback, migrate);
        }

        private static void Authenticate(IBFAuthProvider provider, Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            if (provider == null)
            {
                callback(null, new ArgumentNullException("provider"));
                return;
            }

            // If we're the guest auth provider, log into a guest account right away
            if (provider == _guestAuthProvider)
            {
                LoginToGuestAccount(null, callback, migrate);
                return;
            }

            // If we're here, we're a social auth provider, so ask for auth, only after it
            // says it's done, do we check out cached credentials
            if (_providers.ContainsKey(provider.Name))
            {
                // Detaching before attaching keeps the handler from being added twice when
                // Authenticate is called repeatedly on the same provider.
                provider.LoginStatusChangedEvent -= HandleLoginStatusChangedEvent;
            }
            provider.LoginStatusChangedEvent += HandleLoginStatusChangedEvent;
            provider.Authenticate((providerAuthData, error) => {
                // Check if we got an error
                if (error is BFAuthProviderDisabledException && provider != _guestAuthProvider)
                {
                    provider.LoginStatusChangedEvent -= HandleLoginStatusChangedEvent;
                    LoginToGuestAccount(null, callback, migrate);
                    return;
                }
                else if (error != null)
                {
                    callback(null, error);
                    return;
                }

                // If we got here, we can now login into these auth credentials
                LoginWithProviderAuthData(provider, providerAuthData, true, callback, migrate);
            });
        }

        public static void AuthenticateGuestAuth(Action<BFLocalAuthData, Exception> callback)
        {
            string provider = "bfguest";
            Authenticate(provider, callback, false);
        }

        private static void LoginWithProviderAuthData(IBFAuthProvider provider, BFProviderAuthData providerAuthData, bool useDeviceAuth, 
            Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            // Check if we want to try authenticating with cached auth data.  This is considered device auth
            if (useDeviceAuth)
            {
                var deviceAuth = GetCachedAuthData(provider.Name);
                // Cached credentials are used only if they belong to the same provider user. A
                // different user logging in on the same device skips straight to provider auth.
                if (deviceAuth != null && deviceAuth.providerUUID == providerAuthData.uuid)
                {
                    LoginWithDeviceAuth(deviceAuth, (error) => {
                        // Check if our cached auth was expired/stale
                        if (error is BFAuthUnauthorizedException)
                        {
                            // Try again without device auth
                            LoginWithProviderAuthData(provider, providerAuthData, false, callback, migrate);
                        }
                        else
                        {
                            // Return the device auth and error
                            callback(deviceAuth, error);
                        }
                    });
                    return;
                }
            }

            // Check if we do not have a token, request for a token and retry
            if (providerAuthData.token == null)
            {
                provider.GetVerificationToken((token, error) => {
                    // Check is we had an error
                    if (error != null)
                    {
                        callback(null, error);
                    }
                    else if (String.IsNullOrEmpty(token))
                    {
                        callback(null, new Exception("Provider must return a non null verification token"));
                    }
                    else
                    {
                        // Set our token and try again        
                        providerAuthData.token = token;
                        LoginWithProviderAuthData(provider, providerAuthData, false, callback, migrate);
                    }
                });
                return;
            }
	
            // If we're at this point, we don't have any cached auth, or our cached the bid doesn't line up
            // with our current login's bid, so login with our credentials into our provider's account 
            // (this could return an unboudn provider exception)
            var data = new Dictionary<string, object> ();

            data.Add("auth", providerAuthData.ToJson(false));

            RunServerCommand("authenticate", data, (result, error) => {

                if (error is BFAuthUnboundProviderException)
                {
                    // Check if we have cached auth, if we do, it's a device login and upgrade,
                    // otherwise it's a new login and a guest login
                    var cachedAuth = GetCachedAuthData(provider.Name);
                    if (cachedAuth != null)
                    {
                        CreateAuthProviderBinding(cachedAuth, providerAuthData, callback, migrate);
                    }
                    else
                    {
                        LoginToGuestAccount(providerAuthData, callback, migrate);
                    }
                }
                else if (error != null)
                {
                    callback(null, error);
                }
                else
                {
                    // Return our local auth data
                    var localAuthData = new BFLocalAuthData(result);
                    // The server reply holds bfid and token, and the provider fields are filled in
                    // from the request. IsValid then mainly checks that the server sent both
                    // values.
                    localAuthData.provider = providerAuthData.provider;
                    localAuthData.providerUUID = providerAuthData.uuid;

                    if (!localAuthData.IsValid)
                    {
                        callback(null, new BFAuthServerConnectionException("Data returned from the server is invalid"));
                        return;
                    }

                    // Check if we've cached an authentication but the bfid doesn not match our
                    // provider auth, then we've logged in to a conflicting auth
                    var cachedAuthData = GetCachedAuthData(provider.Name);
                    // The cached account for this provider differs from the one the server
                    // resolved. The cached account wins and the provider is rebound to it, with
                    // the migrate flag sent along.
                    if (cachedAuthData != null && cachedAuthData.bfid != localAuthData.bfid)
                    {
                        CreateAuthProviderBinding(cachedAuthData, providerAuthData, callback, migrate);
                    }
                    else
                    {
                        // Log into this account's existing providers
                        SetCachedAuthData(provider.Name, localAuthData);
                        callback(localAuthData, null);
                    }
                }
            });
        }

        /// <summary>
        /// Replays cached credentials against the server only to confirm they still work. The reply
        /// body is ignored and only the error, if any, is passed on.
        /// </summary>
        private static void LoginWithDeviceAuth(BFLocalAuthData deviceAuth, Action<Exception> callback)
        {
            if (!deviceAuth.IsValid)
            {
                callback(new ArgumentException("Device auth is not valid"));
                return;
            }

            // Authenticate with our cached auth data to log back into our provider's account
            var data = new Dictionary<string, object> ();

            data.Add("auth", deviceAuth.ToJson(false));

            RunServerCommand("authenticate", data, (result, error) => {
                callback(error);
            });
        }

        private static void LoginToGuestAccount(BFProviderAuthData providerAuth, Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            // Check if we have guest auth cached
            var cachedGuestAuth = GetCachedAuthData(_guestAuthProvider.Name);
            if (cachedGuestAuth == null)
            {
                // Get new guest auth, save it, and process it
                _guestAuthProvider.Authenticate((guestAuth, error) => {
                    // Check for errors
                    if (error != null)
                    {
                        callback(null, error);
                        return;
                    }

                    // Save off the guest auth to our cache
                    var newGuestAuth = new BFLocalAuthData();
                    // A new guest is its own provider user, so bfid and providerUUID both take the
                    // uuid that the guest provider filled from the server's "bfid".
                    newGuestAuth.bfid = guestAuth.uuid;
                    newGuestAuth.token = guestAuth.token;
                    newGuestAuth.provider = guestAuth.provider;
                    newGuestAuth.providerUUID = guestAuth.uuid;
                    SetCachedAuthData(guestAuth.provider, newGuestAuth);

                    // Handle the rest as normal
                    OnLoginToGuestAccountComplete(providerAuth, newGuestAuth, null, callback, migrate);
                });
            }
            else
            {
                // Since we have a guest auth, try to login with it
                LoginWithDeviceAuth(cachedGuestAuth, (error) => {
                    // Check if we tried with an old guest account
                    if (error is BFAuthUnauthorizedException)
                    {
                        // Clear the device guest auth, and try again from a clean slate
                        SetCachedAuthData(_guestAuthProvider.Name, null);
                        LoginToGuestAccount(providerAuth, callback, migrate);
                        return;
                    }

                    OnLoginToGuestAccountComplete(providerAuth, cachedGuestAuth, error, callback, migrate);
                });
            }
        }

        /// <summary>
        /// Finishes a guest login. With providerAuth set, the guest account becomes the target of a
        /// binding instead of being returned directly.
        /// </summary>
        private static void OnLoginToGuestAccountComplete(BFProviderAuthData providerAuth, BFLocalAuthData guestAuth, 
            Exception guestAuthError, Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            // Check if we got an error from the guest auth process
            if (guestAuthError != null)
            {
                callback(null, guestAuthError);
                return;
            }

            // If we don't have provider auth, we're done, we've authenticated a guest
            // account so go ahead and return the auth
            if (providerAuth == null)
            {
                callback(guestAuth, null);
                return;
            }

            // If we got here, it means that we logged into a guest account and we have 
            // some social credentials were going to bind the current guest account to
            CreateAuthProviderBinding(guestAuth, providerAuth, callback, migrate);
        }

        /// <summary>
        /// Asks the server to attach the social login to the existing account. The result keeps
        /// that account's bfid but takes a new token and the social provider's identity. "merge" is
        /// sent only when migrate is true.
        /// </summary>
        private static void CreateAuthProviderBinding(BFLocalAuthData guestAuth, BFProviderAuthData bindingAuth, 
            Action<BFLocalAuthData, Exception> callback, bool migrate)
        {
            // Save the social credentials in preparation for logging in, and send the social
            // credentials to the server to create a binding
            var data = new Dictionary<string, object> ();
            data.Add("auth", guestAuth.ToJson(false));
            data.Add("binding", bindingAuth.ToJson(false));
            data.Add("device_model", SystemInfo.deviceModel);
            data.Add("device_os", SystemInfo.operatingSystem);

            if (migrate)
            {
                data.Add("merge", true);
            }

            RunServerCommand("create_auth_binding", data, (result, error) => {
                // Check for errors
                if (error != null)
                {
                    callback(null, error);
                    return;
                }

                // Check if our data is valid by generating a valid local auth data object
                var newLocalAuth = new BFLocalAuthData();
                newLocalAuth.bfid = guestAuth.bfid;
                newLocalAuth.token = Json.GetValue<string>(result, "token");
                newLocalAuth.provider = bindingAuth.provider;
                newLocalAuth.providerUUID = bindingAuth.uuid;
                if (!newLocalAuth.IsValid)
                {
                    callback(null, new BFAuthServerConnectionException("The server sent back invalid data"));
                    return;
                }

                // Clear our guest auth since we have a new auth for this provider. We do this so in
                // the following case:  guest -> register amazon -> return to guest.  If we clear the
                // cached guest auth we don't lose our guest account progress
                SetCachedAuthData(guestAuth.provider, null);

                // Save our new auth
                SetCachedAuthData(bindingAuth.provider, newLocalAuth);

                // Done
                callback(newLocalAuth, null);
            });
        }

        /// <summary>
        /// Posts a form-encoded command to serverUrl + "/account/" + cmd. It returns the parsed
        /// JSON, or an exception mapped from the reply's "error" string. Missing config throws
        /// synchronously, so the callback is never called.
        /// </summary>
        private static void RunServerCommand(string cmd, Dictionary<string, object> requestData, Action<object, Exception> callback)
        {
            // Get our server url
            var serverUrl = _config.GetValue<string>("serverUrl");
            if (String.IsNullOrEmpty(serverUrl))
            {
                throw new InvalidOperationException("BFAuth config is missing a server url");
            }

            // Get our client id
            var clientID = _config.GetValue<string>("client");
            if (String.IsNullOrEmpty(clientID))
            {
                throw new InvalidOperationException("BFAuth is missing a client id");
            }

            // Format the data we want to pass
            var parts = new List<string>(requestData.Count + 2);
            parts.Add("version=" + _config.GetValue<string>("version"));
            parts.Add("platform=" + _config.GetValue<string>("platform"));
            foreach (var kvp in requestData)
            {
                // Values go through ToString and are escaped, so each auth field arrives as an
                // escaped JSON string and merge arrives as "True". Keys are not escaped.
                parts.Add(String.Format("{0}={1}", kvp.Key, Uri.EscapeDataString(kvp.Value.ToString())));
            }

            // Build our request
            var req = new BFHttpRequest ();
            req.Method = "POST";
            req.Url = serverUrl + "/account/" + cmd;
            req.Content = String.Join("&", parts.ToArray());
            req.Headers["bf-client"] = clientID;

            _client.StartRequest(req, (req1, res) => {
                // Check for an error
                if (res.Error != null)
                {
                    callback(null, res.Error);
                    return;
                }

                try
                {
                    // Parse the response and check for common failures
                    var content = res.Content;
                    var result = Json.Deserialize(content);
                    var error = Json.GetValue<string>(result, "error");

                    if (error == null)
                    {
                        callback(result, null);
                        return;
                    }
                    
                    switch (error)
                    {
                        case "Unauthorized":
                            throw new BFAuthUnauthorizedException();
                        case "UnboundProviderUUID":
                            throw new BFAuthUnboundProviderException();
                        case "ExistingAuthBinding":
                            var data = (Json.Deserialize(content) as Dictionary<string, object>);
                            throw new BFAuthExistingBindingException(data);
                        default:
                            throw new BFAuthServerConnectionException(error);
                    }
                }
                catch (Exception e)
                {
                    callback(null, e);
                }
            });
        }

        private static void LoadCachedAuthData()
        {
            // Clear any cached auth
            _cachedProviderAuths.Clear();

            // Check if the file exists, if so read it in
            if (System.IO.File.Exists(CachedAuthDataPath))
            {
                try
                {
                    // Read in the file and parse it as JSON
                    var fileData = System.IO.File.ReadAllText(CachedAuthDataPath);
                    var jsonData = Json.Deserialize(fileData) as Dictionary<string, object>;

                    // Process into our caches
                    if (jsonData != null)
                    {
                        foreach (var kvp in jsonData)
                        {
                            var auth = new BFLocalAuthData(kvp.Value);
                            if (auth.IsValid)
                            {
                                _cachedProviderAuths[kvp.Key] = auth;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // In case of any errors, delete the file
                    System.IO.File.Delete(CachedAuthDataPath);
                }
            }
        }

        public static void SaveCachedAuthData()
        {
            // Save off our cached data to disk
            var root = new Dictionary<string, object>();
            foreach (var kvp in _cachedProviderAuths)
            {
                root[kvp.Key] = kvp.Value.ToData();
            }

            var jsonString = Json.Serialize(root, true);

            // The whole file is rewritten from memory every time. A write failure throws to
            // whoever changed the cache.
            System.IO.File.WriteAllText(CachedAuthDataPath, jsonString);
        }

        public static void SetCachedAuthData(string providerName, BFLocalAuthData authData)
        {
            // Passing null or invalid data removes the entry, which is how callers clear a
            // provider.
            if (authData == null || !authData.IsValid)
            {
                _cachedProviderAuths.Remove(providerName);
            }
            else
            {
                _cachedProviderAuths[providerName] = authData;
            }

            SaveCachedAuthData();
        }

        public static BFLocalAuthData GetCachedAuthData(string providerName)
        {
            return _cachedProviderAuths.ContainsKey(providerName) ? _cachedProviderAuths[providerName] : null;
        }

        public static void DeleteCachedAuthData()
        {
            _cachedProviderAuths.Clear();
            SaveCachedAuthData();
        }

        // Gets the login status change events from the providers we have passed into our Authenticate
        // to update our cached authdata when a logout event occurs
        private static void HandleLoginStatusChangedEvent(object sender, BFAuthLoginEventArgs args)
        {
            // If the provider did not want us to handle logout events, or we didn't get an event, do an early return
            // Otherwise, process it
            if (args != null && 
                args.LoginStatus == BFAuthLoginStatusChange.Logout &&
                !String.IsNullOrEmpty(args.ProviderName))
            {
                var cachedAuth = GetCachedAuthData(args.ProviderName);
                if (cachedAuth != null)
                {
                    SetCachedAuthData(args.ProviderName, null);
                }
            }

            if (LoginStatusChangedEvent != null)
            {
                LoginStatusChangedEvent(typeof(BFAuth), args);
            }
        }
    }
}
