using System;

namespace braratro.Ralbelix.Client.Api.Models
{
	/// <summary>
	/// Kept by the front in the payment context from CollectData to Pay.
	/// </summary>
	[Serializable]
	public class CustomData
	{
		public CustomData(bool isOfflineMode)
		{
			IsOfflineMode = isOfflineMode;
		}

		public bool IsOfflineMode { get; set; }
	}
}
