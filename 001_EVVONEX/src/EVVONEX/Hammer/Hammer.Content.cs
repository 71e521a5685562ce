using System.Collections;
using EVVONEX.Unity;
using UnityEngine;

namespace EVVONEX.Hammer
{
    /// <summary>The content the game downloads: the server's asset manifest, whose bundles the town's content check fetches.</summary>
    public partial class Hammer
    {
        /// <summary>Reads the asset manifest the server at url_ offers; its bundles are then fetched by hash from url_/content.</summary>
        private static IEnumerator LoadContentManifest(string url_)
        {
            var www = new WWW(url_ + "/content/manifest");
            while (!www.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("Hammer: no content manifest: " + www.error);
                yield break;
            }
            AssetManager.AssetUrlBase = url_ + "/content";
            AssetManager.Manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetManifest>(www.text);
        }
    }
}
