using System;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Running a recalculation: the question is asked (unless nothing needs recalculating, when the
	/// work goes straight on), the recalculation runs in the background with every error recorded,
	/// and the results are shown. Declining a recalculation that a change needs still lets the work
	/// go on; declining a forced one does nothing.
	/// </summary>
	public partial class Recalculator
	{
		private void Recalculate(WinApplication.WorkerDelegate recalculate)
		{
			if (recalcNeeded == false)
			{
				RunSuccessDelegate();
				return;
			}

			QuestionDelegate ask = application.ShowQuestion;
			ask(question, delegate
			{
				application.BackgroundProcess("Recalculating", recalculate, ShowResults, delegate (Exception e)
				{
					LogException(e);
					ShowResults();
				});
			}, recalcNeeded == true ? new WinApplication.YesOrNoDelegate(RunSuccessDelegate) : null);
		}
	}
}
