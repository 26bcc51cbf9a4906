/*
 * Wraps one yes/no question so that several can be chained: AskQuestion shows it through the
 * application, runs the optional yes or no callback for the answer given, and then calls
 * nextQuestion to carry the chain on.
 */
using System;


namespace GaldaVio.WinBase
{
    public class MultipleQuestion
    {
        public MultipleQuestion(String question, Boolean noAnswerStops = true, WinApplication.YesOrNoDelegate yesDelegate = null, WinApplication.YesOrNoDelegate noDelegate = null)
        {
            this.question = question;
            this.noAnswerStops = noAnswerStops;
            this.yesDelegate = yesDelegate;
            this.noDelegate = noDelegate;
        }

        private String question;
        private Boolean noAnswerStops;
        private WinApplication.YesOrNoDelegate yesDelegate;
        private WinApplication.YesOrNoDelegate noDelegate;

        public void AskQuestion(WinApplication application, WinApplication.YesOrNoDelegate nextQuestion)
        {
            application.ShowQuestion(question, delegate
            {
                if (yesDelegate != null)
                    yesDelegate();
                nextQuestion();
            }, delegate
            {
                if (noDelegate != null)
                    noDelegate();
                // A no answer ends the chain by default; only when noAnswerStops is false is the
                // next question still asked after the no callback.
                if (!noAnswerStops)
                    nextQuestion();                
            });            
        }
    }
}
