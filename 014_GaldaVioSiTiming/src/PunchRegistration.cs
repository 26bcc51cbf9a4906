/*
 * Defines two punch registration views that share one base and differ only in the flag they pass
 * to it: false for the plain view, true for the radio test view.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class PunchRegistrationView : PunchRegistrationViewBase
    {
        public PunchRegistrationView(SiTiming application, WinBase.View parentView)
            : base(application, parentView, false)
        {
        }
    }

    public class PunchRegistrationSiacRadioTestView : PunchRegistrationViewBase
    {
        public PunchRegistrationSiacRadioTestView(SiTiming application, WinBase.View parentView)
            : base(application, parentView, true)
        {
        }
    }
}
