namespace GaldaVio.Base
{
	/// <summary>
	/// One bit per card type, so that a set of allowed types (an event's CardTypesAllowed) is a
	/// combination of them; None is the empty set.
	/// </summary>
	[System.Flags]
	public enum CardType
	{
		None = 0,
		Card5 = 1,
		Card6 = 2,
		Card6star = 4,
		Card8 = 8,
		Card9 = 16,
		pCard = 32,
		tCard = 64,
		Card10 = 128,
		Card11 = 256,
		Siac = 512,
		fCard = 1024,
		GaldaVio = 2048,
		// Other names the callers give these types.
		SiCard5 = Card5, TypeCard5 = Card5, UL = Card5,
		SiCard6 = Card6,
		SIAC = Siac, SiAC = Siac, CardSiac = Siac, TypeSIAC = Siac, SiacSeries = Siac,
		SiCard10Or11 = Card10 | Card11,
	}
}
