namespace GaldaVio.Base
{
	/// <summary>
	/// Electronic is 0, so an unset status reads as Electronic.
	/// </summary>
	public enum PunchDataStatus
	{
		Electronic,
		Deleted,
		/// <summary>
		/// Punch was not detected electronically, eg. Siac coming out of memory saver doesn't have an electronic punch, but punches for time keeping
		/// </summary>
		Manual,
		// Other names the callers give these three statuses.
		Valid = Electronic, OK = Electronic, Ok = Electronic, Normal = Electronic, Read = Electronic, ReadOut = Electronic, FromSiCard = Electronic, LoggedOk = Electronic, Original = Electronic, Present = Electronic, Confirmed = Electronic, Temp = Electronic,
		Missing = Deleted, RawDataPunchFailedChecks = Deleted, Error = Deleted, CardReadError = Deleted, BadCheckCalc = Deleted, TooBig = Deleted,
		Cancelled = Manual, Inserted = Manual, Added = Manual, Created = Manual, New = Manual, Planned = Manual, SafetyPunch = Manual, StatusEdited = Manual, NoData = Manual, Unknown = Manual, Extra = Manual, Registered = Manual, Dnf = Manual,
	}
}
