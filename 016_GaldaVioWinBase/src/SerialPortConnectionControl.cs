/*
 * Pairs an IControl with the way its enabled state should follow a serial port connection (disable
 * on connect by default) and an optional callback that decides its visibility.
 */
namespace GaldaVio.WinBase
{
	public class SerialPortConnectionControl
	{
		public delegate bool ConnectionControlVisibleDelegate ();

		private IControl control;
		private SerialPortConnectionControlEnabledType enabledType;
		private ConnectionControlVisibleDelegate visibleDelegate;

		public SerialPortConnectionControl (
			IControl control,
			SerialPortConnectionControlEnabledType enabledType = SerialPortConnectionControlEnabledType.DisableOnConnect,
			ConnectionControlVisibleDelegate visibleDelegate = null)
		{
			this.control = control;
			this.enabledType = enabledType;
			this.visibleDelegate = visibleDelegate;
		}

		public IControl Control {
			get { return control; }
		}

		public SerialPortConnectionControlEnabledType EnabledType {
			get { return enabledType; }
		}

		public bool ShouldBeVisible {
			get {
				// Without a callback the control is always meant to be visible.
				if (visibleDelegate == null)
					return true;

				return visibleDelegate ();
			}
		}
	}
}
