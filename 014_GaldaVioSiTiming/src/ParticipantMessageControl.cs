/*
 * Provides two spin boxes on a view: one sets a font size that is pushed to every registered
 * IFontSizeSettable label, and the other sets how many seconds a participant message stays up.
 * Callers register labels with AddFontControl, call MessageDisplay when a message appears and poll
 * RemoveMessage to learn when it has expired. Start clears the timestamp and reapplies fonts, and
 * OpenViewShowData and any font size change reapply the size to all labels inside a smooth redraw.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    public class ParticipantMessageControl : IControl
    {
        private View view;
        private SpinBox fontSize;
        private SpinBox secondsToDisplayFor;
        /// <summary>
        /// Null means no message is being timed, so RemoveMessage returns false until
        /// MessageDisplay sets it.
        /// </summary>
        private DateTime? messageLastDisplayed = null;
        private List<IFontSizeSettable> labelsForFontSize = new List<IFontSizeSettable>();

        public ParticipantMessageControl(View view)
        {
            this.view = view;

            fontSize = new SpinBox(view);
            fontSize.Text = "Font Size";
            // The BigLabel size is a float, so it is rounded and cast because the spin box takes
            // an int.
            fontSize.SetRange((int)Math.Round(Fonts.BigLabel.Size), 6, 72, 1);
            fontSize.ChangeDelegate = ChangeFontSize;

            secondsToDisplayFor = new SpinBox(view);
            secondsToDisplayFor.Text = "Seconds to Display Messages";
            secondsToDisplayFor.SetRange(10, 1, 100, 1);
        }

        private void ChangeFontSize()
        {
            ConfigureFonts();
        }

        private void ConfigureFonts()
        {
            view.RedrawSmoothly(delegate()
            {
                foreach (IFontSizeSettable label in labelsForFontSize)
                    label.FontSize = fontSize.Value;
            });
        }

        public void AddFontControl(IFontSizeSettable label)
        {
            labelsForFontSize.Add(label);
            // The size is applied at once only while this view is open; otherwise it is applied
            // when ConfigureFonts next runs.
            if (view.Application.CurrentOpenView == view)
                label.FontSize = fontSize.Value;
        }

        public void OpenViewShowData()
        {
            ConfigureFonts();
        }

        public void Start()
        {
            messageLastDisplayed = null;
            ConfigureFonts();
        }

        public void MessageDisplay()
        {
            messageLastDisplayed = DateTime.Now;
        }

        public bool RemoveMessage()
        {
            if (messageLastDisplayed != null)
                if (messageLastDisplayed.Value + TimeSpan.FromSeconds(secondsToDisplayFor.Value) < DateTime.Now)
                {
                    // Clearing the timestamp makes the method return true only once per displayed
                    // message.
                    messageLastDisplayed = null;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// The setter is write-only and always switches both spin boxes together.
        /// </summary>
        public bool Visible
        {
            set
            {
                fontSize.Visible = value;
                secondsToDisplayFor.Visible = value;
            }
        }

        public bool Enabled
        {
            set
            {
                fontSize.Enabled = value;
                secondsToDisplayFor.Enabled = value;
            }
        }
    }
}
