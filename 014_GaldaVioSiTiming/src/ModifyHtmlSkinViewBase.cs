/*
 * Shared base for the skin text editors. On open it fetches the event's text for the fixed text
 * type and pushes it into the subclass's editor through SkinText. On save it reads SkinText back,
 * stores it on the event and saves the event in one transaction, so subclasses only build a
 * control and map SkinText to it.
 */
using System;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;


namespace GaldaVio.SiTiming
{
    public abstract class ModifyHtmlSkinViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        private HtmlSkinTextType textType;
    
        public ModifyHtmlSkinViewBase(SiTiming application, View parentView, HtmlSkinTextType textType) : base(application, parentView, false)
        {
            this.textType = textType;
        }

        protected HtmlSkinTextType TextType
        {
            get
            {
                return this.textType;
            }
        }

        public override string GetName()
        {
            return "Modify " + CommonFunctions.FormatEnumName(this.textType.ToString());
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            this.SkinText = this.DataTableCacheGet.Event.GetHtmlSkinText(this.textType);
        }

        protected abstract String SkinText
        {
            get;
            set;
        }

        public void Save()
        {
            this.RunTransactionShowErrorOrClose(SaveTransaction);
        }

        /// <summary>
        /// Called only through Save's transaction, so changing the text and saving the event happen
        /// together.
        /// </summary>
        private void SaveTransaction(DataTransaction transaction)
        {
            Event theEvent = this.DataTableCacheGet.Event;
            theEvent.SetHtmlSkinText(this.textType, this.SkinText);
            theEvent.Save(transaction, false, false);
        }
    }
}
