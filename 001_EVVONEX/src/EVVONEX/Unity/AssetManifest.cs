/*
 * Lists the bundles, each with its hash, packed flag, name and asset names. Both lookups return
 * the first match in list order, or null when none matches.
 */
using System.Collections.Generic;

namespace EVVONEX.Unity
{
	/// <summary>
	/// The bundles on offer and the assets each holds.
	/// </summary>
	public class AssetManifest
	{
		public class DownloadEntry
		{
			public string hash;
			public bool packed;
		}

		public class BundleEntry : DownloadEntry
		{
			public string name;
			public List<string> assets = new List<string>();
		}

		public List<BundleEntry> bundles = new List<BundleEntry>();

		public BundleEntry GetBundleByName( string name )
		{
			return bundles.Find( b => b.name == name );
		}

		public BundleEntry GetBundleContainingAsset( string assetName )
		{
			// If an asset appears in several bundles, the earliest bundle in the list wins.
			return bundles.Find( b => b.assets.Contains( assetName ) );
		}
	}
}
