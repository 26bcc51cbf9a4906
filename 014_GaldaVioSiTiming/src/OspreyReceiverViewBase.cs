/*
 * Turns SMS messages from Osprey telemetry devices into timing data through an OspreyDecoder. It
 * also asks devices to resend missing packets. Subclasses supply the opened SMS service and a name
 * suffix. Both operations return error text rather than throwing. Each closes the service in a
 * finally block, and a failure while closing is also added to the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class OspreyReceiverViewBase : TelemetryReceiverViewBase
	{
		private OspreyDecoder ospreyDecoder;

		public OspreyReceiverViewBase(SiTiming application, View parentView)
			: base(application, parentView)
		{
			ospreyDecoder = new OspreyDecoder(application);
		}

		public override string GetName()
		{
			return base.GetName() + " " + PartName;
		}

		#region TelemetryReceiverViewBase Overrides

		protected override TelemetryDevice.DeviceType DeviceType
		{
			get { return TelemetryDevice.DeviceType.Osprey; }
		}

		protected override string[] CallService(TelemetryDevice[] devices)
		{
			List<string> errors = new List<string>();
			// Set only after GetSMSServiceAndOpen returns, so a failed open never triggers a
			// close.
			SMSServiceBase serviceToClose = null;
			try
			{
				SMSServiceBase service = GetSMSServiceAndOpen();
				serviceToClose = service;
				Dictionary<string, TelemetryDevice> devicesBySerialNumber = new Dictionary<string, TelemetryDevice>();
				foreach (TelemetryDevice device in devices)
					devicesBySerialNumber.Add(device.SerialNumber, device);

				SMSMessage[] messages = service.RetrieveSMS();
				foreach (SMSMessage rawSMS in messages)
				{
					bool markAsRead = false;
					try
					{
						if (!OspreyDecoder.IsOspreyMessage(rawSMS))
						{
							errors.Add("Deleting spam from " + rawSMS.MobileNumber + ": " + rawSMS.MessageBody);
							// Non-Osprey messages are marked read so they aren't fetched again;
							// messages from unknown numbers stay unread.
							markAsRead = true;
						}
						else if (!devicesBySerialNumber.ContainsKey(rawSMS.MobileNumber))
						{
							errors.Add("Unknown Osprey device: " + rawSMS.MobileNumber);
						}
						else
						{
							ProcessingResultWithCount result = ospreyDecoder.ProcessOspreyMessage(devicesBySerialNumber[rawSMS.MobileNumber], rawSMS);
							// A failed decode leaves the SMS unread so it is retrieved again on
							// the next call.
							markAsRead = !result.Failed;
							errors.AddRange(result.Errors);
						}
					}
					catch (Exception e)
					{
						errors.Add(Application.ExceptionMessage(e));
						Application.LogExceptionNonVocal(e);
						markAsRead = false;
					}
					if (markAsRead)
						service.MarkSMSAsRead(rawSMS);
				}
			}
			catch (Exception e)
			{
				errors.Add(Application.ExceptionMessage(e));
				Application.LogExceptionNonVocal(e);
			}
			finally
			{
				if (serviceToClose != null)
				{
					try
					{
						serviceToClose.CloseService();
					}
					catch (Exception e)
					{
						errors.Add(Application.ExceptionMessage(e));
						Application.LogExceptionNonVocal(e);
					}
				}
			}
			return errors.ToArray();
		}

		protected override string[] Rerequest(TelemetryDevice device, int[] missingPackets)
		{
			List<string> errors = new List<string>();
			SMSServiceBase serviceToClose = null;
			try
			{
				SMSServiceBase service = GetSMSServiceAndOpen();
				serviceToClose = service;
				// The device's serial number serves as the SMS destination for the resend request;
				// errors are collected the same way as in CallService.
				ospreyDecoder.RerequestPacket(service, device.SerialNumber, missingPackets);
			}
			catch (Exception e)
			{
				errors.Add(Application.ExceptionMessage(e));
				Application.LogExceptionNonVocal(e);
			}
			finally
			{
				if (serviceToClose != null)
				{
					try
					{
						serviceToClose.CloseService();
					}
					catch (Exception e)
					{
						errors.Add(Application.ExceptionMessage(e));
						Application.LogExceptionNonVocal(e);
					}
				}
			}
			return errors.ToArray();
		}

		#endregion

		#region Virtual Functions

		/// <summary>
		/// Must return a service that is already open; the callers close it.
		/// </summary>
		protected abstract SMSServiceBase GetSMSServiceAndOpen();
		protected abstract string PartName { get; }

		#endregion
	}
}
