namespace braratro.Ralbelix.Client.Api.Helpers
{
	public static class DecimalHelper
	{
		/// <summary>
		/// The given percent of the value: 50 percent of 320 is 160.
		/// </summary>
		public static decimal GetPercent(this decimal value, int percent)
		{
			return value * percent / 100;
		}
	}
}
