using System.Collections.Generic;

using Newtonsoft.Json;

using Quavarel;

namespace Catastrophe
{
	/// <summary>
	/// A reward for watching a video ad (a row of StaticData/AdRewards): what it gives, how long its effect lasts
	/// and how long before it can be watched for again (both in seconds).
	/// </summary>
	public class AdRewardData : IAwardable
	{
		#region IAwardable
		public string ID { get; set; }
		public string Category { get; set; }
		public string Item { get; set; }
		public string Value { get; set; }
		public string Context { get; set; }
		public Dictionary<string, string> MetaData { get; set; }

		[JsonIgnore]
		public double Quantity
		{
			get
			{
				double quantity;
				return double.TryParse(Value, out quantity) ? quantity : double.NaN;
			}
		}
		#endregion

		public double duration;
		public double cooldown;
		public string SpriteID;
		public string DescriptionID;
	}
}
