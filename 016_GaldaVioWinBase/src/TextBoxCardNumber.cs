/*
 * Integer field for SI-Card numbers that adds card-number and card-type checks on top of the
 * integer validation.
 */
using GaldaVio.Base;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class TextBoxCardNumber : TextBoxInteger
    {

        public TextBoxCardNumber(LayoutBase layoutBase)
            : base(layoutBase)
        { }

        /// <summary>
        /// Card checks run only when the text parses as an integer; an invalid number is reported
        /// before the type check, which requires the card's type to be among the CardTypesAllowed
        /// flags when those are set.
        /// </summary>
        protected internal override bool Validate()
        {
            bool ok = base.Validate();
            if (Value.HasValue)
            {
                if (!Base.CardNumber.Validate(Value.Value))
                {
                    ValidationError = "Please enter a valid SI-Card number.";
                    ok = false;
                }
                else if (CardTypesAllowed.HasValue && !CardTypesAllowed.Value.HasFlag(Base.CardNumber.CardType(Value.Value).Value))
                {
                    ValidationError = "SI-Card is not an allowed type.";
                    ok = false;
                }
            }
            return ok;
        }

        public CardType? CardTypesAllowed { get; set; }
    }
}
