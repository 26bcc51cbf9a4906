namespace GaldaVio.SiReader
{
	/// <summary>
	/// Values are explicit with gaps, and no member is 0, so default(StationMode) is unnamed.
	/// </summary>
	public enum StationMode
	{
		Siac = 1,
		Control = 2,
		Start = 3,
		Finish = 4,
		ReadSiCards = 5,
		Clear = 7,
		Check = 10,
		Printout = 11,
		StartTrigger = 12,
		FinishTrigger = 13,
	}
}
