/*
 * Edits a skin links text as XML checked against a schema, picking the per-event or combined-event
 * links type from the constructor flag. The base class puts the stored text into SkinText on open
 * and writes it back on save.
 */
using GaldaVio.Base;
using GaldaVio.Base.SkinLinks;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyHtmlSkinLinksView : ModifyHtmlSkinViewBase
    {
        private XmlEditor<SkinLinks> skinLinks;

        public ModifyHtmlSkinLinksView(SiTiming application, View parentView, bool combinedEvent) : base(application, parentView, combinedEvent ? HtmlSkinTextType.LinksCombinedEvent : HtmlSkinTextType.Links)
        {
        }
        

        protected override void DelayedBuild()
        {
            this.skinLinks = new XmlEditor<SkinLinks>(this, "SkinLinks.xsd");
            // The editor caption is the formatted name of the chosen text type.
            this.skinLinks.Text = CommonFunctions.FormatEnumName(this.TextType.ToString());
        }

        protected override string SkinText
        {
            get
            {
                return this.skinLinks.Value;
            }
            set
            {
                this.skinLinks.Value = value;
            }
        }
    }
}
