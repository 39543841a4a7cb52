namespace braratro.Ralbelix.Client.Api.Enums
{
	/// <summary>
	/// Reward types of the service's marketing offers.
	/// </summary>
	public enum EActionType
	{
		Discount,
		Present,
		Coins,
		Qr
	}
}
