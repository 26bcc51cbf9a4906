/*
 * Edits one CSS skin text of the current event as plain text. The constructor flag picks the
 * per-event or combined-event CSS type, and the base class loads and saves that text through
 * SkinText, which maps to the box built in DelayedBuild.
 */
using System;

using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyHtmlSkinCssView : ModifyHtmlSkinViewBase
    {
        private TextBoxText skinCss;

        public ModifyHtmlSkinCssView(SiTiming application, View parentView, bool combinedEvent) : base(application, parentView, combinedEvent ? HtmlSkinTextType.CSSCombinedEvent : HtmlSkinTextType.CSS)
        {

        }

        protected override void DelayedBuild()
        {
            this.skinCss = new TextBoxText(this);
            // Length is set to Int32.MaxValue so a stylesheet of any size fits, and Required is
            // false so the CSS can be saved empty.
            this.skinCss.Length = Int32.MaxValue;
            this.skinCss.Height = 500;
            this.skinCss.Required = false;
        }

        protected override string SkinText
        {
            get
            {
                return this.skinCss.Value;
            }
            set
            {
                this.skinCss.Value = value;
            }
        }
    }
}
