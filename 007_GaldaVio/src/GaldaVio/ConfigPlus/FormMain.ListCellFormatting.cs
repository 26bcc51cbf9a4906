/*
 * Fills the text and background colour of cells in two ObjectListView lists when each cell is
 * formatted: the configuration memory list, whose rows are CardPunchData, and the read-cards list,
 * whose rows are GaldavioCard. Each handler casts the row model and returns when it is not of the
 * expected type. It then picks one branch by comparing e.ColumnIndex with each column header's
 * Index. Three battery-voltage cells share the same bands: up to 2.44 is red, up to 2.71 is yellow
 * and anything above is green. The control-time column also depends on the connected device's
 * LegacyProtocolMode and product family, read from Program.SiComm.Device.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using BrightIdeasSoftware;
using GaldaVio.Common;
using GaldaVio.Communication;
using System.Linq;
using Ionic.Zip;
using System.Drawing.Printing;

namespace GaldaVio.ConfigPlus
{
	/// <summary>
	/// Class for FormMain.
	/// </summary>
	public partial class FormMain : Form
	{
		/// <summary>
		/// The if/else chain handles at most one column per call. A column that matches no header
		/// keeps whatever text the list already gave the cell.
		/// </summary>
		private void lstVwConfigMemory_FormatCell(object sender, FormatCellEventArgs e)
		{
			// The as cast gives null for rows of any other type, and returning then leaves the
			// cell untouched.
			CardPunchData cpData = (e.Model as CardPunchData);
			if (cpData == null)
				return;

			if (e.ColumnIndex == this.hdrMemPunSiid.Index)
			{
				// The SIID cell is written without checking whether its column is visible.
				e.SubItem.Text = cpData.Siid;
			}
			else if (e.ColumnIndex == this.hdrMemPunControlTime.Index)
			{
				// Hidden columns return at once, so no formatting work is done for cells that are
				// not shown.
				if (!this.hdrMemPunControlTime.IsVisible)
					return;

				// A backup memory error code takes precedence over the punch time. The cell shows
				// the weekday (legacy mode) or the short date, then three spaces, then the code,
				// on red.
				if (!String.IsNullOrEmpty(cpData.BackupMemoryErrorCode))
				{
					e.SubItem.Text = Program.SiComm.Device.LegacyProtocolMode ? cpData.DayOfWeekShortStringEN + "   " + cpData.BackupMemoryErrorCode : String.Format("{0:d}   {1}", cpData.PunchDateTime, cpData.BackupMemoryErrorCode);
					e.SubItem.BackColor = Colors.HighlightRed;
				}
				else if ((cpData.RawValue != null) && (cpData.RawValue.Length == 8) && (cpData.RawValue[5] == 238) && (cpData.RawValue[6] == 238))
				{
					// No SIAC battery voltage stored in punch.
					e.SubItem.Text = String.Format("{0:d}", cpData.PunchDateTime);
				}
				else
				{
					// Reached when there is no error code and the raw value is not the eight-byte
					// case above. A PunchDateTime of DateTime.MinValue means no date and time is
					// available, so the cell shows either a weekday or "invalid" instead.
					if (cpData.PunchDateTime == DateTime.MinValue)
					{
						// A six-byte raw value whose bytes 2 and 3 both equal 238 shows only the
						// weekday, or an empty string when the weekday text is null.
						if ((cpData.RawValue != null) && (cpData.RawValue.Length == 6) && (cpData.RawValue[2] == 238) && (cpData.RawValue[3] == 238))
						{
							e.SubItem.Text = cpData.DayOfWeekShortStringEN ?? "";
						}
						else
						{
							// BitConverter.ToString writes dash-separated hex, so raw bytes {0x01,
							// 0xAB} give "invalid 01-AB".
							e.SubItem.Text = "invalid " + (cpData.RawValue != null ? BitConverter.ToString(cpData.RawValue) : string.Empty);
							e.SubItem.BackColor = Colors.HighlightRed;
						}
						// This return keeps the date and time formatting below from overwriting
						// the text just set.
						return;
					}

					// In legacy mode the cell shows the weekday and time without a date. The three
					// srFinger families are the exception and fall through to the date-and-time
					// format used outside legacy mode.
					if (Program.SiComm.Device.LegacyProtocolMode && Program.SiComm.Device.Product.ProductFamily != ProductFamily.srFingerDetail && Program.SiComm.Device.Product.ProductFamily != ProductFamily.srFingerTime && Program.SiComm.Device.Product.ProductFamily != ProductFamily.srFinger)
						e.SubItem.Text = String.Format("{0}   {1:HH:mm:ss}", cpData.DayOfWeekShortStringEN, cpData.PunchDateTime);
					else
					{
						// Milliseconds are shown only when PunchDateTimeValidMs is set. {0:d} is
						// the short date of the current culture.
						if (cpData.PunchDateTimeValidMs)
							e.SubItem.Text = String.Format("{0:d}   {0:HH:mm:ss.fff}", cpData.PunchDateTime);
						else
							e.SubItem.Text = String.Format("{0:d}   {0:HH:mm:ss}", cpData.PunchDateTime);
					}
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunBatteryVoltage.Index)
			{
				if (!this.hdrMemPunBatteryVoltage.IsVisible)
					return;

				// The voltage is left blank for punches with an error code or a voltage of zero or
				// below.
				if (!String.IsNullOrEmpty(cpData.BackupMemoryErrorCode) || cpData.SiacBatteryVoltage <= 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = String.Format("{0:0.00} V", cpData.SiacBatteryVoltage);

				// A blank cell returns before colouring, so those rows keep the default
				// background.
				if (String.IsNullOrEmpty(e.SubItem.Text))
					return;

				// Band boundaries fall into the lower band. For example, 2.44 gives light red,
				// 2.50 and 2.71 give light yellow, and 2.72 gives light green.
				if ((cpData.SiacBatteryVoltage > 0) && (cpData.SiacBatteryVoltage <= 2.44))
				{
					e.SubItem.BackColor = Colors.HighlightRedLight;
					return;
				}
				if ((cpData.SiacBatteryVoltage > 2.44) && (cpData.SiacBatteryVoltage <= 2.71))
				{
					e.SubItem.BackColor = Colors.HighlightYellowLight;
					return;
				}
				if (cpData.SiacBatteryVoltage > 2.71)
				{
					e.SubItem.BackColor = Colors.HighlightGreenLight;
					return;
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunSerialNo.Index)
			{
				if (!this.hdrMemPunSerialNo.IsVisible)
					return;

				// A station serial of zero or below shows nothing. A serial of 5 shows "TimeSync:
				// 5".
				e.SubItem.Text = (cpData.StationSerial > 0) ? String.Format("TimeSync: {0}", cpData.StationSerial) : String.Empty;
			}
			else if (e.ColumnIndex == this.hdrMemPunDow.Index)
			{
				if (!this.hdrMemPunDow.IsVisible)
					return;

				// DayOfWeek defines only 0 (Sunday) to 6 (Saturday), so a value of 7 is treated as
				// having no weekday and shown blank.
				if (cpData.IsMissingOrEmpty || (cpData.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = cpData.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrMemPunCodeNo.Index)
			{
				if (!this.hdrMemPunCodeNo.IsVisible)
					return;

				// Code number 0 is shown blank, in the same way as a missing or empty punch.
				if (cpData.IsMissingOrEmpty || cpData.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = cpData.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrMemPunDateTime.Index)
			{
				if (!this.hdrMemPunDateTime.IsVisible)
					return;

				if (cpData.IsMissingOrEmpty)
					e.SubItem.Text = String.Empty;
				else
				{
					// In EventmodeCardlog78 the punch time is shown as the span since 1 Jan 2000,
					// prefixed with "ON: ". For example, a PunchDateTime of 2 Jan 2000 03:00 gives
					// a span of one day and three hours.
					if ((cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
                    {
						var diff_time = cpData.PunchDateTime.Subtract(new DateTime(2000, 1, 1));
						e.SubItem.Text = "ON: " + Helper.GetFormattedTimeSpan(diff_time, '.', false, false, false);
					}
                    else
					{
						if (cpData.PunchDateTimeValidMs)
							e.SubItem.Text = String.Format("{0:HH:mm:ss.fff}", cpData.PunchDateTime);
						else
							e.SubItem.Text = String.Format("{0:HH:mm:ss}", cpData.PunchDateTime);
					}
                }
			}
			else if (e.ColumnIndex == this.hdrMemPunBeaconMode.Index)
			{
				if (!this.hdrMemPunBeaconMode.IsVisible)
					return;

				// For operating modes below 16 and for EventmodeCardlog78 the beacon-mode cell is
				// blanked. For other modes this handler leaves its text unchanged.
				if (((int)cpData.OperatingMode < 16) || (cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
				{
					e.SubItem.Text = String.Empty;
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunRadio.Index)
			{
				if (!this.hdrMemPunRadio.IsVisible)
					return;

				// Uses the same mode test as the beacon-mode column: blank below 16 or in
				// EventmodeCardlog78, otherwise untouched.
				if (((int)cpData.OperatingMode < 16) || (cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
				{
					e.SubItem.Text = String.Empty;
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunBattLow.Index)
			{
				if (!this.hdrMemPunBattLow.IsVisible)
					return;

				if (((int)cpData.OperatingMode < 16) || (cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
				{
					// Among the blanked modes, only Reaction punches with code number 123 show a
					// voltage. Their lowest band uses HighlightRed, not the light red of the
					// voltage column.
					if ((cpData.OperatingMode == OperatingMode.Reaction) && (cpData.CodeNumber == 123))
                    {
						e.SubItem.Text = cpData.SiacBatteryVoltage > 0 ? String.Format("{0:0.00} V", cpData.SiacBatteryVoltage) : String.Empty;

						if ((cpData.SiacBatteryVoltage > 0) && (cpData.SiacBatteryVoltage <= 2.44))
						{
							e.SubItem.BackColor = Colors.HighlightRed;
							return;
						}
						if ((cpData.SiacBatteryVoltage > 2.44) && (cpData.SiacBatteryVoltage <= 2.71))
						{
							e.SubItem.BackColor = Colors.HighlightYellowLight;
							return;
						}
						if (cpData.SiacBatteryVoltage > 2.71)
						{
							e.SubItem.BackColor = Colors.HighlightGreenLight;
							return;
						}
					}
                    else
                    {
						// Every other punch in those modes gets an empty battery-low cell.
						e.SubItem.Text = String.Empty;
					}
				}
				else
				{
					// Higher modes show a localized Warning or OK. Replace removes any '&' found
					// in the resource text.
					e.SubItem.Text = cpData.SiacIsLowBattery ? Program.Localization.LoadStringResource("FormMain", "msgWarning", "Warning").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgOk", "OK").Replace("&", "");
					// The background follows the same flag as the text: light red when the battery
					// is low, light green otherwise.
					e.SubItem.BackColor = cpData.SiacIsLowBattery ? Colors.HighlightRedLight : Colors.HighlightGreenLight;
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunCardFull.Index)
			{
				if (!this.hdrMemPunCardFull.IsVisible)
					return;

				// Uses the same mode test as the columns above. For higher modes the cell shows a
				// localized Full or OK.
				if (((int)cpData.OperatingMode < 16) || (cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
				{
					e.SubItem.Text = String.Empty;
				}
				else
				{
					e.SubItem.Text = cpData.SiacIsCardFull ? Program.Localization.LoadStringResource("FormMain", "msgFull", "Full").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgOk", "OK").Replace("&", "");
					e.SubItem.BackColor = cpData.SiacIsCardFull ? Colors.HighlightRedLight : Colors.HighlightGreenLight;
				}
			}
			else if (e.ColumnIndex == this.hdrMemPunGateMode.Index)
			{
				if (!this.hdrMemPunGateMode.IsVisible)
					return;

				// The gate-mode cell shows localized Yes or No for modes of 16 and above and gets
				// no background colour.
				if (((int)cpData.OperatingMode < 16) || (cpData.OperatingMode == OperatingMode.EventmodeCardlog78))
				{
					e.SubItem.Text = String.Empty;
				}
				else
					e.SubItem.Text = cpData.SiacIsGateMode ? Program.Localization.LoadStringResource("FormMain", "msgYes", "Yes").Replace("&", "") : Program.Localization.LoadStringResource("FormMain", "msgNo", "No").Replace("&", "");
			}
		}

		/// <summary>
		/// Fills the cells of the read-cards list from a GaldavioCard. Unlike the memory list,
		/// cells here are formatted even when their column is hidden.
		/// </summary>
		private void lstVwConfigReadCards_FormatCell(object sender, FormatCellEventArgs e)
		{
			// Rows that are not a GaldavioCard are left untouched.
			GaldavioCard galdavioCard = (e.Model as GaldavioCard);
			if (galdavioCard == null)
				return;

			if (e.ColumnIndex == this.hdrRdoBatteryVoltage.Index)
			{
				// Uses the same bands as the memory-list voltage, with HighlightRed for the lowest
				// band. A voltage of zero or below is blank and gets no colour.
				e.SubItem.Text = galdavioCard.BatteryVoltage <= 0 ? String.Empty : String.Format("{0:0.00} V", galdavioCard.BatteryVoltage);
				if ((galdavioCard.BatteryVoltage > 0) && (galdavioCard.BatteryVoltage <= 2.44))
				{
					e.SubItem.BackColor = Colors.HighlightRed;
					return;
				}
				if ((galdavioCard.BatteryVoltage > 2.44) && (galdavioCard.BatteryVoltage <= 2.71))
				{
					e.SubItem.BackColor = Colors.HighlightYellowLight;
					return;
				}
				if (galdavioCard.BatteryVoltage > 2.71)
				{
					e.SubItem.BackColor = Colors.HighlightGreenLight;
					return;
				}
			}
			else if (e.ColumnIndex == this.hdrRdoClearCounter.Index)
			{
				// A negative counter is blank. A SIAC card whose SIID is not 8000000 is marked red
				// when its counter is 0 or above 1000. For example, 1001 and 0 turn red, while
				// 1000 does not.
				e.SubItem.Text = (galdavioCard.ClearCounter < 0) ? String.Empty : Convert.ToString(galdavioCard.ClearCounter);
				if ((galdavioCard.CardType == CardType.SiacTechnology) && (galdavioCard.SiidValue != 8000000) && ((galdavioCard.ClearCounter == 0) || (galdavioCard.ClearCounter > 1000)))
				{
					e.SubItem.BackColor = Colors.HighlightRed;
					return;
				}
			}
			else if (e.ColumnIndex == this.hdrRdoBattLowThreshold.Index)
			{
				// A threshold of zero or below is blank. Otherwise it is shown with two decimals,
				// for example "2.50 V".
				e.SubItem.Text = galdavioCard.BatteryLowThreshold <= 0 ? String.Empty : String.Format("{0:0.00} V", galdavioCard.BatteryLowThreshold);
			}
			else if (e.ColumnIndex == this.hdrRdoBatteryDate.Index)
			{
				// Dates on or before 1 Jan 2000 count as unset and are shown blank. Later dates
				// use the current culture's short date.
				e.SubItem.Text = (galdavioCard.BatteryDate <= new DateTime(2000, 1, 1)) ? String.Empty : String.Format("{0}", galdavioCard.BatteryDate.ToShortDateString());
			}
			else if (e.ColumnIndex == this.hdrRdoFeedbackSel.Index)
			{
				string txt = string.Empty;
				// Only a feedback selection of exactly four bytes is interpreted. A null or
				// wrongly sized array leaves the cell blank.
				if ((galdavioCard.FeedbackSel == null) || (galdavioCard.FeedbackSel.Length != 4))
				{
					e.SubItem.Text = txt;
					return;
				}

				// The bytes are compared with the known patterns in a fixed order and the first
				// match wins. An unmatched pattern is shown as dash-separated hex. Card types
				// without a case keep an empty txt.
				switch (galdavioCard.CardType)
				{
					case CardType.GaldavioCard11:
						{
							if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackDefaultCard11))
								txt = Program.Localization.LoadStringResource("FormMain", "msgDefault", "default");
							else if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackShortCard11))
								txt = Program.Localization.LoadStringResource("FormMain", "msgShort", "short");
							else if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackLongCard11))
								txt = Program.Localization.LoadStringResource("FormMain", "msgLong", "long");
							else
								txt = BitConverter.ToString(galdavioCard.FeedbackSel);
							break;
						}
					// SIAC and BSF cards share one table, checked in the order short, long,
					// default, blink.
					case CardType.SiacTechnology:
					case CardType.BsfCard:
						{
							if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackShortSiac))
								txt = Program.Localization.LoadStringResource("FormMain", "msgShort", "short");
							else if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackLongSiac))
								txt = Program.Localization.LoadStringResource("FormMain", "msgLong", "long");
							else if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackDefaultSiac))
								txt = Program.Localization.LoadStringResource("FormMain", "msgDefault", "default");
							else if (Helper.ArraysEqual(galdavioCard.FeedbackSel, Communication.Communication.FeedbackBlinkOnlySiac))
								txt = Program.Localization.LoadStringResource("FormMain", "msgBlink", "blink");
							else
								txt = BitConverter.ToString(galdavioCard.FeedbackSel);
							break;
						}
				}

				e.SubItem.Text = txt;
			}
			else if (e.ColumnIndex == this.hdrRdoSoftwareVersion.Index)
			{
				// Version 1.0 counts as unset. Version equality also compares build and revision,
				// so 1.0.0 is not blanked. Other versions show only Major.Minor, so 2.3.4 shows
				// "2.3".
				e.SubItem.Text = (galdavioCard.SoftwareVersion == new Version(1, 0)) ? String.Empty : String.Format("{0}.{1}", galdavioCard.SoftwareVersion.Major, galdavioCard.SoftwareVersion.Minor);
			}
			else if (e.ColumnIndex == this.hdrRdoHardwareVersion.Index)
			{
				e.SubItem.Text = (galdavioCard.HardwareVersion == new Version(1, 0)) ? String.Empty : String.Format("{0}.{1}", galdavioCard.HardwareVersion.Major, galdavioCard.HardwareVersion.Minor);
			}
			else if (e.ColumnIndex == this.hdrRdoProductionDate.Index)
			{
				// Uses the same 1 Jan 2000 cut-off as the battery date.
				e.SubItem.Text = (galdavioCard.ProductionDate <= new DateTime(2000, 1, 1)) ? String.Empty : String.Format("{0}", galdavioCard.ProductionDate.ToShortDateString());
			}
			else if (e.ColumnIndex == this.hdrRdoClearDow.Index)
			{
				// The clear punch follows the same weekday rule as the memory list: a missing
				// punch or DayOfWeek 7 is blank.
				if (galdavioCard.ClearPunch.IsMissingOrEmpty || (galdavioCard.ClearPunch.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.ClearPunch.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoClearCodeNo.Index)
			{
				if (galdavioCard.ClearPunch.IsMissingOrEmpty || galdavioCard.ClearPunch.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.ClearPunch.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoClearTime.Index)
			{
				// The clear time has no date. Milliseconds are added only when the punch marks
				// them as valid.
				e.SubItem.Text = galdavioCard.ClearPunch.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.ClearPunch.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.ClearPunch.PunchDateTime);
			}
			else if (e.ColumnIndex == this.hdrRdoCheckDow.Index)
			{
				// The check, start, start-reserve, finish and finish-reserve punches repeat the
				// three weekday, code and time rules used for the clear punch.
				if (galdavioCard.CheckPunch.IsMissingOrEmpty || (galdavioCard.CheckPunch.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.CheckPunch.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoCheckCodeNo.Index)
			{
				if (galdavioCard.CheckPunch.IsMissingOrEmpty || galdavioCard.CheckPunch.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.CheckPunch.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoCheckTime.Index)
			{
				e.SubItem.Text = galdavioCard.CheckPunch.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.CheckPunch.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.CheckPunch.PunchDateTime);
			}
			else if (e.ColumnIndex == this.hdrRdoStartDow.Index)
			{
				// The start punch weekday is blank when the punch is missing or its weekday is 7.
				if (galdavioCard.StartPunch.IsMissingOrEmpty || (galdavioCard.StartPunch.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.StartPunch.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoStartCodeNo.Index)
			{
				if (galdavioCard.StartPunch.IsMissingOrEmpty || galdavioCard.StartPunch.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.StartPunch.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoStartTime.Index)
			{
				e.SubItem.Text = galdavioCard.StartPunch.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.StartPunch.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.StartPunch.PunchDateTime);
			}
			else if (e.ColumnIndex == this.hdrRdoStartrDow.Index)
			{
				// The start reserve punch is a separate punch and follows the same blank rules as
				// the start punch.
				if (galdavioCard.StartPunchReserve.IsMissingOrEmpty || (galdavioCard.StartPunchReserve.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.StartPunchReserve.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoStartrCodeNo.Index)
			{
				if (galdavioCard.StartPunchReserve.IsMissingOrEmpty || galdavioCard.StartPunchReserve.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.StartPunchReserve.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoStartrTime.Index)
			{
				e.SubItem.Text = galdavioCard.StartPunchReserve.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.StartPunchReserve.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.StartPunchReserve.PunchDateTime);
			}
			else if (e.ColumnIndex == this.hdrRdoFinishDow.Index)
			{
				// The finish punch weekday follows the same rule as the other punch weekday
				// columns.
				if (galdavioCard.FinishPunch.IsMissingOrEmpty || (galdavioCard.FinishPunch.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.FinishPunch.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoFinishCodeNo.Index)
			{
				if (galdavioCard.FinishPunch.IsMissingOrEmpty || galdavioCard.FinishPunch.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.FinishPunch.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoFinishTime.Index)
			{
				e.SubItem.Text = galdavioCard.FinishPunch.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.FinishPunch.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.FinishPunch.PunchDateTime);
			}
			else if (e.ColumnIndex == this.hdrRdoFinishrDow.Index)
			{
				// The finish reserve punch uses the same rules. It is the last column this handler
				// formats.
				if (galdavioCard.FinishPunchReserve.IsMissingOrEmpty || (galdavioCard.FinishPunchReserve.DayOfWeek == (DayOfWeek)7))
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.FinishPunchReserve.DayOfWeekShortStringEN;
			}
			else if (e.ColumnIndex == this.hdrRdoFinishrCodeNo.Index)
			{
				if (galdavioCard.FinishPunchReserve.IsMissingOrEmpty || galdavioCard.FinishPunchReserve.CodeNumber == 0)
					e.SubItem.Text = String.Empty;
				else
					e.SubItem.Text = galdavioCard.FinishPunchReserve.CodeNumber.ToString();
			}
			else if (e.ColumnIndex == this.hdrRdoFinishrTime.Index)
			{
				// Any read-cards column not listed above keeps the text the list gave it.
				e.SubItem.Text = galdavioCard.FinishPunchReserve.IsMissingOrEmpty ? String.Empty : String.Format(galdavioCard.FinishPunchReserve.PunchDateTimeValidMs ? "{0:HH:mm:ss.fff}" : "{0:HH:mm:ss}", galdavioCard.FinishPunchReserve.PunchDateTime);
			}
		}
	}
}
