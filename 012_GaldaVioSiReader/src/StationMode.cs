namespace GaldaVio.Base
{
	/// <summary>
	/// Values are explicit with gaps, and no member is 0, so default(StationMode) is unnamed.
	/// </summary>
	public enum StationMode
	{
		// The callers name these same station modes under other names as well; each such name
		// stands for the mode the station reports (low nibble of its mode byte), so that what a
		// station sends and what the callers compare with stay one value. The names stand in
		// ascending order of value, and each mode's own name at the place where the runtime's
		// search of the sorted names lands (ToString gives it); adding a name moves that place.
		SiacSpecialFunction = Siac, SiacSpecialFunction1 = Siac, OperationSiac = Siac, SiACfunctions = Siac, AccessFunction = Siac,
		Siac = 1,
		ResetStationOnly = Siac, DControl = Siac, ClearRentalCard = Siac,
		BS_CX_Control = Control, ControlForPunchReading = Control,
		Control = 2,
		Normal = Control, Punch = Control, ControlStation = Control, ControlSimple = Control, Card5Template = Control, TwoWayCommunication = Control, Station = Control, StageControl = Control, Course = Control,
		BS_CX_Start = Start, ControlForPunchReadingAdvanced = Start,
		Start = 3,
		StartRadio = Start, CourseStart = Start, StageStart = Start, ControlLegIdStartStation = Start, Master = Start, Reserve = Start,
		BS_CX_Finish = Finish, ControlForPunchReadingLiveSplit = Finish, FinishRadio = Finish, CourseFinish = Finish, StageFinish = Finish,
		Finish = 4,
		ControlLegIdFinishStation = Finish, Stop = Finish,
		Readout = ReadSiCards, Download = ReadSiCards, BS_CX_Data_Readout = ReadSiCards, MasterStation5 = ReadSiCards, RDO = ReadSiCards, CardReadOut = ReadSiCards, CheckControl = ReadSiCards, ControlUnit = ReadSiCards, CentralPunchingPreStart = ReadSiCards, OMeter = ReadSiCards,
		ReadSiCards = 5,
		FinishedCourseControl = ReadSiCards,
		MassStart = Clear, ControlForPunchReadingPortraitControl = Clear, BS_CX_PageScanning = Clear, PreStart = Clear,
		Clear = 7,
		ClearPermanent = Clear, BeaconMasterOMeter = Clear, Rdo = Clear,
		BS_CX_Check = Check, ControlBsfIof = Check,
		Check = 10,
		TimingPreStart = Check, SiacBeacon = Check, RdoOMeter = Check, RdoMMSWestern = Check,
		PrintOut = Printout, PrintoutStation = Printout, BS_CX_Printout = Printout, MasterStation11 = Printout, PRN = Printout, PRINT = Printout, PrintoutClear = Printout,
		Printout = 11,
		PrintControl = Printout, ControlLegIdPrintoutStation = Printout, RdoMaster = Printout, MissedRunningFinish = Printout,
		SprintStart = StartTrigger, SprinterStart = StartTrigger, ControlForPunchReadingSprinter = StartTrigger, DataExtractionLightning = StartTrigger, Sprinter = StartTrigger, Sprinter20 = StartTrigger, TotalTimeStart = StartTrigger,
		StartTrigger = 12,
		PrimeStart = StartTrigger,
		SprintFinish = FinishTrigger, SprinterFinish = FinishTrigger, ControlForPunchReadingSprinterLiveSplit = FinishTrigger, DataExtractionSprintWithGPS = FinishTrigger,
		FinishTrigger = 13,
		Sprinter312 = FinishTrigger, Sprinter60 = FinishTrigger, Sprinter2 = FinishTrigger, TotalTimeFinish = FinishTrigger, PrimeEnd = FinishTrigger,
		/// <summary>
		/// Not a mode of the station protocol: a value of its own after them, which the callers
		/// keep apart from the read-out modes (a punch of it is left out when two readouts of a
		/// card are compared).
		/// </summary>
		Unknown = 14,
	}
}
