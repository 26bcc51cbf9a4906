/*
 * Defines three named values; Unknown comes first, so it is the default.
 */
namespace GaldaVio
{
    public enum ItemSource { Unknown, Gps, SiCard }
}
