/*
 * Implementers report which licensed product they require, as a LicenceDetails.Products value.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public interface ILicenceRestrictedView
    {
        LicenceDetails.Products LicenceProductRequired();
    }
}
