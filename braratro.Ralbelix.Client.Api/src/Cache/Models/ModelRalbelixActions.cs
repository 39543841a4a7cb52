using braratro.Ralbelix.Client.Api.Enums;

namespace braratro.Ralbelix.Client.Api.Cache.Models
{
	/// <summary>
	/// A gift or promotion chosen at payment, given on the service when the order is closed.
	/// </summary>
	public class ModelRalbelixActions
	{
		public ModelRalbelixActions(EClientMarketingType type, string name, string phoneNumber, string id, string externalId, string rewardType)
		{
			Type = type;
			Name = name;
			PhoneNumber = phoneNumber;
			Id = id;
			ExternalId = externalId;
			RewardType = rewardType;
		}

		public EClientMarketingType Type { get; set; }
		public string Name { get; set; }
		public string PhoneNumber { get; set; }
		public string Id { get; set; }
		public string ExternalId { get; set; }
		public string RewardType { get; set; }
	}
}
