/*
 * Shows one category field that is either free text or a fixed drop-down list, depending on a
 * category type fetched through a delegate. Configure must be called to fetch and cache the type
 * before Value, Enabled, Validate and SaveQuestions follow it. A null type leaves Configure
 * showing neither field and makes Value read and write the free-text box. ReloadData is registered
 * with the view's transaction reload and throws if the type no longer equals the cached one.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
   public class CategoryControl<T>
      where T : DataTableCacheGetCombinedEvent {
      public delegate CategoryType GetCategoryTypeDelegate();

      private GetCategoryTypeDelegate getCategoryType;
      private TextBoxText categoryFree;
      private DropDownList<string> categoryFixed;
      /// <summary>
      /// Cached by Configure and read by every other member, so it may be out of date until
      /// Configure runs again.
      /// </summary>
      private CategoryType categoryType;

// constructors
      public CategoryControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase, GetCategoryTypeDelegate getCategoryType) {
         this.getCategoryType = getCategoryType;

         view.AddTransactionReloadData(ReloadData);

         categoryFree = new TextBoxText(layoutBase) {
            Required = false
         };

         categoryFixed = new DropDownList<string>(layoutBase) {
            Required = false,
            BlankMode = DropDownListBlankMode.PickFirstOnClear,
            GetData = GetCategoryFixedData
         };
      }

      public void Configure() {
         categoryType = getCategoryType();

         // At most one of the two fields is visible; with a null type both are hidden.
         categoryFree.Visible = categoryType != null && !categoryType.ShouldUseFixedList;
         categoryFixed.Visible = categoryType != null && categoryType.ShouldUseFixedList;

         if (categoryType != null) {
            categoryFree.Label = categoryType.Label;
            categoryFixed.Label = categoryType.Label;
            categoryFree.CapsLock = categoryType.CategoryCapsLock;
            // Refreshing makes the drop-down rebuild its list from the type that was just cached.
            categoryFixed.RefreshData();
         }
      }

      private DropDownList<string>.DropDownListData[] GetCategoryFixedData() {
         List<DropDownList<string>.DropDownListData> ret = new List<DropDownList<string>.DropDownListData>();

         // With no cached type the list is empty.
         if (categoryType != null) {
            foreach (string category in categoryType.ValidCategories) {
               ret.Add(new DropDownList<string>.DropDownListData(category));
            }
         }

         return ret.ToArray();
      }

      private void ReloadData() {
         CategoryType newCategoryType = getCategoryType();
         // A change in category type since Configure is treated as an error and is not applied
         // quietly.
         if (!CategoryType.CategoryTypesEqual(newCategoryType, categoryType)) {
            throw new InvalidOperationException("Category Type has changed.");
         }

         categoryType = newCategoryType;
      }

// properties
      public string Value {
         get {
            // Routing follows the cached type, so the fixed list is used only when a type is
            // present and asks for one.
            if (categoryType != null && categoryType.ShouldUseFixedList)
            {
               return categoryFixed.Value;
            }
            return categoryFree.Value;
         }
         set {
            if (categoryType != null && categoryType.ShouldUseFixedList)
            {
               categoryFixed.Value = value;
            } else
            {
               categoryFree.Value = value;
            }
         }
      }

      public bool Enabled {
         set {
            // With no cached type this setter changes neither field.
            if (categoryType != null) {
               if (categoryType.ShouldUseFixedList)
               {
                  categoryFixed.Enabled = value;
               }
               else
               {
                  categoryFree.Enabled = value;
               }
            }
         }
      }

      public bool Validate() {
         bool ret = true;

         // Only free text is checked against the type; the fixed list offers only the type's
         // ValidCategories.
         if (categoryType != null && !categoryType.ShouldUseFixedList && !categoryType.ValidCategory(categoryFree.Value)) {
            categoryFree.ValidationError = categoryType.Label + " is not valid.";
            ret = false;
         }

         return ret;
      }

      public MultipleQuestion[] SaveQuestions {
         get {
            List<MultipleQuestion> ret = new List<MultipleQuestion>();

            // A ShouldHave category left blank asks for confirmation instead of failing
            // validation.
            if (categoryType != null && categoryType.CategoryRequired == SiTimingBase.RequiredField.ShouldHave && string.IsNullOrEmpty(Value)) {
               ret.Add(new MultipleQuestion(categoryType.Label + " has been left blank. Continue?", true));
            }

            return ret.ToArray();
         }
      }

   }
}
