namespace GaldaVio.Base
{
	/// <summary>
	/// Values are explicit with gaps, and no member is 0, so default(StationMode) is unnamed.
	/// </summary>
	public enum StationMode
	{
		Siac = 1,
		Control = 2,
		Start = 3,
		Finish = 4,
		ReadSiCards = 5,
		Clear = 7,
		Check = 10,
		Printout = 11,
		StartTrigger = 12,
		FinishTrigger = 13,
		// The callers name these same station modes under other names as well; each such name
		// stands for the mode the station reports (low nibble of its mode byte), so that what a
		// station sends and what the callers compare with stay one value.
		SiacSpecialFunction = Siac, SiacSpecialFunction1 = Siac, OperationSiac = Siac, SiACfunctions = Siac, AccessFunction = Siac, ResetStationOnly = Siac, DControl = Siac,
		BS_CX_Control = Control, ControlForPunchReading = Control, Normal = Control, Punch = Control, ControlStation = Control, ControlSimple = Control, Card5Template = Control, TwoWayCommunication = Control, Station = Control, StageControl = Control, Course = Control, FinishedCourseControl = Control,
		BS_CX_Start = Start, ControlForPunchReadingAdvanced = Start, StartRadio = Start, CourseStart = Start, StageStart = Start, PrimeStart = Start, ControlLegIdStartStation = Start, Master = Start, Reserve = Start,
		BS_CX_Finish = Finish, ControlForPunchReadingLiveSplit = Finish, FinishRadio = Finish, CourseFinish = Finish, StageFinish = Finish, PrimeEnd = Finish, ControlLegIdFinishStation = Finish, Stop = Finish, MissedRunningFinish = Finish,
		Readout = ReadSiCards, Download = ReadSiCards, BS_CX_Data_Readout = ReadSiCards, MasterStation5 = ReadSiCards, RDO = ReadSiCards, CardReadOut = ReadSiCards, CheckControl = ReadSiCards, ControlUnit = ReadSiCards, CentralPunchingPreStart = ReadSiCards, OMeter = ReadSiCards, Unknown = ReadSiCards,
		MassStart = Clear, ControlForPunchReadingPortraitControl = Clear, BS_CX_PageScanning = Clear, PreStart = Clear, ClearPermanent = Clear, ClearRentalCard = Clear, BeaconMasterOMeter = Clear, Rdo = Clear,
		BS_CX_Check = Check, ControlBsfIof = Check, TimingPreStart = Check, SiacBeacon = Check, RdoOMeter = Check, RdoMMSWestern = Check,
		PrintOut = Printout, PrintoutStation = Printout, BS_CX_Printout = Printout, MasterStation11 = Printout, PRN = Printout, PRINT = Printout, PrintoutClear = Printout, PrintControl = Printout, ControlLegIdPrintoutStation = Printout, RdoMaster = Printout,
		SprintStart = StartTrigger, SprinterStart = StartTrigger, ControlForPunchReadingSprinter = StartTrigger, DataExtractionLightning = StartTrigger, Sprinter = StartTrigger, Sprinter20 = StartTrigger, TotalTimeStart = StartTrigger,
		SprintFinish = FinishTrigger, SprinterFinish = FinishTrigger, ControlForPunchReadingSprinterLiveSplit = FinishTrigger, DataExtractionSprintWithGPS = FinishTrigger, Sprinter312 = FinishTrigger, Sprinter60 = FinishTrigger, Sprinter2 = FinishTrigger, TotalTimeFinish = FinishTrigger,
	}
}
