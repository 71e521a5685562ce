using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System.Collections.Generic;
using static EVVONEX.PELMEVEL.ProtoData.Parse.As;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Prize definition for a span of ranking positions. Its reward parameters are expressions, so
	/// their values depend on the context passed to ToDictionary.
	/// </summary>
	public class ProtoPositionReward : ProtoObject
	{
		[ProtoIndex]
		public int Index;
		[ProtoSchema("@min_pos", Type)]
		public int MinPosition;
		[ProtoSchema("@max_pos", Type)]
		public int MaxPosition;
		[ProtoSchema("@friendly_name", Type)]
		public LocalizedString FriendlyName;
		[ProtoSchema("rewards.*", Type)]
		public List<RandomItem> RewardItems;

		/// <summary>
		/// Returns the position string. If this spans multiple positions, it will be displayed as X - Y.
		/// </summary>
		public string GetPositionString()
		{
			// This check runs before the -1 check, so a single position is always printed as one
			// number.
			if (MinPosition == MaxPosition)
			{
				return MinPosition.ToString(); // Only one position, no range concatenation
			}

			if (MinPosition == -1)
			{ 
				return MaxPosition + "+"; // Unbounded; MinPos is -1
			}

			// Full pos string
			return $"{MaxPosition} - {MinPosition}";
		}

		/// <summary>
		/// Builds the data that scripts read. RewardItems must not be null, or the foreach throws.
		/// </summary>
		public Dictionary<string, object> ToDictionary(IScriptInspectable context_)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();

			result["index"] = Index;
			result["min_pos"] = MinPosition;
			result["max_pos"] = MaxPosition;

			List<Dictionary<string, object>> rewards = new List<Dictionary<string, object>>();
			foreach (var randomItem in RewardItems)
			{
				// Evaluate the parameters first.
				var rewardItem = randomItem.Params.Evaluate(context_);
				// Each call evaluates the parameters again against context_. The result is a fresh
				// dictionary per item, so changing "value" below does not touch the definition.
				string type = rewardItem.GetOrDefaultAs<string>("type");

				// Figurines output the character name as their value
				ProtoSimObject proto = randomItem.Proto as ProtoSimObject;
				// Only figurines whose Proto is a ProtoSimObject get the name. Any other reward
				// keeps its evaluated "value".
				if (type == "figurine" && proto != null)
				{
					rewardItem["value"] = proto.Name;
				}
				rewards.Add(rewardItem);
			}
			result["rewards"] = rewards;

			return result;
		}
	}
}
