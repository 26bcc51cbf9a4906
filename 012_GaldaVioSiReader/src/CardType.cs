namespace GaldaVio.Base
{
	/// <summary>
	/// One bit per card type, so that a set of allowed types (an event's CardTypesAllowed) is a
	/// combination of them; None is the empty set.
	/// </summary>
	[System.Flags]
	public enum CardType
	{
		// Other names the callers give these types stand in ascending order of value, each before
		// the type's own name, which is the last of its value and so the one ToString gives.
		None = 0,
		SiCard5 = Card5, TypeCard5 = Card5, UL = Card5,
		// Card5 as well: its caller adds code - 256 for a code above 255 when this type is
		// allowed, which only Card5 (codes up to 255) needs.
		SiCard6 = Card5,
		Card5 = 1,
		Card6 = 2,
		Card6star = 4,
		Card8 = 8,
		Card9 = 16,
		pCard = 32,
		tCard = 64,
		Card10 = 128,
		Card11 = 256,
		SiCard10Or11 = Card10 | Card11,
		SIAC = Siac, SiAC = Siac, CardSiac = Siac, TypeSIAC = Siac, SiacSeries = Siac,
		Siac = 512,
		fCard = 1024,
		GaldaVio = 2048,
	}
}
