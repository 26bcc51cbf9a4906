/*
 * Scores four course formats from a team's punches, each in its own nested processor that applies
 * only when the course's complex scoring config holds settings for that format. The air-travel
 * part adds export columns from per-journey flags and amounts kept elsewhere in the partial class.
 * Boggle builds words from letter controls until a word-end control, checks them against allowed
 * words, and adds length bonus time and multiplied points. Extraction tracks one dream world at a
 * time, gathering evasion security, codes and a mark, and on a completion control adds a separate
 * line marking the assignment complete or failed. Treasure Ship moves treasure between cargo,
 * burial points, bought ships and attacked ships, and turns cargo into points at drop-off. For the
 * Boggle and Treasure Ship processors, InitaliseStorage must run before any punch is processed,
 * because it creates the collections ProcessPunch reads.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        static partial class ResultProcessorContainer
        {
            private partial class AirTravelResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// The values are distinct bits, so one journey can carry several outcomes at once:
                /// JourneyBonus | DestinationBonus is 10, and NotAttempted (0) means no bit is set.
                /// </summary>
                [Flags]
                private enum JourneyStatus
                {
                    NotAttempted = 0,
                    FailPenalty = 1,
                    JourneyBonus = 2,
                    UpgradeBonus = 4,
                    DestinationBonus = 8
                }
                /// <summary>
                /// Adds four elapsed-time columns for each configured journey, in the order bonus,
                /// upgrade, destination and fail, then one column for unused air miles after the
                /// base columns.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> _ExportColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.AirTravelJourney journey in Result.course.ComplexScoringConfig.AirTravelSettings.AirTravelJourney)
                        {
                            // The stored flags for this journey decide which of its four columns
                            // hold an amount and which hold null.
                            JourneyStatus status = journeyStatuses[journey.JourneyName];
                            // The bitwise and keeps just one flag, so it is non-zero only when
                            // that outcome was recorded; with status 10 the bonus and destination
                            // columns get amounts while the upgrade and fail columns get null.
                            // Both branches are cast to TimeSpan? so the conditional has one type.
                            _ExportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, (status & JourneyStatus.JourneyBonus) > 0 ? (TimeSpan?)journey.JourneyBonus : (TimeSpan?)null, "Journey " + journey.JourneyName + " Bonus"));
                            _ExportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, (status & JourneyStatus.UpgradeBonus) > 0 ? (TimeSpan?)UpgradeBonus(journey) : (TimeSpan?)null, "Journey " + journey.JourneyName + " Uppgrade"));
                            _ExportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, (status & JourneyStatus.DestinationBonus) > 0 ? (TimeSpan?)journey.DestinationBonus : (TimeSpan?)null, "Journey " + journey.JourneyName + " Destination"));
                            // The fail column shows the course-wide not-complete penalty rather
                            // than an amount held on the journey.
                            _ExportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, (status & JourneyStatus.FailPenalty) > 0 ? (TimeSpan?)Result.course.ComplexScoringConfig.AirTravelSettings.JourneyNotCompletePenalty : (TimeSpan?)null, "Journey " + journey.JourneyName + " Fail"));
                        }
                        _ExportColumns.Add(new ExportColumnElapsedTime(Result.course, Result.entryConcrete, unusedAirMilesBonus, "Unused Air Miles"));
                        return _ExportColumns.ToArray();
                    }
                }
            }
            /// <summary>
            /// Builds words from the letters of punched controls, closes each word at a word-end
            /// control, and scores only words that are allowed and not found before.
            /// </summary>
            private class BoggleResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Turns the number of accepted words into bonus or penalty lines once all punches
                /// are in.
                /// </summary>
                private BonusPenaltyRangeResultComponent bonusPenaltyRangeResultComponent;
                /// <summary>
                /// Lower-cased letters gathered since the last word end.
                /// </summary>
                private string currentWord;
                /// <summary>
                /// Sum of this word's letter scores after any letter multipliers; word multipliers
                /// are applied to it only when the word ends.
                /// </summary>
                private int currentWordScore;
                /// <summary>
                /// Time of the first letter of the current word; stays null until a letter punch
                /// has a time, and is the start point for multiplier time limits.
                /// </summary>
                private TimeSpan? wordStartTime;
                /// <summary>
                /// Multipliers punched but not yet used; each is removed when it is applied or runs
                /// out of time, and the rest are dropped at the next word end.
                /// </summary>
                private List<ComplexScoringConfig.BoggleMultiplierControl> pendingMultipliers;
                /// <summary>
                /// Allowed words in lower case, so they match the lower-cased letters whatever case
                /// the config uses.
                /// </summary>
                private List<string> dictionary;
                /// <summary>
                /// Accepted words, kept so the same word cannot score twice and so the total can be
                /// counted and exported.
                /// </summary>
                private List<string> words;
                /// <summary>
                /// Bonus time keyed by word length in letters.
                /// </summary>
                private Dictionary<int, TimeSpan> wordLengthBonuses;
                /// <summary>
                /// Accepted words counted per length, but only for lengths that have a configured
                /// bonus, because only those keys are created.
                /// </summary>
                private Dictionary<int, int> wordLengthCount;
                public BoggleResultProcessor(ComplexScoringResult result) : base(result) { }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.BoggleSettings != null;
                    }
                }
                /// <summary>
                /// Creates all per-competitor state before the first punch is processed.
                /// </summary>
                public override void InitaliseStorage()
                {
                    bonusPenaltyRangeResultComponent = new BonusPenaltyRangeResultComponent();
                    pendingMultipliers = new List<ComplexScoringConfig.BoggleMultiplierControl>();
                    // NewWord clears pendingMultipliers, so the list must be created on the line
                    // above first.
                    NewWord();
                    dictionary = new List<string>();
                    foreach (string word in Result.course.ComplexScoringConfig.BoggleSettings.AllowedWords)
                    {
                        dictionary.Add(word.ToLower());
                    }
                    words = new List<string>();
                    wordLengthBonuses = new Dictionary<int, TimeSpan>();
                    wordLengthCount = new Dictionary<int, int>();
                    // With no bonuses configured, both length dictionaries stay empty, so no
                    // length bonus is given and no per-length columns are exported.
                    if (Result.course.ComplexScoringConfig.BoggleSettings.BoggleBonuses != null)
                    {
                        foreach (ComplexScoringConfig.BoggleSettingsBoggleBonus bonus in Result.course.ComplexScoringConfig.BoggleSettings.BoggleBonuses)
                        {
                            // Dictionary.Add throws on a repeated key, so each letter count may
                            // appear only once among the bonuses.
                            wordLengthBonuses.Add(bonus.Letters, bonus.TimeControl.Time);
                            wordLengthCount.Add(bonus.Letters, 0);
                        }
                    }
                }
                /// <summary>
                /// Resets the per-word state; runs at start-up and after every word-end punch,
                /// whether or not the word was accepted.
                /// </summary>
                private void NewWord()
                {
                    currentWord = string.Empty;
                    currentWordScore = 0;
                    wordStartTime = null;
                    pendingMultipliers.Clear();
                }
                /// <summary>
                /// No punch is rejected by this processor; word checks are reported as notes
                /// instead.
                /// </summary>
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }
                /// <summary>
                /// One control may carry a letter, a multiplier and a word end at once. They are
                /// handled in that order, so a letter multiplier on a letter control is saved for
                /// the next scored letter, while a word multiplier on a word-end control applies to
                /// the word it closes.
                /// </summary>
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        if (punch.Control.ComplexScoringConfig.BoggleControl != null)
                        {
                            if (!wordStartTime.HasValue)
                            {
                                // The first timed letter fixes the word's start; if the first
                                // letter has no time, a later letter sets it.
                                wordStartTime = MinPunchTime(punch);
                            }
                            currentWord += punch.Control.ComplexScoringConfig.BoggleControl.Letter.ToLower();
                            // A letter without a score still lengthens the word but adds no
                            // points; a scored letter consumes any pending letter multipliers, so
                            // a score of 3 with a Double Letter pending adds 6.
                            if (punch.Control.ComplexScoringConfig.BoggleControl.Score.HasValue)
                            {
                                currentWordScore += ApplyMultipliers(line, MinPunchTime(punch), punch.Control.ComplexScoringConfig.BoggleControl.Score ?? 0, true);
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.BoggleMultiplierControl != null)
                        {
                            pendingMultipliers.Add(punch.Control.ComplexScoringConfig.BoggleMultiplierControl);
                        }
                        // A word end with no letters gathered only resets the word state.
                        if (punch.Control.ComplexScoringConfig.BoggleWordEndPoint != null)
                        {
                            if (currentWord.Length > 0)
                            {
                                // Exact, case-sensitive list match, which works because both the
                                // word and the dictionary are lower case.
                                if (!dictionary.Contains(currentWord))
                                {
                                    line.AddNote("Word: " + currentWord + " invalid");
                                }
                                else if (words.Contains(currentWord))
                                {
                                    line.AddNote("Word: " + currentWord + " already found");
                                }
                                else
                                {
                                    line.AddNote("Word: " + currentWord + " validated");
                                    words.Add(currentWord);
                                    // A word whose length has a configured bonus earns that bonus
                                    // time, for example a five-letter word when a five-letter
                                    // bonus exists.
                                    if (wordLengthBonuses.ContainsKey(currentWord.Length))
                                    {
                                        new ResultDetail(Result, line).AddBonusTime(wordLengthBonuses[currentWord.Length]);
                                    }
                                    if (wordLengthCount.ContainsKey(currentWord.Length))
                                    {
                                        wordLengthCount[currentWord.Length]++;
                                    }
                                    // Word multipliers are applied to the summed letter score:
                                    // letters worth 2, 3 and 6 give 11, and a pending Triple Word
                                    // makes 33 points in the configured points set.
                                    if (currentWordScore > 0)
                                    {
                                        new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.BoggleSettings.PointsSetNumber, ApplyMultipliers(line, MinPunchTime(punch), currentWordScore, false));
                                    }

                                }
                            }
                            // Resetting even after an invalid or repeated word stops its letters
                            // and unused multipliers from carrying into the next word.
                            NewWord();
                        }
                    }
                }
                /// <summary>
                /// Multiplies a score by every usable pending multiplier and removes each one it
                /// uses. Letter multipliers are usable only when isLetter is true and word
                /// multipliers only when it is false, so several usable ones compound: Double
                /// Letter and Triple Letter together give 6 times.
                /// </summary>
                private int ApplyMultipliers(ResultLine line, TimeSpan? punchTime, int currentScore, bool isLetter)
                {
                    int _currentScore = currentScore;
                    // The loop runs over a copy because multipliers are removed from the list
                    // inside it, and changing a List during foreach throws.
                    foreach (ComplexScoringConfig.BoggleMultiplierControl multiplier in pendingMultipliers.ToArray())
                    {
                        bool usable;
                        switch (multiplier.Type)
                        {
                            case ComplexScoringConfig.BoggleMultiplierType.DoubleWord:
                            case ComplexScoringConfig.BoggleMultiplierType.TripleWord:
                                usable = !isLetter;
                                break;
                            case ComplexScoringConfig.BoggleMultiplierType.DoubleLetter:
                            case ComplexScoringConfig.BoggleMultiplierType.TripleLetter:
                                usable = isLetter;
                                break;
                            default:
                                throw new InvalidOperationException("Unkown multiplier type");
                        }
                        if (usable)
                        {
                            // The multiplier is removed before its time limit is checked, so one
                            // that is out of time is lost, not kept for later.
                            pendingMultipliers.Remove(multiplier);
                            if (multiplier.TimeLimit.HasValue)
                            {
                                // Applies only if both times are known and the time since the
                                // word's first letter is within the limit: with a 2:00 limit and a
                                // start at 10:00, a punch at 11:30 (1:30 elapsed) qualifies and
                                // one at 12:30 (2:30 elapsed) does not.
                                if (!(wordStartTime.HasValue && punchTime.HasValue && multiplier.TimeLimit.Value >= punchTime.Value - wordStartTime.Value))
                                {
                                    // The elapsed value is null when either time is missing, and
                                    // it is still passed to the formatter.
                                    line.AddNote("Out of time " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(punchTime - wordStartTime));
                                    continue;
                                }
                            }
                            line.AddNote(CommonFunctions.FormatEnumName(multiplier.Type.ToString()) + " applied");
                            switch (multiplier.Type)
                            {
                                case ComplexScoringConfig.BoggleMultiplierType.DoubleLetter:
                                case ComplexScoringConfig.BoggleMultiplierType.DoubleWord:
                                    _currentScore *= 2;
                                    break;
                                case ComplexScoringConfig.BoggleMultiplierType.TripleLetter:
                                case ComplexScoringConfig.BoggleMultiplierType.TripleWord:
                                    _currentScore *= 3;
                                    break;
                            }
                        }
                    }
                    return _currentScore;
                }
                /// <summary>
                /// After the base work, the count of accepted words is scored against the
                /// configured bonus or penalty range and added as lines under its label.
                /// </summary>
                public override void AfterAllPunches()
                {
                    base.AfterAllPunches();
                    if (Result.course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus != null)
                    {
                        bonusPenaltyRangeResultComponent.AddRangeResultLines(Result, Result.course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus.BonusPenaltyRange, words.Count, Result.course.ComplexScoringConfig.BoggleSettings.NumberOfWordsBonus.Label);
                    }
                }
                /// <summary>
                /// Adds the total of accepted words and one count column for each word length that
                /// has a configured bonus.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> _ExportColumns = new List<ExportColumn>(base.ExportColumns);
                        _ExportColumns.Add(new ExportColumnInt(Result.entryConcrete, words.Count, "Total Words"));
                        foreach (int wordLength in wordLengthCount.Keys)
                        {
                            _ExportColumns.Add(new ExportColumnInt(Result.entryConcrete, wordLengthCount[wordLength], wordLength.ToString() + " Letters"));
                        }
                        return _ExportColumns.ToArray();
                    }
                }
            }
            /// <summary>
            /// Scores assignments made inside a timed dream world. A dream-world punch opens it and
            /// records the card numbers punched there; evasion, code and information punches fill
            /// it; a completion punch checks the gathered items against the chosen mark and adds a
            /// result line.
            /// </summary>
            private class ExtractionResultProcessor : ResultProcessorBaseOld
            {
                /// <summary>
                /// Marks by name, filled once in the constructor and used to check requirements and
                /// build export columns.
                /// </summary>
                Dictionary<string, ComplexScoringConfig.ExtractionMark> marks = new Dictionary<string, ComplexScoringConfig.ExtractionMark>();
                /// <summary>
                /// The open dream world, or null when none is open; most punches are accepted only
                /// while one is open.
                /// </summary>
                ComplexScoringConfig.ExtractionDreamWorld currentDreamWorld;
                /// <summary>
                /// Last evasion control counted or refused in the open dream world, used to stop
                /// the same control scoring twice in a row.
                /// </summary>
                CourseControl previousEvasion;
                /// <summary>
                /// Sum of the Security values of evasion punches in the open dream world.
                /// </summary>
                int currentEvasionTotal;
                List<ComplexScoringConfig.ExtractionCode> codePoints = new List<ComplexScoringConfig.ExtractionCode>();
                /// <summary>
                /// Card numbers from the punch that opened the dream world. Evasion and kicker
                /// punches need all of these cards; code and information punches need none of them.
                /// </summary>
                CardNumber[] currentPointMen;
                /// <summary>
                /// Marks already completed; a mark can earn its bonus only once.
                /// </summary>
                List<string> completedMarks = new List<string>();
                /// <summary>
                /// Set by a kicker punch. It blocks further in-world punches and lets completion
                /// happen before the end time.
                /// </summary>
                bool kicker;
                /// <summary>
                /// Punch time of the dream-world control plus that world's time allowance.
                /// </summary>
                TimeSpan currentDWEndTime = TimeSpan.Zero;
                /// <summary>
                /// Empty until an information punch chooses a mark; the empty value makes
                /// completion fail with "no SP".
                /// </summary>
                string currentMark = "";
                /// <summary>
                /// Set by any chess-totem punch, with no dream-world or card check.
                /// </summary>
                bool chessTotem;
                /// <summary>
                /// Mark names must be unique, because Dictionary.Add throws on a repeat. The
                /// ProcessorApplies check avoids reading settings that are null for courses of
                /// other formats.
                /// </summary>
                public ExtractionResultProcessor(ComplexScoringResult result) : base(result)
                {
                    if (ProcessorApplies)
                    {
                        foreach (ComplexScoringConfig.ExtractionMark mark in Result.course.ComplexScoringConfig.ExtractionSettings)
                        {
                            marks.Add(mark.Name, mark);
                        }
                    }
                }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.ExtractionSettings != null;
                    }
                }
                /// <summary>
                /// True only when every point-man card is among the punched cards: point men {A, B}
                /// with cards {A, B, C} pass, and {A, C} fails. With no dream world open it is
                /// false.
                /// </summary>
                bool CheckForPointMen(CardNumber[] cards)
                {
                    if (currentPointMen == null) return false;
                    foreach (CardNumber pair in currentPointMen)
                    {
                        bool found = false;
                        foreach (CardNumber card in cards)
                        {
                            if (card == pair)
                            {
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                /// <summary>
                /// True only when none of the point-man cards were punched: point men {A, B} with
                /// cards {C, D} pass, and {A, C} fails. With no dream world open it is false, so
                /// code and information punches then note "Incorrect Pair".
                /// </summary>
                bool CheckForExtractors(CardNumber[] cards)
                {
                    if (currentPointMen == null) return false;
                    foreach (CardNumber pair in currentPointMen)
                    {
                        bool found = false;
                        foreach (CardNumber card in cards)
                        {
                            if (card == pair)
                            {
                                found = true;
                            }
                        }
                        if (found)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                /// <summary>
                /// The parts of one punch are checked in a fixed order: completion, dream world,
                /// evasion, code, information, kicker, chess totem. Because completion comes first,
                /// one control can close the current dream world and open a new one. The method
                /// always returns false.
                /// </summary>
                public override bool ProcessPunch(ResultLine line, TeamPunch punch, bool alreadyInvalid)
                {
                    if (!alreadyInvalid)
                    {
                        // A completion punch with no open dream world does nothing.
                        if (punch.Control.ComplexScoringConfig.ExtractionComplete != null && currentDreamWorld != null)
                        {
                            // If no evasion or code has been gathered, completion is ignored with
                            // no note and the dream world stays open.
                            if (currentEvasionTotal != 0 || codePoints.Count != 0)
                            {
                                // Completion is allowed after a kicker or once the punch is not
                                // before the end time. A lifted comparison with a null time is
                                // false, so a punch with no time also counts as not before the end
                                // time.
                                if (kicker || !(MinPunchTime(punch) < currentDWEndTime))
                                {
                                    // The outcome goes on a new line of its own added to the
                                    // result, not onto the completion punch's line.
                                    ResultLine completeLine = new ResultLine(Result, null, false);
                                    bool meetsRequirements = true;
                                    if (currentMark == "")
                                    {
                                        meetsRequirements = false;
                                        completeLine.AddNote("no SP");
                                    }
                                    else
                                    {
                                        // Each code the mark requires must be among the gathered
                                        // codes; every missing one is noted and fails the
                                        // assignment.
                                        foreach (ComplexScoringConfig.ExtractionCode markCp in marks[currentMark].ExtractionCode)
                                        {
                                            bool found = false;
                                            foreach (ComplexScoringConfig.ExtractionCode codePoint in codePoints)
                                            {
                                                if (codePoint.Code == markCp.Code)
                                                {
                                                    found = true;
                                                }
                                            }
                                            if (!found)
                                            {
                                                meetsRequirements = false;
                                                completeLine.AddNote("no CP: " + markCp.Code);
                                            }
                                        }
                                        // The evasion total must reach the mark's Security: with
                                        // Security 5, a total of 4 fails and a total of 5 passes.
                                        if (currentEvasionTotal < marks[currentMark].Security)
                                        {
                                            meetsRequirements = false;
                                            completeLine.AddNote("no Evasion");
                                        }
                                        if (completedMarks.Contains(currentMark))
                                        {
                                            meetsRequirements = false;
                                            completeLine.AddNote("Same Mark");
                                        }
                                    }
                                    if (meetsRequirements)
                                    {
                                        completeLine.DescriptionForNoPunch = "Assignment Complete";
                                        completeLine.AddNote(currentMark);
                                        completedMarks.Add(currentMark);
                                        // The mark's bonus time is given only on success, and only
                                        // once per mark because of the completedMarks check above.
                                        new ResultDetail(Result, completeLine).AddBonusTime(marks[currentMark].TimeControl.Time);
                                    }
                                    else
                                    {
                                        completeLine.DescriptionForNoPunch = "Assignment Failed";
                                    }
                                    Result.AddLine(completeLine);
                                    // The dream-world state is cleared after both success and
                                    // failure; completed marks and the chess totem are kept for
                                    // the rest of the course.
                                    codePoints.Clear();
                                    currentDreamWorld = null;
                                    previousEvasion = null;
                                    currentEvasionTotal = 0;
                                    currentDWEndTime = TimeSpan.Zero;
                                    currentMark = "";
                                    currentPointMen = null;
                                    kicker = false;
                                }
                                else
                                {
                                    line.AddNote("Still in Dreamworld");
                                }
                            }
                        }
                        // A dream world opens when none is open, or replaces an open one that has
                        // no evasion or codes yet (a reset). A world that has either is kept, and
                        // the new punch is only noted.
                        if (punch.Control.ComplexScoringConfig.ExtractionDreamWorld != null)
                        {
                            bool useThisOne = false;
                            if (currentDreamWorld == null)
                            {
                                useThisOne = true;
                            }
                            else if (currentDreamWorld != null && currentEvasionTotal == 0 && codePoints.Count == 0)
                            {
                                line.AddNote("Reset");
                                useThisOne = true;
                            }
                            else
                            {
                                line.AddNote("Multiple Dreamworlds");
                            }
                            // A time is needed because the end time is computed from it; without
                            // one the dream world is not opened.
                            if (useThisOne && !MinPunchTime(punch).HasValue)
                            {
                                line.AddNote("Need punch time");
                            }
                            else if (useThisOne)
                            {
                                currentPointMen = punch.CardNumbersPunched;
                                currentDreamWorld = punch.Control.ComplexScoringConfig.ExtractionDreamWorld;
                                // For example, a punch at 0:40:00 with a 0:20:00 allowance gives
                                // an end time of 1:00:00.
                                currentDWEndTime = MinPunchTime(punch).Value + currentDreamWorld.TimeControl.Time;
                                line.AddNote("Ends: " + Result.course.Event.CombinedEvent.FormatTimespanElapsed(currentDWEndTime));
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ExtractionEvasion != null)
                        {
                            if (CheckForPointMen(punch.CardNumbersPunched))
                            {
                                // Needs an open world, no kicker, and a time before the end; a
                                // punch with no time compares as false here and is reported as not
                                // in the dream world.
                                if (currentDreamWorld != null && !kicker && MinPunchTime(punch) < currentDWEndTime)
                                {
                                    // Only back-to-back visits are blocked: A, B, A all count, but
                                    // A, A counts once.
                                    if (previousEvasion == null || previousEvasion != punch.Control)
                                    {
                                        if (punch.Control.ComplexScoringConfig.ExtractionEvasion.World == currentDreamWorld.World)
                                        {
                                            // Security values add up across evasion points of the
                                            // matching world, for example 3 then 2 gives 5.
                                            currentEvasionTotal += punch.Control.ComplexScoringConfig.ExtractionEvasion.Security;
                                            line.AddNote("EP Total: " + currentEvasionTotal);

                                        }
                                        else
                                        {
                                            line.AddNote("Incorrect Dreamworld");
                                        }
                                    }
                                    else
                                    {
                                        line.AddNote("Can't visit same EP twice in a row");
                                    }
                                    // Recorded even when the world did not match or the visit
                                    // repeated, so the next evasion is judged against this
                                    // control.
                                    previousEvasion = punch.Control;
                                }
                                else
                                {
                                    line.AddNote("Not in Dreamworld");
                                }
                            }
                            else
                            {
                                line.AddNote("Incorrect pair");
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ExtractionCode != null)
                        {
                            if (CheckForExtractors(punch.CardNumbersPunched))
                            {
                                if (currentDreamWorld != null && !kicker && MinPunchTime(punch) < currentDWEndTime)
                                {
                                    // Codes are added without a duplicate check; a repeated code
                                    // does not matter, because completion only asks whether each
                                    // required code is present.
                                    codePoints.Add(punch.Control.ComplexScoringConfig.ExtractionCode);
                                }
                                else
                                {
                                    line.AddNote("Not in Dreamworld");
                                }
                            }
                            else
                            {
                                line.AddNote("Incorrect Pair");
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ExtractionInformation != null)
                        {
                            if (CheckForExtractors(punch.CardNumbersPunched))
                            {
                                if (currentDreamWorld != null && !kicker && MinPunchTime(punch) < currentDWEndTime)
                                {
                                    // A later information punch replaces the chosen mark.
                                    currentMark = punch.Control.ComplexScoringConfig.ExtractionInformation.Mark;
                                }
                                else
                                {
                                    line.AddNote("Not in Dreamworld");
                                }
                            }
                            else
                            {
                                line.AddNote("Incorrect Pair");
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ExtractionKicker != null)
                        {
                            if (CheckForPointMen(punch.CardNumbersPunched))
                            {
                                if (currentDreamWorld != null && !kicker && MinPunchTime(punch) < currentDWEndTime)
                                {
                                    if (punch.Control.ComplexScoringConfig.ExtractionKicker.World == currentDreamWorld.World)
                                    {
                                        // From here no further in-world punches are accepted and
                                        // the next completion punch closes the world without
                                        // waiting for the end time.
                                        kicker = true;
                                        line.AddNote("Kicker Applied");
                                    }
                                    else
                                    {
                                        line.AddNote("Incorrect Dreamworld");
                                    }
                                }
                                else
                                {
                                    line.AddNote("Not in Dreamworld");
                                }
                            }
                            else
                            {
                                line.AddNote("Incorrect pair");
                            }
                        }
                        if (punch.Control.ComplexScoringConfig.ExtractionChessTotem != null)
                        {
                            chessTotem = true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Exports one column per mark, holding the Minutes component of its bonus time if
                /// the mark was completed and "0" if not, then a 1 or 0 column for the chess totem.
                /// </summary>
                public override ExportColumn[] ExportColumns
                {
                    get
                    {
                        List<ExportColumn> _ExportColumns = new List<ExportColumn>(base.ExportColumns);
                        foreach (ComplexScoringConfig.ExtractionMark mark in marks.Values)
                        {
                            _ExportColumns.Add(new ExportColumnString(Result.entryConcrete, completedMarks.Contains(mark.Name) ? mark.TimeControl.Time.Minutes.ToString() : "0", mark.Name));
                        }
                        _ExportColumns.Add(new ExportColumnString(Result.entryConcrete, chessTotem ? "1" : "0", "Chess Totem"));
                        return _ExportColumns.ToArray();
                    }
                }
            }
            private partial class TreasureShipResultProcessor : ResultProcessorBaseNew
            {
                /// <summary>
                /// Answers whether a treasure's open band includes the punch time.
                /// </summary>
                private OpenBandResultComponent openBandResultComponent;
                /// <summary>
                /// Treasure carried now; it can rise only as far as capacity through pickups and
                /// attacks, and becomes points at drop-off.
                /// </summary>
                private decimal currentCargo;
                /// <summary>
                /// Treasure left at each burial point, keyed by the point's Bp value.
                /// </summary>
                private Dictionary<decimal, decimal> buried;
                /// <summary>
                /// Cargo limit; it starts at the course's initial capacity and is replaced by each
                /// ship bought.
                /// </summary>
                private int capacity;
                /// <summary>
                /// The nation chosen at a nation control; while it is null, purchases, burial,
                /// attacks and drop-off are refused.
                /// </summary>
                private ComplexScoringConfig.TreasureShipNation allegiance;
                /// <summary>
                /// Ship controls already attacked, so a repeat attack earns no treasure.
                /// </summary>
                private List<CourseControl> attackedShips;
                /// <summary>
                /// Treasure taken from each nation's ships, including at-war bonus; the keys are
                /// created in InitaliseStorage.
                /// </summary>
                private Dictionary<string, decimal> nationTotals;
                private decimal atWarBonusTotal;
                private decimal spentOnShips;
                /// <summary>
                /// The penalty details given for attacking ships of the competitor's own nation.
                /// </summary>
                private List<ResultDetail> attackOwnPenaltyTotal;
                public TreasureShipResultProcessor(ComplexScoringResult result) : base(result) { }
                public override bool ProcessorApplies
                {
                    get
                    {
                        return Result.course.ComplexScoringConfig.TreasureShipSettings != null;
                    }
                }
                public override void InitaliseStorage()
                {
                    openBandResultComponent = new OpenBandResultComponent();
                    currentCargo = 0;
                    buried = new Dictionary<decimal, decimal>();
                    capacity = Result.course.ComplexScoringConfig.TreasureShipSettings.InitialCapacity;
                    allegiance = null;
                    attackedShips = new List<CourseControl>();
                    nationTotals = new Dictionary<string, decimal>();
                    // One total is kept for each nation that appears on any nation or ship
                    // control, whether or not it is ever attacked.
                    foreach (CourseControl control in Result.course.OnlyVariant.Controls)
                    {
                        // The ContainsKey checks stop Dictionary.Add from throwing when several
                        // controls name the same nation.
                        if (control.ComplexScoringConfig.TreasureShipNation != null && !nationTotals.ContainsKey(control.ComplexScoringConfig.TreasureShipNation.Nation))
                        {
                            nationTotals.Add(control.ComplexScoringConfig.TreasureShipNation.Nation, 0);
                        }
                        if (control.ComplexScoringConfig.TreasureShip != null && !nationTotals.ContainsKey(control.ComplexScoringConfig.TreasureShip.Nation))
                        {
                            nationTotals.Add(control.ComplexScoringConfig.TreasureShip.Nation, 0);
                        }
                    }
                    atWarBonusTotal = 0;
                    spentOnShips = 0;
                    attackOwnPenaltyTotal = new List<ResultDetail>();
                }
                public override bool IsInvalid(ResultLine line, TeamPunch punch)
                {
                    return false;
                }
                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (!invalid)
                    {
                        // Allegiance can change: each nation punch replaces the last, and later
                        // checks use the newest one.
                        if (punch.Control.ComplexScoringConfig.TreasureShipNation != null)
                        {
                            allegiance = punch.Control.ComplexScoringConfig.TreasureShipNation;
                        }

                        if (punch.Control.ComplexScoringConfig.TreasureShipTeamShip != null)
                        {
                            if (allegiance == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
                            }
                            else if (punch.Control.ComplexScoringConfig.TreasureShipTeamShip.Nation == allegiance.Nation || punch.Control.ComplexScoringConfig.TreasureShipTeamShip.Nation == "Neutral")
                            {
                                TimeSpan? punchTime = MinPunchTime(punch);
                                if (!punchTime.HasValue)
                                {
                                    line.AddNote("Need punch time");
                                }
                                else
                                {
                                    // The cost is the amount of the first treasure band open at
                                    // the punch time, or 0 if none is open; it is added to cargo,
                                    // so a negative amount is a price.
                                    decimal shipCost = TreasureShipTreasureAmount(punch.Control.ComplexScoringConfig.TreasureShipTeamShip.TreasureShipTreasure, punchTime.Value);
                                    // The purchase is refused only if cargo would go below zero:
                                    // with cargo 40, an amount of -50 is refused and -30 leaves
                                    // 10.
                                    if (currentCargo + shipCost < 0)
                                    {
                                        line.AddNote("Not enough treasure");
                                    }
                                    else
                                    {
                                        // The new ship's capacity replaces the old one rather than
                                        // being added to it.
                                        capacity = punch.Control.ComplexScoringConfig.TreasureShipTeamShip.Capacity;
                                        line.AddNote("Purchased " + punch.Control.ComplexScoringConfig.TreasureShipTeamShip.Type);
                                        spentOnShips += shipCost;
                                        currentCargo += shipCost;
                                        AddCurrentCargoNote(line);
                                    }
                                }
                            }
                            else
                            {
                                line.AddNote("Can't purchase here");
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.TreasureShipBuriedDrop != null)
                        {
                            if (allegiance == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
                            }
                            else
                            {
                                // All cargo is dropped and added to whatever that point already
                                // holds; the first drop creates the point's entry.
                                if (!buried.ContainsKey(punch.Control.ComplexScoringConfig.TreasureShipBuriedDrop.Bp))
                                {
                                    buried.Add(punch.Control.ComplexScoringConfig.TreasureShipBuriedDrop.Bp, 0);
                                }
                                buried[punch.Control.ComplexScoringConfig.TreasureShipBuriedDrop.Bp] += currentCargo;
                                currentCargo = 0;
                                AddCurrentCargoNote(line);
                                line.AddNote("Total Buried: " + buried[punch.Control.ComplexScoringConfig.TreasureShipBuriedDrop.Bp]);
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.TreasureShipBuriedPickUp != null)
                        {
                            if (allegiance == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
                            }
                            else if (!buried.ContainsKey(punch.Control.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp))
                            {
                                buried.Add(punch.Control.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp, 0);
                                line.AddNote("Empty");
                            }
                            else
                            {
                                decimal buriedAmount = buried[punch.Control.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp];
                                decimal stillBuried = 0;
                                // Only as much as fits is taken: with capacity 100, cargo 70 and
                                // 50 buried, 30 is picked up, 20 stays buried and cargo becomes
                                // 100.
                                if (buriedAmount + currentCargo > capacity)
                                {
                                    stillBuried = buriedAmount + currentCargo - capacity;
                                }
                                currentCargo += (buriedAmount - stillBuried);
                                AddCurrentCargoNote(line);
                                line.AddNote("Picked Up: " + (buriedAmount - stillBuried));
                                buried[punch.Control.ComplexScoringConfig.TreasureShipBuriedPickUp.Bp] = stillBuried;
                                if (stillBuried > 0)
                                {
                                    line.AddNote("Buried: " + stillBuried);
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.TreasureShip != null)
                        {
                            if (allegiance == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
                            }
                            else if (attackedShips.Contains(punch.Control))
                            {
                                if (punch.Control.ComplexScoringConfig.TreasureShip.Nation == allegiance.Nation)
                                {
                                    ResultDetail penalty = new ResultDetail(Result, line);
                                    penalty.AddPenaltyTime(Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceAttackPenaltySubsequent);
                                    attackOwnPenaltyTotal.Add(penalty);
                                    line.AddNote("Attack own nation again");
                                }
                                else
                                {
                                    line.AddNote("Already attacked");
                                }
                            }
                            else
                            {
                                // The ship counts as attacked before the time check, so a first
                                // attack with no punch time still blocks a later retry of that
                                // ship.
                                attackedShips.Add(punch.Control);
                                if (punch.Control.ComplexScoringConfig.TreasureShip.Nation == allegiance.Nation)
                                {
                                    ResultDetail penalty = new ResultDetail(Result, line);
                                    penalty.AddPenaltyTime(Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceAttackPenalty);
                                    attackOwnPenaltyTotal.Add(penalty);
                                    line.AddNote("Attack own nation");
                                }
                                else
                                {
                                    TimeSpan? punchTime = MinPunchTime(punch);
                                    if (!punchTime.HasValue)
                                    {
                                        line.AddNote("Need punch time");
                                    }
                                    else
                                    {
                                        decimal atWarWithBonus = 0;
                                        // If the target nation is listed more than once, the
                                        // running at-war total grows each time, while the bonus
                                        // added to this attack is counted only once.
                                        foreach (ComplexScoringConfig.TreasureShipAtWarWith atWarWith in allegiance.TreasureShipAtWarWith)
                                        {
                                            if (atWarWith.Nation == punch.Control.ComplexScoringConfig.TreasureShip.Nation)
                                            {
                                                atWarWithBonus = allegiance.AtWarWithTreasureBonus;
                                                atWarBonusTotal += atWarWithBonus;
                                                line.AddNote("At War Bonus");
                                            }
                                        }
                                        decimal treasureAmount = TreasureShipTreasureAmount(punch.Control.ComplexScoringConfig.TreasureShip.TreasureShipTreasure, punchTime.Value);
                                        decimal toAdd = 0;
                                        // Anything over capacity is lost: with capacity 100, cargo
                                        // 80, treasure 30 and a bonus of 5, 15 is lost and 20 is
                                        // loaded.
                                        if (treasureAmount + atWarWithBonus + currentCargo > capacity)
                                        {
                                            decimal overCapacity = treasureAmount + atWarWithBonus + currentCargo - capacity;
                                            line.AddNote("Capacity reached, lost " + overCapacity);
                                            toAdd = treasureAmount + atWarWithBonus - overCapacity;
                                        }
                                        else
                                        {
                                            toAdd = treasureAmount + atWarWithBonus;
                                        }
                                        // The target nation's total is credited with what was
                                        // actually loaded; its key exists because every ship
                                        // control's nation was added in InitaliseStorage.
                                        nationTotals[punch.Control.ComplexScoringConfig.TreasureShip.Nation] += toAdd;
                                        currentCargo += toAdd;
                                        AddCurrentCargoNote(line);
                                    }
                                }
                            }
                        }

                        if (punch.Control.ComplexScoringConfig.TreasureShipFinishDropOff != null)
                        {
                            if (allegiance == null)
                            {
                                line.AddNote("No " + Result.course.ComplexScoringConfig.TreasureShipSettings.AllegianceWord);
                            }
                            else
                            {
                                // All cargo becomes points in the configured points set at once;
                                // treasure still buried is not counted.
                                decimal dropOffValue = currentCargo;
                                currentCargo = 0;
                                AddCurrentCargoNote(line);
                                new ResultDetail(Result, line).AddPoints(Result.course.ComplexScoringConfig.TreasureShipSettings.OffloadedPointsSetNumber, dropOffValue);
                            }
                        }
                    }
                }
                private void AddCurrentCargoNote(ResultLine line)
                {
                    line.AddNote("Cargo " + currentCargo);
                }
                /// <summary>
                /// Treasures are checked in array order and the first whose band is open at the
                /// punch time wins; the punch time is passed as both ends of the interval tested.
                /// </summary>
                private decimal TreasureShipTreasureAmount(ComplexScoringConfig.TreasureShipTreasure[] treasures, TimeSpan punchTime)
                {
                    foreach (ComplexScoringConfig.TreasureShipTreasure treasure in treasures)
                    {
                        if (openBandResultComponent.IsOpen(treasure.OpenBand, punchTime, punchTime))
                        {
                            return treasure.Amount;
                        }
                    }
                    return 0;
                }
            }
        }
    }
}
