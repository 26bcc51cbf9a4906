/*
 * Lists five flag states; a default-initialized FlagValues reads as NotDefined.
 */
namespace GaldaVio.ConfigPlus
{
    enum FlagValues
    { 
        NotDefined,
        NotAllowed,
        CanBeModified,
        MustBeSet,
        MustNotBeSet
    }

}
