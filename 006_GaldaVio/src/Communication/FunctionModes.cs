/*
 * Numbered function modes, with NotSet as zero, the enum's default value.
 */
namespace GaldaVio.Communication
{
	public enum FunctionModes
	{
		NotSet = 0,
		ControlAndReadout = 1,
		PrintOutStation = 2,
		TimeMaster = 3,
		ControlStation = 4,
		ReadoutStation = 5
	}
}
