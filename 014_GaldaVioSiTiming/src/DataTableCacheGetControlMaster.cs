/*
 * Adds control master access and a deletion notice to the event cache; both pass the control
 * master type to the inherited generic helpers.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class DataTableCacheGetControlMaster : DataTableCacheGetEvent
  {
    public DataTableCacheGetControlMaster(View view)
      : base(view)
    {
    }

    public GaldaVio.SiTimingBase.ControlMaster ControlMaster
    {
      get { return GetDataTable<GaldaVio.SiTimingBase.ControlMaster>(); }
    }

    public void ControlMasterDeleted()
    {
      Deleted<ControlMaster>();
    }
  }
}
