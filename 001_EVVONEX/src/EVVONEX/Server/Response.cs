using System;
using System.Collections.Generic;
using EVVONEX.Networking;

namespace EVVONEX.Server
{
    /// <summary>
    /// The game server's answer to one request. The body is JSON; an object holding "error" is a
    /// server refusal (with an optional numeric "code"), a transport failure without a JSON error
    /// body is a network error, and a body that is not JSON is an invalid response. A ClientError is
    /// made by the client itself, for a request it refused to send.
    /// </summary>
    public class Response
    {
        public enum ErrorType
        {
            NoError,
            NetworkError,
            ServerError,
            InvalidResponse,
            ClientError,
        }

        public ErrorType Error = ErrorType.NoError;
        public string ErrorMessage;
        public int ErrorResponseCode;
        public string Content;
        public object Data;

        public bool IsError { get { return Error != ErrorType.NoError; } }

        public Dictionary<string, object> JSONObject { get { return Data as Dictionary<string, object>; } }

        public Response() { }

        public Response(ErrorType error_, string message_)
        {
            Error = error_;
            ErrorMessage = message_;
        }

        public static Response FromHttp(BFHttpResponse http_)
        {
            var res = new Response { Content = http_.Content };
            res.Data = string.IsNullOrEmpty(http_.Content) ? null : MiniJSON.Json.Deserialize(http_.Content);
            var json = res.JSONObject;
            object error;
            if (json != null && json.TryGetValue("error", out error) && error != null)
            {
                res.Error = ErrorType.ServerError;
                res.ErrorMessage = error.ToString();
                res.ErrorResponseCode = Convert.ToInt32(json.TryGetValue("code", out error) && error is long ? error : 0L);
            }
            else if (http_.Error != null)
            {
                res.Error = ErrorType.NetworkError;
                res.ErrorMessage = http_.Error.Message;
            }
            else if (res.Data == null && !string.IsNullOrEmpty(http_.Content))
            {
                res.Error = ErrorType.InvalidResponse;
                res.ErrorMessage = "response is not JSON";
            }
            return res;
        }
    }
}
