/*
 * Cache writer for a Class. A refresh by id looks the class up within the cached Event and returns
 * null when no Event is cached.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DataTableCacheSetClass : DataTableCacheSetBaseSiTiming<Class>
    {
        public DataTableCacheSetClass(WinBase.View<SiTiming> view, Class classObj)
            : base(view, classObj)
        {
        }

        protected override DataTable DoRefresh(Guid id)
        {
            Event eventObj = DataTableCacheGet<Event>();
            if (eventObj == null)
            {
                return null;
            }
            return Class.GetById(eventObj, id);
        }
    }
}
