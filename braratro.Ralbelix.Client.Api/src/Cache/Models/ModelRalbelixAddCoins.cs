namespace braratro.Ralbelix.Client.Api.Cache.Models
{
	/// <summary>
	/// A credit for an order sum that waits to be sent, with the count of failed sends.
	/// </summary>
	public class ModelRalbelixAddCoins
	{
		public ModelRalbelixAddCoins(string phoneNumber, decimal sum)
		{
			PhoneNumber = phoneNumber;
			Sum = sum;
		}

		public string PhoneNumber { get; set; }
		public decimal Sum { get; set; }
		public int NumberOfAttempts { get; set; }
	}
}
