/*
 * Groups an entry's split records into per-stage runs and answers timing, disqualification,
 * position and time-behind queries keyed by StageTimeKey. The constructor collects consecutive
 * splits of one stage into a run, closes the run at the split that carries a stage time, and
 * stores it under its stage name in a nested StageTime. Each query dispatches on the key type to
 * run, sector, best, total or cumulative data. Cumulative times come from the entry's interim
 * result instead of the stored runs. Positions and times behind are not derived here: they hold
 * whatever the Set methods were given and are null until then.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
	public class StageTimes
	{
		/// <summary>
		/// Holds the runs of one stage, numbered from 1 in split order, plus stored positions and
		/// times behind per run, per sector leg, and for the best, total and cumulative results.
		/// </summary>
		private class StageTime
		{
			private string stage;
			/// <summary>
			/// The best-sector maps hold values for each leg's fastest time over all runs, and the
			/// best-run-sector maps hold values for legs of the single fastest run.
			/// </summary>
			private Dictionary<LegTimeHelper.Leg, Position> bestSectorPositions = new Dictionary<LegTimeHelper.Leg, Position>();
			private Dictionary<LegTimeHelper.Leg, TimeBehind> bestSectorTimeBehinds = new Dictionary<LegTimeHelper.Leg, TimeBehind>();
			private Dictionary<LegTimeHelper.Leg, Position> bestRunSectorPositions = new Dictionary<LegTimeHelper.Leg, Position>();
			private Dictionary<LegTimeHelper.Leg, TimeBehind> bestRunSectorTimeBehinds = new Dictionary<LegTimeHelper.Leg, TimeBehind>();
			private Position bestPosition;
			private TimeBehind bestTimeBehind;
			private Position totalPosition;
			private TimeBehind totalTimeBehind;
			private Position cumulativePosition;
			private TimeBehind cumulativeTimeBehind;
			/// <summary>
			/// Runs in order of occurrence, so index i holds run number i + 1.
			/// </summary>
			private List<Run> runs = new List<Run>();

			/// <summary>
			/// One pass through a stage: the splits from the stage's first split up to the split
			/// carrying the stage time. Its status properties read the last split. An empty split
			/// array, as created by the padding setters, reads as disqualified with no time.
			/// </summary>
			private class Run
			{
				private StoredSplit[] allSplitsRun;
				private Dictionary<LegTimeHelper.Leg, Position> sectorPositions = new Dictionary<LegTimeHelper.Leg, Position>();
				private Dictionary<LegTimeHelper.Leg, TimeBehind> sectorTimeBehinds = new Dictionary<LegTimeHelper.Leg, TimeBehind>();
				private Position position;
				private TimeBehind timeBehind;

				public Run(StoredSplit[] allSplitsRun)
				{
					this.allSplitsRun = allSplitsRun;
				}

				public TimeSpan? TimeTaken
				{
					get
					{
						if (this.allSplitsRun.Length == 0)
						{
							return null;
						}
						// The last split is the one that closed the run, so its StageTime is the
						// run time. The constructor only adds runs whose last split has one, but
						// .Value throws if it is missing.
						return this.allSplitsRun[this.allSplitsRun.Length - 1].StageTime.Value;
					}
				}

				public Boolean Disq
				{
					get
					{
						if (this.allSplitsRun.Length == 0)
						{
							// A placeholder run with no splits counts as disqualified.
							return true;
						}
						return !String.IsNullOrEmpty(this.allSplitsRun[this.allSplitsRun.Length - 1].StageRunDisqReason);
					}
				}

				public String DisqReason
				{
					get
					{
						if (this.allSplitsRun.Length == 0)
						{
							return string.Empty;
						}
						return this.allSplitsRun[this.allSplitsRun.Length - 1].StageRunDisqReason;
					}
				}

				public Boolean IsNonCounter
				{
					get
					{
						if (this.allSplitsRun.Length == 0)
						{
							return false;
						}
						return this.allSplitsRun[this.allSplitsRun.Length - 1].RunIsNonCounter;
					}
				}

				public Boolean NotEnoughRuns
				{
					get
					{
						if (this.allSplitsRun.Length == 0)
						{
							return false;
						}
						return this.allSplitsRun[this.allSplitsRun.Length - 1].NotEnoughRuns;
					}
				}

				/// <summary>
				/// Scans adjacent split pairs for one whose codes match the leg's from and to ends
				/// and where both splits have a time of day. The sector time is the gap between the
				/// two splits. If several pairs match, the last one wins. Fewer than two splits
				/// gives null.
				/// </summary>
				public TimeSpan? GetSectorTime(LegTimeHelper.Leg leg)
				{
					TimeSpan? stageSectorTime = null;

					if (this.allSplitsRun != null && this.allSplitsRun.Length >= 2)
					{
						for (Int32 index = 1; index < this.allSplitsRun.Length; index++)
						{
							if (leg.MatchPublishedCodeFrom(this.allSplitsRun[index - 1].PublishedCode)
							&& leg.MatchPublishedCodeTo(this.allSplitsRun[index].PublishedCode)
							&& this.allSplitsRun[index - 1].TimeOfDay.HasValue
							&& this.allSplitsRun[index].TimeOfDay.HasValue)

							{
								stageSectorTime = this.allSplitsRun[index].TimeOfDay.Value - this.allSplitsRun[index - 1].TimeOfDay.Value;
							}
						}
					}
					return stageSectorTime;
				}

				public void SetSectorPosition(LegTimeHelper.Leg leg, Position position)
				{
					if (this.sectorPositions.ContainsKey(leg))
					{
						this.sectorPositions[leg] = position;
					}
					else
					{
						this.sectorPositions.Add(leg, position);
					}
				}

				public Position GetSectorPosition(LegTimeHelper.Leg leg)
				{
					if (!this.sectorPositions.ContainsKey(leg))
					{
						return null;
					}
					return this.sectorPositions[leg];
				}

				public void SetSectorTimeBehind(LegTimeHelper.Leg leg, TimeBehind timeBehind)
				{
					if (this.sectorTimeBehinds.ContainsKey(leg))
					{
						this.sectorTimeBehinds[leg] = timeBehind;
					}
					else
					{
						this.sectorTimeBehinds.Add(leg, timeBehind);
					}
				}

				public TimeBehind GetSectorTimeBehind(LegTimeHelper.Leg leg)
				{
					if (!this.sectorTimeBehinds.ContainsKey(leg))
					{
						return null;
					}
					return this.sectorTimeBehinds[leg];
				}

				public Position Position
				{
					get { return this.position; }
					set { this.position = value; }
				}

				public TimeBehind TimeBehind
				{
					get { return this.timeBehind; }
					set { this.timeBehind = value; }
				}
			}

			public StageTime(String stage)
			{
				this.stage = stage;
			}

			public void AddRun(StoredSplit[] allSplitsRun)
			{
				this.runs.Add(new Run(allSplitsRun));
			}

			/// <summary>
			/// Run numbers start at 1. A number past the last run gives null, while zero or less
			/// makes the list index throw.
			/// </summary>
			public TimeSpan? GetSectorTime(Int32 runNumber, LegTimeHelper.Leg leg)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].GetSectorTime(leg);
			}

			/// <summary>
			/// Pads the run list with empty placeholder runs so a position can be stored for a run
			/// number the entry never reached. Those placeholders then read as disqualified and
			/// timeless, and they raise RunsCompleted.
			/// </summary>
			public void SetSectorPosition(Int32 runNumber, LegTimeHelper.Leg leg, Position position)
			{
				while (this.runs.Count < runNumber)
				{
					this.runs.Add(new Run(new StoredSplit[0]));
				}
				this.runs[runNumber - 1].SetSectorPosition(leg, position);
			}

			public Position GetSectorPosition(Int32 runNumber, LegTimeHelper.Leg leg)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].GetSectorPosition(leg);
			}

			/// <summary>
			/// This does not pad, so the run must already exist, for example from the constructor
			/// or from a prior SetSectorPosition with the same run number.
			/// </summary>
			public void SetSectorTimeBehind(Int32 runNumber, LegTimeHelper.Leg leg, TimeBehind timeBehind)
			{
				this.runs[runNumber - 1].SetSectorTimeBehind(leg, timeBehind);
			}

			public TimeBehind GetSectorTimeBehind(Int32 runNumber, LegTimeHelper.Leg leg)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].GetSectorTimeBehind(leg);
			}

			public TimeSpan? RunTime(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].TimeTaken;
			}

			/// <summary>
			/// A run the entry does not have counts as disqualified.
			/// </summary>
			public bool RunDisq(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return true;
				}
				return this.runs[runNumber - 1].Disq;
			}

			public string RunDisqReason(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return string.Empty;
				}
				// Turns a null reason on the last split into an empty string.
				return this.runs[runNumber - 1].DisqReason ?? string.Empty;
			}

			public bool RunIsNonCounter(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return false;
				}
				return this.runs[runNumber - 1].IsNonCounter;
			}

			public void SetRunPosition(Int32 runNumber, Position position)
			{
				while (this.runs.Count < runNumber)
				{
					this.runs.Add(new Run(new StoredSplit[0]));
				}
				this.runs[runNumber - 1].Position = position;
			}

			public Position GetRunPosition(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].Position;
			}

			/// <summary>
			/// Same precondition as SetSectorTimeBehind: SetRunPosition pads the list, but this
			/// setter does not.
			/// </summary>
			public void SetRunTimeBehind(Int32 runNumber, TimeBehind timeBehind)
			{
				this.runs[runNumber - 1].TimeBehind = timeBehind;
			}

			public TimeBehind GetRunTimeBehind(Int32 runNumber)
			{
				if (this.runs.Count < runNumber)
				{
					return null;
				}
				return this.runs[runNumber - 1].TimeBehind;
			}

			/// <summary>
			/// Runs that can be ranked: those with no disqualification reason and with a stage
			/// time. Placeholders drop out because they have no time. A new array is built on every
			/// read.
			/// </summary>
			private Run[] FilteredRuns
			{
				get
				{
					List<Run> runs = new List<Run>();
					foreach (Run run in this.runs)
					{
						if (String.IsNullOrEmpty(run.DisqReason) && run.TimeTaken.HasValue)
						{
							runs.Add(run);
						}
					}
					return runs.ToArray();
				}
			}
			/// <summary>
			/// Fastest ranked run, or null when none qualifies. On a tie the earlier run is kept,
			/// because only a strictly smaller time replaces it.
			/// </summary>
			private Run BestRun
			{
				get
				{
					Run bestRun = null;
					foreach (Run run in this.FilteredRuns)
					{
						if (bestRun == null || run.TimeTaken < bestRun.TimeTaken)
						{
							bestRun = run;
						}
					}
					return bestRun;
				}
			}

			/// <summary>
			/// Smallest time for the leg across all ranked runs, each run judged on its own. So it
			/// can differ from GetBestRunSectorTime, which reads the leg from the fastest run only.
			/// For example, runs of 60s and 58s with this leg in 20s and 21s give a best sector of
			/// 20s and a best-run sector of 21s.
			/// </summary>
			public TimeSpan? GetBestSectorTime(LegTimeHelper.Leg leg)
			{
				TimeSpan? bestTime = null;
				foreach (Run run in this.FilteredRuns)
				{
					TimeSpan? sectorTime = run.GetSectorTime(leg);
					if (sectorTime.HasValue)
					{
						if (!bestTime.HasValue || sectorTime.Value < bestTime.Value)
						{
							bestTime = sectorTime;
						}
					}
				}
				return bestTime;
			}

			public TimeSpan? GetBestRunSectorTime(LegTimeHelper.Leg leg)
			{
				Run bestRun = this.BestRun;
				if (bestRun == null)
				{
					return null;
				}
				return bestRun.GetSectorTime(leg);
			}

			/// <summary>
			/// Dictionary.Add throws if the leg already has a value, so this and the other three
			/// best-sector setters may each be called only once per leg.
			/// </summary>
			public void SetBestSectorPosition(LegTimeHelper.Leg leg, Position position)
			{
				this.bestSectorPositions.Add(leg, position);
			}

			public void SetBestRunSectorPosition(LegTimeHelper.Leg leg, Position position)
			{
				this.bestRunSectorPositions.Add(leg, position);
			}

			public Position GetBestSectorPosition(LegTimeHelper.Leg leg)
			{
				if (this.bestSectorPositions.ContainsKey(leg))
				{
					return this.bestSectorPositions[leg];
				}
				return null;
			}

			public Position GetBestRunSectorPosition(LegTimeHelper.Leg leg)
			{
				if (this.bestRunSectorPositions.ContainsKey(leg))
				{
					return this.bestRunSectorPositions[leg];
				}
				return null;
			}

			public void SetBestSectorTimeBehind(LegTimeHelper.Leg leg, TimeBehind timeBehind)
			{
				this.bestSectorTimeBehinds.Add(leg, timeBehind);
			}

			public void SetBestRunSectorTimeBehind(LegTimeHelper.Leg leg, TimeBehind timeBehind)
			{
				this.bestRunSectorTimeBehinds.Add(leg, timeBehind);
			}

			public TimeBehind GetBestSectorTimeBehind(LegTimeHelper.Leg leg)
			{
				if (this.bestSectorTimeBehinds.ContainsKey(leg))
				{
					return this.bestSectorTimeBehinds[leg];
				}
				return null;
			}

			public TimeBehind GetBestRunSectorTimeBehind(LegTimeHelper.Leg leg)
			{
				if (this.bestRunSectorTimeBehinds.ContainsKey(leg))
				{
					return this.bestRunSectorTimeBehinds[leg];
				}
				return null;
			}

			public TimeSpan? Best
			{
				get
				{
					Run bestRun = this.BestRun;
					if (bestRun == null)
					{
						return null;
					}
					return bestRun.TimeTaken;
				}
			}

			public Position BestPosition
			{
				get { return this.bestPosition; }
				set { this.bestPosition = value; }
			}

			public TimeBehind BestTimeBehind
			{
				get { return this.bestTimeBehind; }
				set { this.bestTimeBehind = value; }
			}

			/// <summary>
			/// Sums the times of ranked runs that count, skipping non-counter runs. A counting run
			/// flagged NotEnoughRuns makes the total null, and so does having no counting run at
			/// all. Disqualified runs are left out rather than voiding the total. For example,
			/// counting runs of 50s and 55s plus a non-counter run of 45s give 105s.
			/// </summary>
			public TimeSpan? Total
			{
				get
				{
					TimeSpan total = TimeSpan.Zero;
					Boolean haveTotal = false;
					foreach (Run run in this.FilteredRuns)
					{
						if (!run.IsNonCounter)
						{
							if (run.NotEnoughRuns)
							{
								return null;
							}
							total += run.TimeTaken.Value;
							haveTotal = true;
						}
					}
					if (haveTotal)
					{
						return total;
					}
					return null;
				}
			}

			/// <summary>
			/// Only a stage with exactly one run reports that run's reason. With several runs, the
			/// total shows no reason.
			/// </summary>
			public String TotalDisqReason
			{
				get
				{
					if (this.runs.Count == 1 && !String.IsNullOrEmpty(this.runs[0].DisqReason))
					{
						return this.runs[0].DisqReason;
					}
					return string.Empty;
				}
			}

			public Position TotalPosition
			{
				get { return this.totalPosition; }
				set { this.totalPosition = value; }
			}

			public TimeBehind TotalTimeBehind
			{
				get { return this.totalTimeBehind; }
				set { this.totalTimeBehind = value; }
			}

			public Position CumulativePosition
			{
				get { return this.cumulativePosition; }
				set { this.cumulativePosition = value; }
			}

			public TimeBehind CumulativeTimeBehind
			{
				get { return this.cumulativeTimeBehind; }
				set { this.cumulativeTimeBehind = value; }
			}

			/// <summary>
			/// Counts every stored run, including disqualified runs and placeholders added by the
			/// padding setters.
			/// </summary>
			public int RunsCompleted
			{
				get { return this.runs.Count; }
			}
		}

		private EntryEvent entryEvent;
		/// <summary>
		/// Keyed by stage name. A stage appears only if it had at least one run closed by a stage
		/// time, or if SetPosition created it.
		/// </summary>
		private Dictionary<String, StageTime> stageTimes = new Dictionary<String, StageTime>();

		public StageTimes(EntryEvent entryEvent)
		{
			this.entryEvent = entryEvent;

			// Splits of the run in progress. The list is cleared whenever a run ends or is broken.
			List<StoredSplit> runSplits = new List<StoredSplit>();

			foreach (StoredSplit split in entryEvent.Result.Splits)
			{
				// Splits without a course control number neither join nor break the current run.
				if (split.CourseControlNumber == null)
				{
					continue;
				}

				if (String.IsNullOrEmpty(split.StageName))
				{
					// Not a stage, so reset
					runSplits.Clear();
				}
				else
				{
					// A split from a different stage drops the unfinished run of the previous
					// stage, so only runs that end in a stage time are kept.
					if (runSplits.Count > 0 && runSplits[0].StageName != split.StageName)
					{
						runSplits.Clear();
					}
					runSplits.Add(split);
					// The split carrying a stage time ends the run. For example, splits S1, S2 and
					// S3 of one stage, where only S3 has a stage time, become one run of three
					// splits. ToArray copies the list, so the stored run is unaffected when the
					// list is cleared next.
					if (split.StageTime != null)
					{
						if (!this.stageTimes.ContainsKey(split.StageName))
						{
							this.stageTimes.Add(split.StageName, new StageTime(split.StageName));
						}
						this.stageTimes[split.StageName].AddRun(runSplits.ToArray());
						runSplits.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Cumulative keys depend on ReachedInterim for the stage's cumulative interim settings.
		/// Every other key is included only when TimeTaken yields a time.
		/// </summary>
		public bool IncludeInResults(StageTimeKey key)
		{
			switch (key.KeyType)
			{
				case StageTimeKeyType.Cumulative:
					InterimResultSettings isCumulative = this.entryEvent.Class.Course.InterimResultSettingsForStageCumulative(key.StageName);
					return this.entryEvent.ReachedInterim(isCumulative.ControlMasterInterimResultVisit);
				default:
					return this.TimeTaken(key) != null;
			}
		}

		private StoredResultAt CumulativeResultAt(string stageName)
		{
			InterimResultSettings isCumulative = this.entryEvent.Class.Course.InterimResultSettingsForStageCumulative(stageName);
			return this.entryEvent.GetResultAt(isCumulative);
		}

		/// <summary>
		/// A stage with no stored runs gives null for every key type, Cumulative included;
		/// otherwise Cumulative reads the interim result. Sector and Run keys read RunNumber.Value,
		/// so it must be set.
		/// </summary>
		public TimeSpan? TimeTaken(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return null;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
					return this.stageTimes[key.StageName].GetSectorTime(key.RunNumber.Value, key.SectorLeg);
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].RunTime(key.RunNumber.Value);
				case StageTimeKeyType.BestSector:
					return this.stageTimes[key.StageName].GetBestSectorTime(key.SectorLeg);
				case StageTimeKeyType.BestRunSector:
					return this.stageTimes[key.StageName].GetBestRunSectorTime(key.SectorLeg);
				case StageTimeKeyType.BestRun:
					return this.stageTimes[key.StageName].Best;
				case StageTimeKeyType.Total:
					return this.stageTimes[key.StageName].Total;
				case StageTimeKeyType.Cumulative:
					var storedResultAtCumulative = this.CumulativeResultAt(key.StageName);
					return storedResultAtCumulative.TotalTime;
				default:
					throw new InvalidOperationException("Unknown StageTimeKeyType: " + key.KeyType);
			}
		}

		/// <summary>
		/// Any key with no time counts as disqualified, so a missing stage or run reads as
		/// disqualified. For keys that do have a time, Run and Sector keys use the run's own flag
		/// and Cumulative keys use the interim result.
		/// </summary>
		public Boolean Disq(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return true;
			}

			TimeSpan? timeTaken = this.TimeTaken(key);
			if (timeTaken == null)
			{
				return true;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].RunDisq(key.RunNumber.Value);
				case StageTimeKeyType.Cumulative:
					var storedResultAtCumulative = this.CumulativeResultAt(key.StageName);
					return storedResultAtCumulative.Disq;
				default:
					// Best and Total never returned when DQ'd as no time will be returned
					return false;
			}
		}

		/// <summary>
		/// Returns a reason only for Run, Total and Cumulative keys, and a Total key has one only
		/// for a single-run stage.
		/// </summary>
		public String DisqReason(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return string.Empty;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].RunDisqReason(key.RunNumber.Value);
				case StageTimeKeyType.Total:
					return this.stageTimes[key.StageName].TotalDisqReason;
				case StageTimeKeyType.Cumulative:
					var storedResultAtCumulative = this.CumulativeResultAt(key.StageName);
					return storedResultAtCumulative.DisqReason;
				default:
					// No disq reason for sector, best, or best run
					return string.Empty;
			}
		}

		/// <summary>
		/// A disqualified key shows its reason, possibly empty, in place of a time. Otherwise the
		/// time is formatted with the event's display format.
		/// </summary>
		public String ResultForDisplay(StageTimeKey key)
		{
			if (this.Disq(key))
			{
				return this.DisqReason(key) ?? string.Empty;
			}
			TimeSpan? timeTaken = this.TimeTaken(key);
			if (timeTaken.HasValue)
			{
				return this.entryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeTaken);
			}
			return string.Empty;
		}

		/// <summary>
		/// A Total key reads a manual seconds value stored under the stage's penalty name, or zero
		/// when that value is absent or of another type. A Cumulative key takes the interim
		/// result's penalty, and other keys have none. Unlike the other queries, this does not
		/// check that the stage exists.
		/// </summary>
		public TimeSpan Penalty(StageTimeKey key)
		{
			switch (key.KeyType)
			{
				case StageTimeKeyType.Total:
					// Penalty applied to the stage total
					ManualValueSeconds penaltyValue = this.entryEvent.GetManualValue(ManualValuePrototype.StagePenaltyName(key.StageName)) as ManualValueSeconds;
					if (penaltyValue == null)
					{
						return TimeSpan.Zero;
					}
					return penaltyValue.ValueAsTimeSpan;
				case StageTimeKeyType.Cumulative:
					var storedResultAtCumulative = this.CumulativeResultAt(key.StageName);
					return storedResultAtCumulative.TotalTimePenalty;
				default:
					return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Only Run and Sector keys can be non-counter.
		/// </summary>
		public bool RunIsNonCounter(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return false;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].RunIsNonCounter(key.RunNumber.Value);
				default:
					return false;
			}
		}

		/// <summary>
		/// Creates the stage if it is missing, so a position can be stored for an entry with no
		/// runs on that stage.
		/// </summary>
		public void SetPosition(StageTimeKey key, Position position)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				this.stageTimes.Add(key.StageName, new StageTime(key.StageName));
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
					this.stageTimes[key.StageName].SetSectorPosition(key.RunNumber.Value, key.SectorLeg, position);
					break;
				case StageTimeKeyType.Run:
					this.stageTimes[key.StageName].SetRunPosition(key.RunNumber.Value, position);
					break;
				case StageTimeKeyType.BestSector:
					this.stageTimes[key.StageName].SetBestSectorPosition(key.SectorLeg, position);
					break;
				case StageTimeKeyType.BestRunSector:
					this.stageTimes[key.StageName].SetBestRunSectorPosition(key.SectorLeg, position);
					break;
				case StageTimeKeyType.BestRun:
					this.stageTimes[key.StageName].BestPosition = position;
					break;
				case StageTimeKeyType.Total:
					this.stageTimes[key.StageName].TotalPosition = position;
					break;
				case StageTimeKeyType.Cumulative:
					this.stageTimes[key.StageName].CumulativePosition = position;
					break;
				default:
					throw new InvalidOperationException("Unknown StageTimeKeyType: " + key.KeyType);
			}
		}

		public Position GetPosition(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return null;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
					return this.stageTimes[key.StageName].GetSectorPosition(key.RunNumber.Value, key.SectorLeg);
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].GetRunPosition(key.RunNumber.Value);
				case StageTimeKeyType.BestSector:
					return this.stageTimes[key.StageName].GetBestSectorPosition(key.SectorLeg);
				case StageTimeKeyType.BestRunSector:
					return this.stageTimes[key.StageName].GetBestRunSectorPosition(key.SectorLeg);
				case StageTimeKeyType.BestRun:
					return this.stageTimes[key.StageName].BestPosition;
				case StageTimeKeyType.Total:
					return this.stageTimes[key.StageName].TotalPosition;
				case StageTimeKeyType.Cumulative:
					return this.stageTimes[key.StageName].CumulativePosition;
				default:
					throw new InvalidOperationException("Unknown StageTimeKeyType: " + key.KeyType);
			}
		}

		/// <summary>
		/// Does not create the stage: the dictionary indexer throws for a stage not yet present, so
		/// the constructor or SetPosition must have added it first.
		/// </summary>
		public void SetTimeBehind(StageTimeKey key, TimeBehind timeBehind)
		{
			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
					this.stageTimes[key.StageName].SetSectorTimeBehind(key.RunNumber.Value, key.SectorLeg, timeBehind);
					break;
				case StageTimeKeyType.Run:
					this.stageTimes[key.StageName].SetRunTimeBehind(key.RunNumber.Value, timeBehind);
					break;
				case StageTimeKeyType.BestSector:
					this.stageTimes[key.StageName].SetBestSectorTimeBehind(key.SectorLeg, timeBehind);
					break;
				case StageTimeKeyType.BestRunSector:
					this.stageTimes[key.StageName].SetBestRunSectorTimeBehind(key.SectorLeg, timeBehind);
					break;
				case StageTimeKeyType.BestRun:
					this.stageTimes[key.StageName].BestTimeBehind = timeBehind;
					break;
				case StageTimeKeyType.Total:
					this.stageTimes[key.StageName].TotalTimeBehind = timeBehind;
					break;
				case StageTimeKeyType.Cumulative:
					this.stageTimes[key.StageName].CumulativeTimeBehind = timeBehind;
					break;
				default:
					throw new InvalidOperationException("Unknown StageTimeKeyType: " + key.KeyType);
			}
		}

		public TimeBehind GetTimeBehind(StageTimeKey key)
		{
			if (!this.stageTimes.ContainsKey(key.StageName))
			{
				return null;
			}

			switch (key.KeyType)
			{
				case StageTimeKeyType.Sector:
					return this.stageTimes[key.StageName].GetSectorTimeBehind(key.RunNumber.Value, key.SectorLeg);
				case StageTimeKeyType.Run:
					return this.stageTimes[key.StageName].GetRunTimeBehind(key.RunNumber.Value);
				case StageTimeKeyType.BestSector:
					return this.stageTimes[key.StageName].GetBestSectorTimeBehind(key.SectorLeg);
				case StageTimeKeyType.BestRunSector:
					return this.stageTimes[key.StageName].GetBestRunSectorTimeBehind(key.SectorLeg);
				case StageTimeKeyType.BestRun:
					return this.stageTimes[key.StageName].BestTimeBehind;
				case StageTimeKeyType.Total:
					return this.stageTimes[key.StageName].TotalTimeBehind;
				case StageTimeKeyType.Cumulative:
					return this.stageTimes[key.StageName].CumulativeTimeBehind;
				default:
					throw new InvalidOperationException("Unknown StageTimeKeyType: " + key.KeyType);
			}
		}

		/// <summary>
		/// Zero for a stage with no stored runs. Otherwise the count includes placeholders and
		/// disqualified runs.
		/// </summary>
		public int RunsCompleted(string stageName)
		{
			if (!this.stageTimes.ContainsKey(stageName))
			{
				return 0;
			}
			return this.stageTimes[stageName].RunsCompleted;
		}
	}
}
