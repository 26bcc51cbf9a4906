/*
 * Holds card configuration values as public fields: personal data, character set, feedback signal
 * and an AutoApplyOnCardIn flag, with no checks on any of them.
 */
namespace GaldaVio.Communication
{
    public sealed class CardConfigSettings
    {
        public bool AutoApplyOnCardIn;
        public CardPersonalData PersonalData;
        public SiCardCharacterSet CharacterSet;
        public FeedbackSignal FeedbackSignal;

        public CardConfigSettings()
        {
        }

        /// <summary>
        /// AutoApplyOnCardIn is not set here, so it stays false.
        /// </summary>
        public CardConfigSettings(CardPersonalData personalData, SiCardCharacterSet charSet, FeedbackSignal feedbackSignal)
        {
            this.PersonalData = personalData;
            this.CharacterSet = charSet;
            this.FeedbackSignal = feedbackSignal;
        }
    }
}
