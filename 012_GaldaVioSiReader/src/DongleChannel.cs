/*
 * Two channel choices with implicit values Red = 0 and Blue = 1.
 */
namespace GaldaVio.SiReader
{
	public enum DongleChannel
	{
		Red,
		Blue,
	}
}
