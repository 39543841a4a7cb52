using System;

namespace braratro.Ralbelix.Client.Api.Models
{
	/// <summary>
	/// Kept by the front with the payment, so that ReturnPayment can undo Pay.
	/// </summary>
	[Serializable]
	public class ModelRollbackData
	{
		public ModelRollbackData(string phoneNumber)
		{
			PhoneNumber = phoneNumber;
		}

		public string PhoneNumber { get; set; }
		public string AddCoinsTransactionId { get; set; }
		public string WithdrawCoinsTransactionId { get; set; }
	}
}
