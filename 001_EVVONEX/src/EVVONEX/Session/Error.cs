/*
 * Records the outcome of a session call, either an error type and message copied from a server
 * response or a local session error, along with the calling method's name; IsError treats either
 * source as a failure.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EVVONEX.Session
{
	public class Error
	{
		public EVVONEX.Server.Response.ErrorType ResponseError = EVVONEX.Server.Response.ErrorType.NoError;
		public bool SessionError = false;
		public string Message = null;
		public string Method = null;

		public Error () { }

		/// <summary>
		/// Local failure: ResponseError stays NoError.
		/// </summary>
		public Error (string msg_, string method_ = null) {
			SessionError	= true;
			Message			= msg_;
			Method			= method_;
		}

		public Error (EVVONEX.Server.Response res_, string method_ = null) {
			if (null == res_)
				throw new ArgumentNullException("res_");

			ResponseError	= res_.Error;
			Message			= res_.ErrorMessage;
			Method			= method_;
		}
        
        public bool IsError {
        	get { return EVVONEX.Server.Response.ErrorType.NoError != ResponseError
        				|| SessionError; }
		}

		public void SetSessionError (string msg_) {
			SessionError = true;
			Message = msg_;
		}

		public override string ToString () {
			// For example, a session error "timeout" from "Login" reads "Error (Session)  Login:
			// timeout".
			return IsError ? string.Format("Error ({0}){1}: {2}",
											SessionError ? "Session" : ResponseError.ToString(),
											Method != null ? "  " + Method : string.Empty,
											Message)
							: "Success " + (Method ?? string.Empty);
		}

        /// <summary>
        /// A null Error throws here instead of giving null.
        /// </summary>
        public static implicit operator string( Error error_ ) {
            return error_.ToString();
        }
	};

}
