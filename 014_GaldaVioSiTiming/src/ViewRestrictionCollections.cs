/*
 * Declares a view-restriction check and the three kinds of restriction it takes.
 */
namespace GaldaVio.SiTiming
{
    public interface IViewRestrictionView
    {
        bool ViewRestrictionAllowed(ViewRestriction viewRestrictionSet);
    }

    public enum ViewRestriction
    {
        Enquiries,
        Download,
        Collection
    }
}
