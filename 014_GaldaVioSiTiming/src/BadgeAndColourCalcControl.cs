/*
 * Manages two pairs of check boxes that choose whether badge times and colour standards are
 * calculated, and turns them into export settings. Configure ticks both main boxes and works out
 * from the given classes and courses whether each calculation applies. ShowHide then shows a pair
 * only when it applies and the control is active, and shows each sub-option only while its main
 * box is ticked. The getters report None whenever a calculation is inactive, does not apply or is
 * unticked, so callers can read them without checking visibility.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class BadgeAndColourCalcControl
    {
        /// <summary>
        /// Set only by Configure. Until then it is false, which keeps both calculations hidden and
        /// reporting None.
        /// </summary>
        bool badgeCalcApplies;
        bool colourCalcApplies;
        /// <summary>
        /// Starts true; the Active setter can switch the whole control off.
        /// </summary>
        bool active = true;
        CheckBox badgeCalc;
        CheckBox badgeCalcLevelA;
        CheckBox colourCalc;
        CheckBox colourCalcMenAndWomens;

        public BadgeAndColourCalcControl(LayoutBase layoutBase)
        {
            LayoutPanel p1 = new LayoutPanel(layoutBase, true);

            badgeCalc = new CheckBox(p1);
            badgeCalc.Text = "Calculate Badge Times?";
            // Ticking or unticking a main box runs ShowHide again, so its sub-option appears or
            // disappears.
            badgeCalc.ChangeDelegate = ChangeBadgeCalc;
            badgeCalcLevelA = new CheckBox(p1);
            badgeCalcLevelA.Label = "Championship Badge? (Level A)";

            LayoutPanel p2 = new LayoutPanel(layoutBase, true);

            colourCalc = new CheckBox(p2);
            colourCalc.Text = "Calculate Colour Standards?";
            colourCalc.ChangeDelegate = ChangeColourCalc;
            colourCalcMenAndWomens = new CheckBox(p2);
            colourCalcMenAndWomens.Text = "Separate Men's and Women's standards?";
        }
        
        private void ChangeBadgeCalc()
        {
            ShowHide();
        }

        private void ChangeColourCalc()
        {
            ShowHide();
        }

        public void Configure(IAllCoursesAndClasses courseClassSelectionHelper)
        {
            badgeCalc.Value = true;
            colourCalc.Value = true;

            // Applicability is recomputed from scratch on each call, so nothing carries over from
            // a previous configuration. With a null helper both stay false and the control shows
            // nothing.
            badgeCalcApplies = false;
            colourCalcApplies = false;

            if (courseClassSelectionHelper != null)
            {
                // Badge times are checked only against classes, while colour standards can apply
                // to a class or a course. One matching item is enough: a single qualifying class
                // among twenty sets badgeCalcApplies.
                foreach (Class c in courseClassSelectionHelper.AllClasses)
                {
                    if (BadgeCalcHelper.EventApplies(c.Event) && BadgeCalcHelper.ClassTypeToUse(c) != BadgeCalcHelper.ClassType.None)
                    {
                        badgeCalcApplies = true;
                    }
                    if (ColourCalcHelper.EventApplies(c.Event) && ColourCalcHelper.CourseClassTypeToUse(c) != ColourCalcHelper.CourseClassType.NotColour)
                    {
                        colourCalcApplies = true;
                    }
                }
                foreach (Course c in courseClassSelectionHelper.AllCourses)
                {
                    if (ColourCalcHelper.EventApplies(c.Event) && ColourCalcHelper.CourseClassTypeToUse(c) != ColourCalcHelper.CourseClassType.NotColour)
                    {
                        colourCalcApplies = true;
                    }
                }
            }

            ShowHide();
        }

        public BadgeStandardsExport BadgeCalc
        {
            get
            {
                if (!active || !badgeCalcApplies || !badgeCalc.Value)
                {
                    return BadgeStandardsExport.None;
                }
                else if (badgeCalcLevelA.Value)
                {
                    return BadgeStandardsExport.LevelA;
                }
                else
                {
                    return BadgeStandardsExport.LevelA;
                }
            }
            // The setter only writes the boxes; applicability and the active flag still decide
            // what the getter returns.
            set
            {
                badgeCalc.Value = value != BadgeStandardsExport.None;
                badgeCalcLevelA.Value = value == BadgeStandardsExport.LevelA;
            }
        }

        public ColourStandardsExport ColourCalc
        {
            get
            {
                if (!active || !colourCalcApplies || !colourCalc.Value)
                {
                    return ColourStandardsExport.None;
                }
                else if (colourCalcMenAndWomens.Value)
                {
                    return ColourStandardsExport.SeparateMensAndWomensStandards;
                }
                else
                {
                    return ColourStandardsExport.SingleStandard;
                }
            }
            set
            {
                colourCalc.Value = value != ColourStandardsExport.None;
                colourCalcMenAndWomens.Value = value == ColourStandardsExport.SeparateMensAndWomensStandards;
            }
        }
        
        /// <summary>
        /// Write-only. It greys out the boxes without changing what they show or report.
        /// </summary>
        public bool Enabled
        {
            set
            {
                badgeCalc.Enabled = value;
                badgeCalcLevelA.Enabled = value;
                colourCalc.Enabled = value;
                colourCalcMenAndWomens.Enabled = value;
            }
        }

        public bool Active
        {
            set
            {
                active = value;
                ShowHide();
            }
        }

        private void ShowHide()
        {
            badgeCalc.Visible = active && badgeCalcApplies;
            badgeCalcLevelA.Visible = active && badgeCalcApplies && badgeCalc.Value;
            colourCalc.Visible = active && colourCalcApplies;
            colourCalcMenAndWomens.Visible = active && colourCalcApplies && colourCalc.Value;
        }
    }
    
}
