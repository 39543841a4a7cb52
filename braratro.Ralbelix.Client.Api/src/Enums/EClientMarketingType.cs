/*
 * The four kinds of marketing item that ModelRalbelixActions.Type records.
 */
namespace braratro.Ralbelix.Client.Api.Enums
{
	public enum EClientMarketingType
	{
		Presents,
		Actions,
		Recurrents,
		Contests
	}
}
