/*
 * Provides an XML editor for a category type config that each subclass reads from, and saves to,
 * its own record. OpenViewShowData fills the editor from CurrentRawConfig. ExtraValidation
 * deserialises the text and checks that a CategoryType can be built with the subclass's field
 * size. SaveQuestions asks for confirmation when a saved config is being cleared, and NewConfig
 * gives the deserialised config, or null for empty text.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using CategoryTypeConfig = GaldaVio.SiTimingBase.CategoryTypeConfig;

namespace GaldaVio.SiTiming
{
    public abstract class ModifyCategoryTypeConfigRawViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetSingleton
    {
        private readonly int categoryFieldSize;
        protected abstract string CurrentRawConfig { get; }

        public ModifyCategoryTypeConfigRawViewBase(SiTiming application, View parentView, int categoryFieldSize) : base(application, parentView, false)
        {
            this.categoryFieldSize = categoryFieldSize;
        }

        private XmlEditor<CategoryTypeConfig.CategoryTypeConfig> categoryTypeConfig;

        protected override void DelayedBuild()
        {
            // The editor is tied to the CategoryTypeConfig.xsd schema.
            categoryTypeConfig = new XmlEditor<CategoryTypeConfig.CategoryTypeConfig>(this, "CategoryTypeConfig.xsd");
            categoryTypeConfig.Text = "Category Type";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            categoryTypeConfig.Value = CurrentRawConfig;
        }

        protected override bool ExtraValidation()
        {
            bool ok = base.ExtraValidation();
            // Empty text passes, since it stands for deleting the config; text the editor has
            // already flagged is not parsed again, so its existing error stays shown.
            if (!string.IsNullOrEmpty(categoryTypeConfig.Value) && string.IsNullOrEmpty(categoryTypeConfig.ValidationError))
            {
                try
                {
                    CategoryType categoryType = CategoryType.GetCategoryType(XmlSerialisationHelper.Deserialise<CategoryTypeConfig.CategoryTypeConfig>(categoryTypeConfig.Value), categoryFieldSize);
                    if (categoryType == null)
                    {
                        categoryTypeConfig.ValidationError = "Failed to create Category Type object.";
                        ok = false;
                    }
                }
                catch (Exception e)
                {
                    categoryTypeConfig.ValidationError = Application.ExceptionMessage(e);
                    ok = false;
                }
            }

            return ok;
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> l = new List<MultipleQuestion>(base.SaveQuestions);
                // Confirmation is asked for only when the editor is empty and a config was saved
                // before.
                if (string.IsNullOrEmpty(categoryTypeConfig.Value) && !string.IsNullOrEmpty(CurrentRawConfig))
                {
                    l.Add(new MultipleQuestion(CommonFunctions.FullDeleteQuestion("Delete previously saved configuration?"), true));
                }
                return l.ToArray();
            }
        }

        protected CategoryTypeConfig.CategoryTypeConfig NewConfig
        {
            get
            {
                // Empty text gives null, and the subclasses store that null as the new config.
                return !string.IsNullOrEmpty(categoryTypeConfig.Value) ? XmlSerialisationHelper.Deserialise<CategoryTypeConfig.CategoryTypeConfig>(categoryTypeConfig.Value) : null;
            }
        }
    }
}
