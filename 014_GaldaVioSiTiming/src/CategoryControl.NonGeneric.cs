/*
 * Provides a category input that switches between a free-text box and a fixed drop-down list,
 * depending on the CategoryType passed to Configure. Configure stores the type and sets
 * visibility, labels and list contents. Value, Enabled, Validate and SaveQuestions then route to
 * whichever control that stored type selects. Configure therefore has to run before these members
 * mean anything, and it has to run again whenever the type changes.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class CategoryControl
    {
        private TextBoxText categoryFree;
        private DropDownList<string> categoryFixed;
        /// <summary>
        /// Holds the type from the most recent Configure call; null means no category is shown.
        /// </summary>
        private CategoryType categoryType;

        public CategoryControl( LayoutBase layoutBase )
        {
            this.categoryFree = new TextBoxText( layoutBase );
            this.categoryFree.Required = false;

            this.categoryFixed = new DropDownList<string>( layoutBase );
            this.categoryFixed.Required = false;
            this.categoryFixed.BlankMode = DropDownListBlankMode.AddBlankOption;
        }

        public void Configure( CategoryType categoryType )
        {
            this.categoryType = categoryType;

            // With a type, exactly one control is visible; with null, both are hidden.
            this.categoryFree.Visible = ( categoryType != null && !categoryType.ShouldUseFixedList );
            this.categoryFixed.Visible = ( categoryType != null && categoryType.ShouldUseFixedList );

            if ( categoryType != null )
            {
                this.categoryFree.Label = categoryType.Label;
                this.categoryFixed.Label = categoryType.Label;

                this.categoryFree.CapsLock = categoryType.CategoryCapsLock;

                // The fixed list is loaded from ValidCategories even when the free-text box is the
                // one in use.
                this.categoryFixed.SetDataDirect( categoryType.ValidCategories );
            }
        }

        public string Value
        {
            get
            {
                // With no type, the hidden free-text box is read.
                if ( this.categoryType != null && this.categoryType.ShouldUseFixedList )
                {
                    return this.categoryFixed.Value;
                }
                else
                {
                    return this.categoryFree.Value;
                }
            }
            set
            {
                if ( this.categoryType != null && this.categoryType.ShouldUseFixedList )
                {
                    this.categoryFixed.Value = value;
                }
                else
                {
                    this.categoryFree.Value = value;
                }
            }
        }

        public bool Enabled
        {
            set
            {
                // With no type, setting Enabled does nothing.
                if ( this.categoryType != null )
                {
                    if ( this.categoryType.ShouldUseFixedList )
                    {
                        this.categoryFixed.Enabled = value;
                    }
                    else
                    {
                        this.categoryFree.Enabled = value;
                    }
                }
            }
        }

        public bool Validate()
        {
            bool ok = true;

            if ( this.categoryType != null )
            {
                // Only free text is checked with ValidCategory. The fixed list's values come from
                // ValidCategories, so it is never flagged here.
                if ( !this.categoryType.ShouldUseFixedList && !this.categoryType.ValidCategory( this.categoryFree.Value ) )
                {
                    this.categoryFree.ValidationError = this.categoryType.Label + " is not valid.";
                    ok = false;
                }
            }

            return ok;
        }

        public MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();

                if ( this.categoryType != null )
                {
                    // ShouldHave leaves a blank value saveable but asks the user to confirm rather
                    // than raising an error.
                    if ( this.categoryType.CategoryRequired == RequiredField.ShouldHave && string.IsNullOrEmpty( this.Value ) )
                    {
                        questions.Add( new MultipleQuestion( this.categoryType.Label + " has been left blank. Continue?", true, null, null ) );
                    }
                }

                return questions.ToArray();
            }
        }
    }
}
