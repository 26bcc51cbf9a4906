/*
 * Names four explicit numeric codes; 126 is skipped between OFF and RDO.
 */
namespace GaldaVio.Base
{
	public enum SiacFunctionCodes
	{
		BT = 123,
		ON = 124,
		OFF = 125,
		RDO = 127,
	}
}
