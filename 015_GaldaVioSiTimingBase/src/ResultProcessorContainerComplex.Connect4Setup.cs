using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
	public static partial class CalculatedResult
	{
		private static partial class ResultProcessorContainerComplex
		{
			/// <summary>
			/// The storage, construction, applicability and board helpers of the Connect 4
			/// processor, whose working half is ResultProcessorContainerComplex.Connect4Game.cs. Columns are
			/// lettered from A, rows numbered
			/// from 1 at the bottom.
			/// </summary>
			private partial class Connect4ResultProcessor
			{
				private BonusPenaltyTimeOrPointsResultComponent bonusPenaltyTimeOrPointsResultComponent;
				private List<Drop>[] columns;
				private Connect4Mode mode;
				private bool anyDropsMade;
				private Dictionary<PunchCompetitor, bool> gotDisc;
				private Dictionary<PunchCompetitor, int> dropsPerComp;
				private int teamDropCount;
				private int nextDropPtr;
				private int dropsSinceLastOpponent;
				private TimeSpan lastExpertModeDrop;
				private bool gameWon;
				private int jokersHeld;
				private bool jokerThisGame;
				private bool jokerNextGame;
				private Dictionary<Connect4LineType, int> lineTypeToCount;
				private Dictionary<Connect4LineType, List<ResultDetailBase>> lineTypeToBonus;
				private Connect4LineType? lastLineType;
				private int lineTypeInARowCount;
				private List<Drop[][]> previousGames;
				private bool gotAnyColumnFullNotes;
				private List<ResultDetailBase> minDropsCompetitorPenalties;

				public Connect4ResultProcessor(SplitWorking.ResultWorking result) : base(result)
				{
				}

				public override bool ProcessorApplies
				{
					get { return Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings != null; }
				}

				/// <summary>
				/// Resets all per-result game state. The board starts with settings.Columns empty
				/// columns.
				/// </summary>
				public override void InitaliseStorage()
				{
					Connect4Settings settings = Result.CourseVariant.Course.ComplexScoringConfig.Connect4Settings;

					bonusPenaltyTimeOrPointsResultComponent = new BonusPenaltyTimeOrPointsResultComponent();

					columns = new List<Drop>[settings.Columns];
					for (int x = 0; x < columns.Length; x++)
						columns[x] = new List<Drop>();

					mode = Connect4Mode.Basic;
					anyDropsMade = false;

					gotDisc = new Dictionary<PunchCompetitor, bool>();
					dropsPerComp = new Dictionary<PunchCompetitor, int>();
					foreach (PunchCompetitor comp in Result.Entry.PunchCompetitors)
					{
						// Each competitor of the entry starts with or without a disc as
						// StartWithDisc sets, and with no drops made.
						gotDisc[comp] = settings.StartWithDisc;
						dropsPerComp[comp] = 0;
					}

					teamDropCount = 0;
					nextDropPtr = 0;
					dropsSinceLastOpponent = 0;
					lastExpertModeDrop = TimeSpan.Zero;
					gameWon = false;
					jokersHeld = 0;
					jokerThisGame = false;
					jokerNextGame = false;

					lineTypeToCount = new Dictionary<Connect4LineType, int>();
					lineTypeToBonus = new Dictionary<Connect4LineType, List<ResultDetailBase>>();
					// Every line type is seeded with a zero count and an empty bonus list, so
					// lookups by any line type never miss a key.
					foreach (Connect4LineType lineType in Enum.GetValues(typeof(Connect4LineType)))
					{
						lineTypeToCount[lineType] = 0;
						lineTypeToBonus[lineType] = new List<ResultDetailBase>();
					}
					lastLineType = null;
					lineTypeInARowCount = 0;

					previousGames = new List<Drop[][]>();
					gotAnyColumnFullNotes = false;
					minDropsCompetitorPenalties = new List<ResultDetailBase>();
				}

				public override bool IsInvalid(SplitWorking split)
				{
					// This processor never marks a split invalid.
					return false;
				}

				private static string ColumnPointerToLetter(int columnPtr)
				{
					// Column 0 gives "A" and column 2 gives "C".
					return ((char)('A' + columnPtr)).ToString();
				}

				private static int ColumnLetterToPointer(string columnLetter)
				{
					// Only the first non-blank character counts, in either case, so " c" gives 2.
					// An empty or all-blank string throws IndexOutOfRangeException.
					return char.ToUpper(columnLetter.Trim()[0]) - 'A';
				}

				/// <summary>
				/// For example column 0, row 0 is "A1".
				/// </summary>
				private static string CellLegend(int columnPtr, int rowPtr)
				{
					// Row pointers are zero-based, but the legend numbers rows from 1.
					return ColumnPointerToLetter(columnPtr) + (rowPtr + 1).ToString();
				}
			}
		}
	}
}
