namespace GaldaVio.Base
{
	/// <summary>
	/// Values follow declaration order from 0, so None is the default.
	/// </summary>
	public enum BackChannelRadio
	{
		// Other names the callers give the default (no back channel), before and after None so
		// that the runtime's search of the sorted names lands on None (ToString gives it).
		Off = None, Normal = None, Fixed = None, Auto = None,
		None = 0,
		Forbidden = None,
		SendLast,
		SendAll,
		SendUnsent,
	}
}
