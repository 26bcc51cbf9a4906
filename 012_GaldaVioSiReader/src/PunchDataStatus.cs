namespace GaldaVio.Base
{
	/// <summary>
	/// Electronic is 0, so an unset status reads as Electronic.
	/// </summary>
	public enum PunchDataStatus
	{
		// Other names the callers give these statuses. The names stand in ascending order of
		// value, and each status's own name at the place where the runtime's search of the sorted
		// names lands (ToString gives it); adding a name moves that place.
		Valid = Electronic, OK = Electronic, Ok = Electronic, Normal = Electronic, Read = Electronic, ReadOut = Electronic, FromSiCard = Electronic,
		Electronic = 0,
		LoggedOk = Electronic, Original = Electronic, Present = Electronic, Confirmed = Electronic, Planned = Electronic,
		Missing = Deleted, RawDataPunchFailedChecks = Deleted, Error = Deleted,
		Deleted = 1,
		CardReadError = Deleted, BadCheckCalc = Deleted, TooBig = Deleted,
		Cancelled = Manual, Inserted = Manual, Added = Manual, Created = Manual, New = Manual,
		/// <summary>
		/// Punch was not detected electronically, eg. Siac coming out of memory saver doesn't have an electronic punch, but punches for time keeping
		/// </summary>
		Manual = 2,
		SafetyPunch = Manual, StatusEdited = Manual, NoData = Manual, Unknown = Manual, Extra = Manual, Registered = Manual, Dnf = Manual,
		/// <summary>
		/// A status of its own after the three above: the callers tell it apart from Electronic
		/// (a download's read punch in this status is first saved as Electronic before its time
		/// is changed on an edited copy).
		/// </summary>
		Temp = 3,
	}
}
