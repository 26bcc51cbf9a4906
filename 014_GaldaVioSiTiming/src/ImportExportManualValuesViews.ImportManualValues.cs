using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public static partial class ImportExportManualValuesViews
    {
        private partial class ImportManualValues
        {
            /// <summary>
            /// Collects the results of one import; the choices of each prototype that has a fixed
            /// list are kept by field number, so a value can be checked against them.
            /// </summary>
            public ImportManualValues(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, ManualValuePrototype[] prototypes, bool addToExisting)
                : base(view.Application, view.GetName(), CountType.Imported, CountType.Overwritten, CountType.Error)
            {
                this.view = view;
                this.prototypes = prototypes;
                this.addToExisting = addToExisting;
                this.choices = new Dictionary<int, ManualValuePrototype.ManualValueChoice[]>();
                for (int fieldNo = 0; fieldNo < prototypes.Length; fieldNo++)
                {
                    if (prototypes[fieldNo].GotChoices)
                    {
                        this.choices.Add(fieldNo, prototypes[fieldNo].ChoiceValues);
                    }
                }
                this.classesForCoordinatedRecalc = new List<Class>();
            }
        }
    }
}
