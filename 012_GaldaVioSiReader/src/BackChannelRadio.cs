namespace GaldaVio.SiReader
{
	/// <summary>
	/// Values follow declaration order from 0, so None is the default.
	/// </summary>
	public enum BackChannelRadio
	{
		None,
		SendLast,
		SendAll,
		SendUnsent,
	}
}
