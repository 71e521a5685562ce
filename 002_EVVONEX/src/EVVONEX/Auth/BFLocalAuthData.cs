/*
 * Holds an account identity of bfid, token, provider and providerUUID, and converts it to and from
 * a dictionary or a JSON string. IsValid needs all four fields non-empty. Parsing swallows errors,
 * so callers check IsValid.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

namespace EVVONEX.Auth
{
    [Serializable]
    public class BFLocalAuthData
    {
        public string bfid;
        public string token;
        public string provider;
        public string providerUUID;

        public BFLocalAuthData() { }

        public BFLocalAuthData(object data)
        {
            FromData(data);
        }

        public BFLocalAuthData(string json)
        {
            FromJson(json);
        }

        public bool IsValid
        {
            get { return !String.IsNullOrEmpty(bfid) && !String.IsNullOrEmpty(token) && !String.IsNullOrEmpty(provider) && !String.IsNullOrEmpty(providerUUID); }
        }

        public object ToData()
        {
            var data = new Dictionary<string, object>();

            data.Add("bfid", bfid);
            data.Add("token", token);
            data.Add("provider", provider);
            // providerUUID is stored under the key "uuid", which FromData reads back.
            data.Add("uuid", providerUUID);

            return data;
        }

        /// <summary>
        /// Any exception is swallowed. Fields assigned before it keep their new values and the rest
        /// keep their old ones, so only IsValid says whether the data is usable.
        /// </summary>
        public void FromData(object data)
        {
            try
            {
                bfid = Json.GetValue<string>(data, "bfid");
                token = Json.GetValue<string>(data, "token");
                provider = Json.GetValue<string>(data, "provider");
                providerUUID = Json.GetValue<string>(data, "uuid");
            }
            catch { }
        }

        public string ToJson(bool prettyPrint = false)
        {
            return Json.Serialize(ToData(), prettyPrint);
        }

        /// <summary>
        /// A JSON parse failure is swallowed as well, leaving the fields unchanged.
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
