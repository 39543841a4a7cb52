using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.Models
{
	/// <summary>
	/// The JSON that the guest's QR code holds.
	/// </summary>
	public class ModelQr
	{
		[JsonProperty("phone")]
		public string Phone { get; set; }
	}
}
