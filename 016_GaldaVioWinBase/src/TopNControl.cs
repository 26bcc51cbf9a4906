/*
 * Pairs a checkbox with an integer box so the user can restrict results to the top N places. Value
 * is null while the checkbox is unticked and otherwise the box's number. The box is shown and
 * required only while the checkbox is both visible and ticked, which ConfigureTopN recomputes
 * after each change. An optional callback runs after the user toggles the checkbox.
 */
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class TopNControl : IControl
    {

        private ChangeUseTopNDelegate changeUseTopN;
        private CheckBox useTopN;
        private TextBoxInteger topN;
        
        public TopNControl(View view)
        {
            LayoutPanel panel = new LayoutPanel(view, true);

            this.useTopN = new CheckBox(panel);
            this.useTopN.Text = "Restrict to Top N Places?";
            this.useTopN.ChangeDelegate = ChangeUseTopNInternal;
            
            this.topN = new TextBoxInteger(panel);
            // Clearing the box resets it to 3, and it stays hidden until the checkbox is ticked.
            this.topN.ClearValue = 3;
            this.topN.Visible = false;
        }
        
        /// <summary>
        /// Reconfigures before calling the callback so the callback sees the box's updated
        /// visibility.
        /// </summary>
        private void ChangeUseTopNInternal()
        {
            ConfigureTopN();
            if (this.changeUseTopN != null)
            {
                this.changeUseTopN();
            }
        }
        
        public ChangeUseTopNDelegate ChangeUseTopN
        {
            set
            {
                this.changeUseTopN = value;
            }
        }

        private void ConfigureTopN()
        {
            this.topN.Visible = this.useTopN.Visible && this.useTopN.Value;
            this.topN.Required = this.topN.Visible;
        }

        public int? Value
        {
            get
            {
                if (this.useTopN.Value)
                {
                    // A ticked checkbox with empty or unparsable text also returns null.
                    return this.topN.Value;
                }
                return null;
            }
            // Setting null unticks the checkbox and clears the box; either way ConfigureTopN then
            // syncs the box's visibility and requirement.
            set
            {
                this.useTopN.Value = value.HasValue;
                if (value.HasValue)
                {
                    this.topN.Value = value.Value;
                }
                else
                {
                    this.topN.Clear();
                }
                ConfigureTopN();
            }
        }

        public bool Visible
        {
            get
            {
                return this.useTopN.Visible;
            }
            set
            {
                this.useTopN.Visible = value;
                // Hiding the checkbox also hides the box and drops its requirement through
                // ConfigureTopN.
                ConfigureTopN();
            }
        }

        public bool Enabled
        {
            set
            {
                this.useTopN.Enabled = value;
                this.topN.Enabled = value;
            }
        }

        public delegate void ChangeUseTopNDelegate();
    }
}
