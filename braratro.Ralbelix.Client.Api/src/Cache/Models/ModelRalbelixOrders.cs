namespace braratro.Ralbelix.Client.Api.Cache.Models
{
	/// <summary>
	/// The guest and the redemption chosen for an order, carried from CollectData to
	/// OnPaymentAdded and Pay.
	/// </summary>
	public class ModelRalbelixOrders
	{
		public ModelRalbelixOrders(string idHold, string name, string phoneNumber, float coins, float withdrawCoins, bool isSavingUpCoins, decimal sum)
		{
			IdHold = idHold;
			Name = name;
			PhoneNumber = phoneNumber;
			Coins = coins;
			WithdrawCoins = withdrawCoins;
			IsSavingUpCoins = isSavingUpCoins;
			Sum = sum;
		}

		public string IdHold { get; set; }
		public string Name { get; set; }
		public string PhoneNumber { get; set; }
		public float Coins { get; set; }
		public float WithdrawCoins { get; set; }
		public bool IsSavingUpCoins { get; set; }
		public decimal Sum { get; set; }
	}
}
