/*
 * A flags set of two status kinds: None is empty, and All holds both bits (1 | 2 = 3). The many
 * other names are aliases that share those values, so comparisons and HasFlag cannot tell them
 * apart.
 */
using System;

namespace GaldaVio.Base
{
	[Flags]
	public enum SiacStatusPunches
	{
		None = 0,
		ModeSiac = 1,
		BeaconCheck = 2,
		All = ModeSiac | BeaconCheck,
		// Other names the callers give these sets.
		NoSiacStatusPunches = None, Ignore = None, Off = None, IncludeNone = None, none = None, Ok = None, ValidPunch = None, CardAndPunch = None, AutoSend = None, ResponsibleForCardRemoved = None,
		IncludeStart = ModeSiac, Backup = ModeSiac, IncludePunch_Battery = ModeSiac,
		IncludeFinish = BeaconCheck, Restore = BeaconCheck, SignalStrength = BeaconCheck, Louder = BeaconCheck,
		NoCard = All, detached = All, FinishPunch = All, DongleDownloadPunch = All, Modified = All, CardAndRadio = All,
	}
}
