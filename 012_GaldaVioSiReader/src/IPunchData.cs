/*
 * Describes one punch: card number, control code, time, error code, order, station mode, status
 * and memory slot, optional SiAC battery and version details, and the download it belongs to,
 * which is read-only.
 */
using System;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
	public interface IPunchData
	{
		int CardNumber { get; set; }

		int? ControlCode { get; set; }

		PunchDateTime PunchDateTime { get; set; }

		string ErrorCode { get; set; }

		int? SerialNumber { get; set; }

		int? VisitedOrder { get; set; }

		int? VisitedOrder2 { get; set; }

		StationMode? PunchStationMode { get; set; }

		PunchDataStatus PunchStatus { get; set; }

		int? MemorySlot { get; set; }

		bool Reserve { get; set; }

		double? SiacVoltage { get; set; }

		bool SiacLowBattery { get; set; }

		string SiacHardwareVersion { get; set; }

		string SiacSoftwareVersion { get; set; }

		Date? SiacBatteryDate { get; set; }

		int? SiacClearCount { get; set; }

		IDownloadData DownloadData { get; }
	}
}
