/*
 * Pairs a forename box and a surname box side by side in one panel under a single label, and lets
 * callers treat them as one field. Value builds a ForenameSurname from both boxes, and Required,
 * Visible, Enabled and ExitDelegate apply to both boxes together. Validate and SaveQuestions add
 * the checks and proper-case prompts the two boxes need as a pair.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
   public class ForenameSurnameControl
   {
// fields
      private TextBoxText forename;
      private TextBoxText surname;

// constructors
      public ForenameSurnameControl(LayoutBase layoutBase) {
         // Both boxes go into one panel, so they sit together and only the forename box carries
         // the label.
         LayoutPanel panel = new LayoutPanel(layoutBase, true);
         forename = new TextBoxText(panel) {
            Label = "Forename/Surname",
            Length = 35
         };
         surname = new TextBoxText(panel) {
            Length = 35
         };
      }

// properties
      public ForenameSurname Value {
         get => new ForenameSurname(forename.Value, surname.Value);
         // A null value clears both boxes.
         set {
            if (value != null) {
               forename.Value = value.Forename;
               surname.Value = value.Surname;
            } else {
               forename.Value = null;
               surname.Value = null;
            }
         }
      }

      public bool Required {
         set {
            forename.Required = value;
            surname.Required = value;
         }
      }

      public bool Visible {
         // Reads only the forename box, which the setter always keeps in step with the surname
         // box.
         get => forename.Visible;
         set {
            forename.Visible = value;
            surname.Visible = value;
         }
      }

      public bool Enabled {
         set {
            forename.Enabled = value;
            surname.Enabled = value;
         }
      }

      public bool Validate() {
         bool ret = true;

         // The pair check runs only when the name is optional, and rejects a half-filled name, for
         // example a forename with a blank surname; the error is shown on the surname box.
         if (!forename.Required && string.IsNullOrEmpty(forename.Value) != string.IsNullOrEmpty(surname.Value)) {
            surname.ValidationError = "Either enter both forename and surname, or neither.";
            ret = false;
         }

         return ret;
      }

      public MultipleQuestion[] SaveQuestions {
         get {
            List<MultipleQuestion> ret = new List<MultipleQuestion>();

            // Each box contributes its own proper-case questions, forename first.
            ret.AddRange(WinApplication.ProperCaseQuestion(forename));
            ret.AddRange(WinApplication.ProperCaseQuestion(surname));

            return ret.ToArray();
         }
      }

      public TextBox.TextBoxFocusDelegate ExitDelegate {
         set {
            forename.ExitDelegate = value;
            surname.ExitDelegate = value;
         }
      }
   }
}
