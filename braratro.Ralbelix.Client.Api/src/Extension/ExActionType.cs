/*
 * Maps each EActionType to lowercase text; any value other than Discount, Present or Coins, Qr
 * included, falls to the default branch and gives "qr".
 */
using braratro.Ralbelix.Client.Api.Enums;

namespace braratro.Ralbelix.Client.Api.Extension
{
	public static class ExActionType
	{
		/// <summary>
		/// The reward-type text the service sends.
		/// </summary>
		public static string GetString(EActionType actionType)
		{
			switch (actionType)
			{
				case EActionType.Discount:
					return "discount";
				case EActionType.Present:
					return "present";
				case EActionType.Coins:
					return "coins";
				default:
					return "qr";
			}
		}
	}
}
