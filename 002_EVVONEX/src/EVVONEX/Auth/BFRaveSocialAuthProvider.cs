using System;
using System.Collections.Generic;
using EVVONEX.Config;
using EVVONEX.Networking;
using UnityEngine;

namespace EVVONEX.Auth
{
    /// <summary>
    /// Wraps the RaveSocial SDK. Login results come in through the SDK's status callback, not as a
    /// direct reply to Authenticate.
    /// </summary>
    public class BFRaveSocialAuthProvider : IBFAuthProvider
    {
        public event EventHandler<BFAuthLoginEventArgs> LoginStatusChangedEvent;

        public string Name { get { return "rave"; } }

        private Action<BFProviderAuthData, Exception> _authCallback;
        private bool _isLoggedIn;
        private RaveLoginStatus _currentLoginStatus;

        public void Initialize(Dictionary<string, object> config)
        {
            RaveSocial.Initialize(null);

            // Register with rave for login status changes, so we have our cached providers
            // up to date
            RaveSocial.SetLoginStatusCallback(new RaveLoginStatusCallback(LoginStatusCallback));
        }

        public void Authenticate(Action<BFProviderAuthData, Exception> callback)
        {
            // We expect only 1 auth request from the auth mangaer at at time
            if (_authCallback != null)
            {
                // Only one request may be pending. The callback is cleared only when a login
                // result arrives, so a login that never finishes blocks all later calls.
                throw new InvalidOperationException("BFRaveSocialAuthProvider is already authenticating");
            }

            // Save off our callback in preparation for the login status changed callback
            _authCallback = callback;

            // Attempt to wait for a response if we're currently not logged in
            if (_isLoggedIn)
            {
                LoginStatusCallback(_currentLoginStatus, null);
            }
        }

        public void GetVerificationToken(Action<string, Exception> callback)
        {
            RaveUsersManager.FetchAccessToken((accessToken, error) => {
                if (callback != null)
                {
                    if (accessToken != null)
                    {
                        callback(accessToken, null);
                    }
                    else
                    {
                        callback(null, new Exception(error));
                    }
                }
            });
        }

        private void LoginStatusCallback(RaveLoginStatus status, string error)
        {
            try
            {
                // Update our login status and save off the last time we did this, so
                // that if we're authenticating, we can process this request
                BFAuthLoginStatusChange loginStatusChange;
                _currentLoginStatus = status;

                if (status == RaveLoginStatus.RaveLoggedIn)
                {
                    _isLoggedIn = true;
                    // Both branches produce Succeeded, so guest and full Rave logins report the
                    // same status.
                    loginStatusChange = RaveSocial.IsLoggedInAsGuest() ? 
                        BFAuthLoginStatusChange.Succeeded : 
                        BFAuthLoginStatusChange.Succeeded;
                }
                else if (status == RaveLoginStatus.RaveLoggedOut)
                {
                    _isLoggedIn = false;
                    loginStatusChange = BFAuthLoginStatusChange.Logout;

                    OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, loginStatusChange, null));
                    // Logout does not complete a pending Authenticate. Its callback stays stored
                    // until a later login or failure.
                    return;
                }
                else
                {
                    _isLoggedIn = false;
                    loginStatusChange = BFAuthLoginStatusChange.Failed;

                    // Check for and error
                    throw new Exception("RaveSocial LoginStatusCallback has error: " + error);
                }

                RaveUsersManager.FetchAccessToken((accessToken, e) => {
                    if (String.IsNullOrEmpty(accessToken) || !String.IsNullOrEmpty(e))
                    {
                        // This runs inside the SDK callback, after the outer try has already
                        // returned, so the failure is reported to the pending callback here.
                        var fetchError = new Exception("RaveSocial LoginStatusCallback FetchAccessToken has error: " + e);
                        var failedCallback = _authCallback;
                        if (failedCallback != null)
                        {
                            _authCallback = null;
                            failedCallback(null, fetchError);
                        }
                        OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, BFAuthLoginStatusChange.Failed, fetchError.ToString()));
                        return;
                    }

                    // Create our provider auth data
                    var auth = new BFProviderAuthData();
                    auth.provider = Name;
                    // GetCurrentRaveId returns an empty string when the SDK is not initialised or
                    // not logged in. BFProviderAuthData.IsValid then fails, and the server call
                    // never happens.
                    auth.uuid = RaveSocialUtilities.GetCurrentRaveId();
                    auth.token = accessToken;

                    // Grab our callback, it could have been cleared out
                    var callback = _authCallback;
                    if (callback != null)
                    {
                        // The stored callback is cleared before it is called, so a callback that
                        // starts a new Authenticate is not rejected as already authenticating.
                        _authCallback = null;
                        callback(auth, null);
                    }

                    // Tell the rest of the app we've logged in
                    OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, loginStatusChange, null));
                });
            }
            catch (Exception e)
            {
                // Grab our callback, it could have been cleared out
                var callback = _authCallback;
                if (callback != null)
                {
                    _authCallback = null;
                    callback(null, e);
                }

                // Notify our event if anyone is listening
                OnLoginStatusChangedEvent(new BFAuthLoginEventArgs(Name, BFAuthLoginStatusChange.Failed, e.ToString()));
            }
        }

        protected virtual void OnLoginStatusChangedEvent(BFAuthLoginEventArgs args)
        {
            // Have our event get called
            if (LoginStatusChangedEvent != null)
            {
                LoginStatusChangedEvent(this, args);
            }
        }
    }

    public class RaveSocialUtilities
    {
        static RaveUser _currentUser = null;

        public static bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string, never null, when no user is available.
        /// GetCurrentRaveDisplayName returns null in the same case.
        /// </summary>
        public static string GetCurrentRaveId()
        {
            string currentRaveId = string.Empty;
            // We only want to register user's rave ID if they are actually logged in.
            if (RaveSocial.IsInitialized() && RaveSocial.IsLoggedIn())
            {
                _currentUser = RaveUsersManager.Current;
                if (_currentUser != null)
                {
                    currentRaveId = _currentUser.raveId;
                }
            }
            return currentRaveId;
        }

        public static string GetCurrentRaveDisplayName()
        {
            string displayName = null;
            // We only want the display name if they are actually logged in.
            if (RaveSocial.IsInitialized() && RaveSocial.IsLoggedIn())
            {
                _currentUser = RaveUsersManager.Current;
                if (_currentUser != null)
                {
                    displayName = _currentUser.displayName;
                }
            }
            return displayName;
        }

        public static bool IsAuthenticatedWithGoogle()
        {
            // We only want to register user's rave ID if they are actually logged in
            // and have a google account registered with them.
            if(!RaveSocial.IsLoggedIn() || RaveSocial.IsLoggedInAsGuest())
            {
                return false;
            }

            if (RaveSocial.IsInitialized())
            {
                _currentUser = RaveUsersManager.Current;
                if (_currentUser != null && _currentUser.googlePlusId != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
