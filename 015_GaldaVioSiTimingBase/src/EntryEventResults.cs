/*
 * Carries the entry events and errors held by ReturnValueWithErrors, plus the interim settings,
 * stage time keys and activity names that go with them, all set once in the constructor.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class EntryEventResults : ReturnValueWithErrors<EntryEvent>
	{
		public EntryEventResults(EntryEvent[] retVal, String[] errors, InterimResultSettings interimResultSettings, StageTimeKey[] stageTimeKeys, String[] activities)
			: base(retVal, errors)
		{
			InterimResultSettings = interimResultSettings;
			StageTimeKeys = stageTimeKeys;
			Activities = activities;
		}

		public InterimResultSettings InterimResultSettings { get; private set; }

		public StageTimeKey[] StageTimeKeys { get; private set; }

		public String[] Activities { get; private set; }
	}
}
