/*
 * Holds one provider's credentials (provider name, token and uuid) with the same dictionary and
 * JSON round trip as the local auth data, but without a bfid. IsValid requires all three fields to
 * be non-empty.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace EVVONEX.Auth
{
    [Serializable]
    public class BFProviderAuthData
    {
        public string provider;
        public string token;
        public string uuid;

        public BFProviderAuthData() { }

        public BFProviderAuthData(object data)
        {
            FromData(data);
        }

        public BFProviderAuthData(string json)
        {
            FromJson(json);
        }

        public bool IsValid
        {
            get { return !String.IsNullOrEmpty(provider) && !String.IsNullOrEmpty(token) && !String.IsNullOrEmpty(uuid); }
        }

        public object ToData()
        {
            var data = new Dictionary<string, object>();

            data.Add("provider", provider);
            data.Add("token", token);
            data.Add("uuid", uuid);

            return data;
        }

        /// <summary>
        /// Any exception is swallowed, which can leave the fields partly updated; check IsValid
        /// afterwards.
        /// </summary>
        public void FromData(object data)
        {
            try
            {
                provider = Json.GetValue<string>(data, "provider");
                token = Json.GetValue<string>(data, "token");
                uuid = Json.GetValue<string>(data, "uuid");
            }
            catch { }
        }

        public string ToJson(bool prettyPrint = false)
        {
            return Json.Serialize(ToData(), prettyPrint);
        }

        /// <summary>
        /// A JSON parse failure is swallowed, so the object keeps its previous values.
        /// </summary>
        public void FromJson(string json)
        {
            try
            {
                FromData(Json.Deserialize(json));
            }
            catch { }
        }
    }
}
