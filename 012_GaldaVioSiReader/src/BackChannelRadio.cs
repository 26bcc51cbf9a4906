namespace GaldaVio.Base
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
		// Other names the callers give the default (no back channel).
		Off = None, Normal = None, Fixed = None, Auto = None, Forbidden = None,
	}
}
