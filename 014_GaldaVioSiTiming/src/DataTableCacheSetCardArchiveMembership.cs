/*
 * Refreshes a card archive membership by id for any view whose cache derives from the card archive
 * cache. It searches the current archive's memberships rather than querying by id.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheSetCardArchiveMembership<T> : DataTableCacheSetBaseSiTiming<T, CardArchiveMembership>
    where T : DataTableCacheGetCardArchive
  {
    /// <summary>
    /// Held as the card archive cache base type, since DoRefresh needs only its CardArchive
    /// property.
    /// </summary>
    private DataTableCacheGetCardArchive dataTableCacheGet;

    public DataTableCacheSetCardArchiveMembership(View<SiTiming, SiTimingDatabase, T> view, CardArchiveMembership cardArchiveMembership)
      : base(view, cardArchiveMembership)
    {
      this.dataTableCacheGet = view.DataTableCacheGet;
    }

    protected override GaldaVio.Data.DataTable DoRefresh(System.Guid id)
    {
      CardArchive cardArchive = this.dataTableCacheGet.CardArchive;
      if (cardArchive == null)
        return null;
      // This linear scan returns the first membership whose ID matches; it returns null when no
      // archive is loaded or no membership matches.
      foreach (CardArchiveMembership archiveMembership in cardArchive.CardArchiveMemberships)
      {
        if (archiveMembership.ID == id)
          return archiveMembership;
      }
      return null;
    }
  }
}
