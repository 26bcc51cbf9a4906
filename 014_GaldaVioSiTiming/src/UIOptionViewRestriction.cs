/*
 * Combo-box option for choosing a view restriction or none. GetValues offers null first, then each
 * enum member in the order Enum.GetValues returns them.
 */
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    public class UIOptionViewRestriction : UIOptionComboBox<ViewRestriction?>
    {
        public UIOptionViewRestriction()
            : base("View Restriction", "ViewRestriction", null, false)
        { }

        protected override ViewRestriction?[] GetValues()
        {
            List<ViewRestriction?> resrictions = new List<ViewRestriction?>();
            resrictions.Add(null);

            foreach (ViewRestriction v in Enum.GetValues(typeof(ViewRestriction)))
                resrictions.Add(v);

            return resrictions.ToArray();
        }

        protected override ViewRestriction? ParseValue(string value)
        {
            // A null or empty stored string maps back to null; any other string is parsed by
            // member name, and Enum.Parse throws when it names no member.
            return string.IsNullOrEmpty(value) ? null : (ViewRestriction?)Enum.Parse(typeof(ViewRestriction), value);
        }
    }
}
