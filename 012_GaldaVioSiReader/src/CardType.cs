namespace GaldaVio.SiReader
{
	/// <summary>
	/// Values follow declaration order, so inserting a member renumbers later ones.
	/// </summary>
	public enum CardType
	{
		Card5,
		Card6,
		Card6star,
		Card8,
		Card9,
		pCard,
		tCard,
		Card10,
		Card11,
		Siac,
		fCard,
	}
}
