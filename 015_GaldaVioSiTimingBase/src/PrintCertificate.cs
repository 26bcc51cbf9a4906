/*
 * Builds certificate pages for an event's entries and sends them either to a printer or to a PDF
 * stream. The four public entry points all lead into PrintCertificateInternal. It checks the
 * event's certificate layout and keeps only entries with a valid result. If any entries remain, or
 * a test is requested, it creates an instance set up for the printer or the PDF stream. That
 * instance holds the event, the test flag and the entry-to-combined-result map, which CreatePages
 * walks to build one page per entry, or one sample page in test mode. CreatePage turns each layout
 * item into one positioned text line by collecting its parts and joining them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
   /// <summary>
   /// Instances are only created inside PrintCertificateInternal, since the constructor is private,
   /// and the three fields below are assigned there before Print is called.
   /// </summary>
   public class PrintCertificate : PrintJobBase
   {
      /// <summary>
      /// Prints one entry's certificate, taking the event from the entry itself; nothing is printed
      /// if the entry has no valid result.
      /// </summary>
      public static void Print(Application application, ConnectionString printer, EntryEvent entry)
      {
         PrintCertificateInternal(application, printer, null, entry.Event, false, new EntryEvent[] { entry });
      }
      /// <summary>
      /// Writes one entry's certificate as PDF to the caller's stream; passing a null printer is
      /// what selects the PDF path inside PrintCertificateInternal.
      /// </summary>
      public static void PDF(Application application, Stream pdfStream, EntryEvent entry)
      {
         PrintCertificateInternal(application, null, pdfStream, entry.Event, false, new EntryEvent[] { entry });
      }
      /// <summary>
      /// Prints certificates for several entries of the given event in one job, one page per entry
      /// that passes the result check; entries that fail it are skipped without error.
      /// </summary>
      public static void PrintBatch(Application application, ConnectionString printer, Event eventObj, EntryEvent[] entries)
      {
         PrintCertificateInternal(application, printer, null, eventObj, false, entries);
      }
      /// <summary>
      /// Prints a single sample page with placeholder values and guide boxes; no entries are
      /// passed, so the validity filter below adds nothing and the test flag alone triggers
      /// printing.
      /// </summary>
      public static void Test(Application application, ConnectionString printer, Event eventObj)
      {
         PrintCertificateInternal(application, printer, null, eventObj, true, new EntryEvent[0]);
      }
      static void PrintCertificateInternal(Application application, ConnectionString printer, Stream pdfStream, Event eventObj, bool isTest, EntryEvent[] entries)
      {
         // Throws InvalidOperationException when the layout or its item list is missing, before
         // any entry is looked at.
         if (eventObj.CertificateLayout == null || eventObj.CertificateLayout.CertificateItem == null)
         {
            throw new InvalidOperationException("Cannot retrieve certificate layout, probably incorrect format.");
         }
         // Maps each printable entry to its combined-event result, with null values for plain
         // layouts. Add throws on a duplicate entry, so the entries passed in must be distinct.
         Dictionary<EntryEvent, CombinedEventResult> entriesToCombinedEventResult = new Dictionary<EntryEvent, CombinedEventResult>();
         foreach (EntryEvent entry in entries)
         {
            bool validResult;
            CombinedEventResult combinedEventResult = null;

            // Validity has three cases. A plain layout needs result data and no disqualification.
            // A combined layout on a single-event combined event accepts no entry at all.
            // Otherwise the combined result must exist and be OK over all events. So in combined
            // mode every stored value is non-null, which CreatePage relies on when it reads
            // combinedEventResult without checking.
            if (!eventObj.CertificateLayout.CombinedEvent)
            {
               validResult = entry.GotResultData && !entry.Result.Disq;
            }
            else if (eventObj.CombinedEvent.IsSingleEvent)
            {
               validResult = false;
            }
            else
            {
               combinedEventResult = entry.CombinedEventResultClass;
               validResult = combinedEventResult != null && combinedEventResult.OKOverallAllEvents;
            }
            if (validResult)
            {
               entriesToCombinedEventResult.Add(entry, combinedEventResult);
            }
         }
         // When no entry qualified, nothing is printed unless this is a test.
         if (isTest || entriesToCombinedEventResult.Count > 0)
         {
            PrintCertificate printCertificate;
            // The cast to object forces a reference comparison, so any == operator defined on
            // ConnectionString is bypassed.
            if ((object)printer == null)
            {
               // The PDF path takes its orientation from the layout's Landscape flag; the header
               // text is only built for the printer path.
               printCertificate = new PrintCertificate(application, PrintJobParameters.CreateForPdfStream(application, pdfStream, eventObj.CertificateLayout.Landscape, 100));
            }
            else
            {
               string headerText;
               if (isTest)
               {
                  headerText = "Certificate Test";
               }
               else if (entries.Length == 1)
               {
                  // This reads entries[0] directly. It can only be reached when at least one entry
                  // qualified, which with a single entry means entries[0] did.
                  headerText = "Certificate " + entries[0].Entry.NameForDisplay;
               }
               else
               {
                  headerText = "Certificates Batch";
               }
               printCertificate = new PrintCertificate(application, new PrintJobParameters(printer, headerText, eventObj.CertificateLayout.Landscape ? PrintOrientation.Landscape : PrintOrientation.Portrait, 1, 100));
            }
            // The page-building overrides read these three fields, so they must be set before
            // Print is called.
            printCertificate.eventObj = eventObj;
            printCertificate.isTest = isTest;
            printCertificate.entriesToCombinedEventResult = entriesToCombinedEventResult;
            printCertificate.Print();
         }
      }
      PrintCertificate(Application application, PrintJobParameters printJobParameters)
         : base(application, printJobParameters)
      {
      }
      Event eventObj;
      bool isTest;
      /// <summary>
      /// Keys are the entries to print. Values are null for plain layouts and non-null for combined
      /// ones.
      /// </summary>
      Dictionary<EntryEvent, CombinedEventResult> entriesToCombinedEventResult;

      /// <summary>
      /// Returns one page per qualifying entry, in the dictionary's enumeration order, or exactly
      /// one sample page in test mode. In test mode the entry and combined result are passed as
      /// null.
      /// </summary>
      protected override Item[][][] CreatePages()
      {
         List<Item[][]> pages = new List<Item[][]>();
         if (isTest)
         {
            // Create a test page.
            pages.Add(CreatePage(null, null));
         }
         else
         {
            foreach (EntryEvent entry in entriesToCombinedEventResult.Keys)
            {
               // Create a certificate page for this entry.
               pages.Add(CreatePage(entry, entriesToCombinedEventResult[entry]));
            }
         }
         return pages.ToArray();
      }
      Item[][] CreatePage(EntryEvent entry, CombinedEventResult combinedEventResult)
      {
         List<Item[]> items = new List<Item[]>();
         // When a background image is set, it becomes the first row in the page's item list, ahead
         // of the guide boxes and text.
         Image headerBackground = eventObj.CertificateBackground;
         if (headerBackground != null)
         {
            items.Add(Item.CreateBackgroundImage(headerBackground));
         }
         float factor;
         // Old-style coordinates scale the designer's 0-1000 range to the page width. For example,
         // with PageWidth 850 the factor is 0.85, and an item at X 500 lands at 425.
         if (eventObj.CertificateLayout.OldStyleXY)
         {
            factor = (float)PageWidth / 1000;  // X on certificate designer is 0 -> 1000.
         }
         else
         {
            factor = 3.9370077f;  // MM to hundredths of an inch.
         }
         // Draws two half-page-wide, full-height boxes, the second starting at the page midpoint.
         // Both are shifted by the layout's X and Y adjustments, matching how text positions are
         // computed below.
         if (isTest)
         {
            // Guide boxes.
            items.Add(new Item[] {
               Item.CreateBoxAt((int)Math.Round(eventObj.CertificateLayout.XAdjust * factor), (int)Math.Round(eventObj.CertificateLayout.YAdjust * factor), PageWidth / 2, PageHeight),
               Item.CreateBoxAt((int)Math.Round(eventObj.CertificateLayout.XAdjust * factor) + (PageWidth / 2), (int)Math.Round(eventObj.CertificateLayout.YAdjust * factor), PageWidth / 2, PageHeight) });
         }
         // This flag is local to one page, so export columns are calculated at most once per
         // entry, on the first export-column item that needs them.
         bool exportColumnValuesCalculated = false;
         // Each layout item yields at most one text line built from its parts. Parts that produce
         // nothing are left out rather than shown empty.
         foreach (CertificateLayout.CertificateItem certificateItem in eventObj.CertificateLayout.CertificateItem)
         {
            List<string> word = new List<string>();
            foreach (object item in certificateItem.Items)
            {
               if (item is CertificateLayout.CertificateItemName)
               {
                  if (isTest)
                  {
                     word.Add("Sam Sample");
                  }
                  else
                  {
                     word.Add(entry.Entry.NameForDisplay);
                  }
               }
               else if (item is CertificateLayout.CertificateItemCourse)
               {
                  if (isTest)
                  {
                     // Test mode uses the event's longest course name as the sample. Because the
                     // comparison is a strict >, ties keep the first course found, and an empty
                     // course list adds nothing.
                     string longestName = string.Empty;
                     foreach (Course course in Course.GetCoursesForEvent(eventObj))
                     {
                        if (course.Name.Length > longestName.Length)
                        {
                           longestName = course.Name;
                        }
                     }
                     if (!string.IsNullOrEmpty(longestName))
                     {
                        word.Add(longestName);
                     }
                  }
                  else if (!eventObj.CertificateLayout.CombinedEvent && entry.Class != null)
                  {
                     word.Add(entry.Class.Course.Name);
                  }
               }
               else if (item is CertificateLayout.CertificateItemClass)
               {
                  if (isTest)
                  {
                     // Same longest-name rule as the course sample, applied to the event's
                     // classes.
                     string longestName = string.Empty;
                     foreach (Class _class in Class.GetClassesForEvent(eventObj))
                     {
                        if (_class.Name.Length > longestName.Length)
                        {
                           longestName = _class.Name;
                        }
                     }
                     if (!string.IsNullOrEmpty(longestName))
                     {
                        word.Add(longestName);
                     }
                  }
                  else
                  {
                     if (!eventObj.CertificateLayout.CombinedEvent)
                     {
                        if (entry.Class != null)
                        {
                           word.Add(entry.Class.Name);
                        }
                     }
                     else
                     {
                        // combinedEventResult is non-null here, because combined-mode entries were
                        // only stored when their combined result existed.
                        word.Add(combinedEventResult.CombinedEventClass.Name);
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemTime)
               {
                  TimeSpan? time = null;
                  if (isTest)
                  {
                     // The sample time is 5 hours, 4 minutes and 3.21 seconds.
                     time = new TimeSpan(0, 5, 4, 3, 210);
                  }
                  else
                  {
                     if (!eventObj.CertificateLayout.CombinedEvent)
                     {
                        if (entry.Class != null)
                        {
                           ResultMethod resultMethod = entry.Class.Course.ResultMethod;
                           // A time is only shown when the course's result method is Time or
                           // LiveEventMonitor; any other method leaves the time part out.
                           if (resultMethod == ResultMethod.Time || resultMethod == ResultMethod.LiveEventMonitor)
                           {
                              time = entry.Result.TotalTime;
                           }
                        }
                     }
                     else
                     {
                        // Combined layouts judge the result method from the combined class's
                        // representative course, and skip the time when there is no such course.
                        if (combinedEventResult.CombinedEventClass.CourseForRepresentation != null)
                        {
                           ResultMethod checkResultMethod = combinedEventResult.CombinedEventClass.CourseForRepresentation.ResultMethod;
                           if (checkResultMethod == ResultMethod.Time || checkResultMethod == ResultMethod.LiveEventMonitor)
                           {
                              time = combinedEventResult.TotalTime();
                           }
                        }
                     }
                  }
                  // Drops the time part whenever none of the branches above set a time.
                  if (time != null)
                  {
                     word.Add(TimeFunctions.TimeSpanToTime(time, ((CertificateLayout.CertificateItemTime)item).Format, false));
                  }
               }
               else if (item is CertificateLayout.CertificateItemAwardLevel)
               {
                  if (isTest)
                  {
                     // Picks the longest award standard across all courses of the event, with the
                     // same tie and empty rules as the course and class samples.
                     string longestName = string.Empty;
                     foreach (Course course in Course.GetCoursesForEvent(eventObj))
                     {
                        foreach (AwardLevel awardLevel in AwardLevel.GetAwardLevelsForCourse(course))
                        {
                           if (awardLevel.Standard.Length > longestName.Length)
                           {
                              longestName = awardLevel.Standard;
                           }
                        }
                     }
                     if (!string.IsNullOrEmpty(longestName))
                     {
                        word.Add(longestName);
                     }
                  }
                  else if (!eventObj.CertificateLayout.CombinedEvent && entry.Class != null)
                  {
                     word.Add(AwardLevel.GetAwardLevel(entry));
                  }
               }
               else if (item is CertificateLayout.CertificateItemAverageSpeed)
               {
                  if (isTest)
                  {
                     word.Add("15");
                  }
                  else if (!eventObj.CertificateLayout.CombinedEvent && entry.Class != null)
                  {
                     // Math.Round rounds halves to even by default, so 14.5 shows as 14 and 15.5
                     // as 16.
                     double? averageSpeed = entry.AverageSpeed;
                     if (averageSpeed != null)
                     {
                        word.Add(Math.Round(averageSpeed.Value).ToString());
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemSplit)
               {
                  CertificateLayout.CertificateItemSplit split = item as CertificateLayout.CertificateItemSplit;
                  string fromCode = split.From;
                  string toCode = split.To;
                  string format = split.Format;
                  if (isTest)
                  {
                     // The sample split is 1 hour, 2 minutes and 3.45 seconds, shown in the item's
                     // own format.
                     word.Add(TimeFunctions.TimeSpanToTime(new TimeSpan(0, 1, 2, 3, 450), format, false));
                  }
                  else if (!eventObj.CertificateLayout.CombinedEvent)
                  {
                     TimeSpan? offsetStartTime = null;
                     // Scans the splits in stored order. It skips splits with no course control
                     // number or a published sequence of "*". For example, a from-code split at
                     // 10:00:00 and a to-code split at 10:12:30 give 12:30 before formatting. Only
                     // plain layouts read splits; combined layouts add nothing here.
                     foreach (StoredSplit split1 in entry.Result.Splits)
                     {
                        StoredSplit checkSplit = split1;
                        if (checkSplit.CourseControlNumber != null && checkSplit.PublishedSequence != "*")
                        {
                           // Only the first from-code match sets the start, so a control visited
                           // twice keeps the time of its first occurrence.
                           if (checkSplit.PublishedCode == fromCode && offsetStartTime == null)
                           {
                              offsetStartTime = checkSplit.TimeOfDay;
                           }
                           if (checkSplit.PublishedCode == toCode)
                           {
                              // If the to-code split comes before any from-code split, or either
                              // time is missing, the scan stops and no part is added.
                              if (offsetStartTime == null || checkSplit.TimeOfDay == null)
                              {
                                 break;
                              }
                              word.Add(TimeFunctions.TimeSpanToTime(checkSplit.TimeOfDay.Value - offsetStartTime.Value, format, false));
                              break;
                           }
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemEventName)
               {
                  // The item chooses between the combined event's name and the single event's
                  // name; both are shown in test mode too.
                  if (((CertificateLayout.CertificateItemEventName)item).IsCombinedEventName)
                  {
                     word.Add(eventObj.CombinedEvent.Name);
                  }
                  else
                  {
                     word.Add(eventObj.Name);
                  }
               }
               else if (item is CertificateLayout.CertificateItemEventDate)
               {
                  // The date goes through DateTime.ToString with the item's format string, so
                  // month and day names and separators follow the current culture.
                  word.Add(eventObj.Date.ToString(((CertificateLayout.CertificateItemEventDate)item).Format));
               }
               else if (item is CertificateLayout.CertificateItemCategory)
               {
                  // A category part needs a category type on the combined event. In test mode the
                  // sample is the first valid category, if there is one.
                  if (eventObj.CombinedEvent.CategoryType != null)
                  {
                     if (isTest)
                     {
                        if (eventObj.CombinedEvent.CategoryType.ValidCategories.Length > 0)
                        {
                           word.Add(eventObj.CombinedEvent.CategoryType.ValidCategories[0]);
                        }
                     }
                     else
                     {
                        if (!String.IsNullOrEmpty(entry.Entry.Category))
                        {
                           word.Add(entry.Entry.Category);
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemClub)
               {
                  if (eventObj.CombinedEvent.ClubType != null)
                  {
                     if (isTest)
                     {
                        // The test sample for the club picks the short or the long sample name,
                        // depending on whether the club field allows at most 10 characters.
                        if (eventObj.CombinedEvent.ClubType.MaxLength <= 10)
                        {
                           word.Add("NFS");
                        }
                        else
                        {
                           word.Add("Northfield Striders");
                        }
                     }
                     else
                     {
                        if (!String.IsNullOrEmpty(entry.Entry.Club))
                        {
                           word.Add(entry.Entry.Club);
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemFreeText)
               {
                  // Free text is added as written, in both test and real mode.
                  word.Add(((CertificateLayout.CertificateItemFreeText)item).Text);
               }
               else if (item is CertificateLayout.CertificateItemScore)
               {
                  if (isTest)
                  {
                     word.Add("567");
                  }
                  else
                  {
                     if (!eventObj.CertificateLayout.CombinedEvent)
                     {
                        // Plain layouts show the entry's final score using the course's own point
                        // formatting, but only when the course is scored by points.
                        if (entry.Class != null && entry.Class.Course.ResultMethod == ResultMethod.Points)
                        {
                           word.Add(entry.Class.Course.FormatPoints(entry.Result.FinalScore, true));
                        }
                     }
                     else
                     {
                        // Combined layouts check the representative course's result method instead
                        // and show the overall result display.
                        if (combinedEventResult.CombinedEventClass.CourseForRepresentation != null && combinedEventResult.CombinedEventClass.CourseForRepresentation.ResultMethod == ResultMethod.Points)
                        {
                           word.Add(combinedEventResult.OverallResultDisplay(false));
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemLaps)
               {
                  if (isTest)
                  {
                     word.Add("12");
                  }
                  else
                  {
                     if (!eventObj.CertificateLayout.CombinedEvent)
                     {
                        // Laps mirror the score logic, with Laps as the required result method and
                        // LapsScore as the value.
                        if (entry.Class != null && entry.Class.Course.ResultMethod == ResultMethod.Laps)
                        {
                           word.Add(entry.Class.Course.FormatPoints(entry.Result.LapsScore, true));
                        }
                     }
                     else
                     {
                        if (combinedEventResult.CombinedEventClass.CourseForRepresentation != null && combinedEventResult.CombinedEventClass.CourseForRepresentation.ResultMethod == ResultMethod.Laps)
                        {
                           word.Add(combinedEventResult.OverallResultDisplay(false));
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemPosition)
               {
                  CertificateLayout.CertificateItemPosition itemPosition = item as CertificateLayout.CertificateItemPosition;
                  if (isTest)
                  {
                     // Test samples all use position 12, adding longer fixed suffixes for the text
                     // types.
                     switch (itemPosition.Type)
                     {
                        case CertificateLayout.CertificateItemPositionType.Simple:
                           word.Add("12");
                           break;
                        case CertificateLayout.CertificateItemPositionType.Smart:
                           word.Add(CommonFunctions.SmartPosition(12));
                           break;
                        case CertificateLayout.CertificateItemPositionType.ShortText:
                           word.Add(CommonFunctions.SmartPosition(12) + " in FV40");
                           break;
                        case CertificateLayout.CertificateItemPositionType.FullText:
                           word.Add(CommonFunctions.SmartPosition(12) + " on Course in FV40");
                           break;
                     }
                     // Moves on to the next part, so the real-position lookup below, which needs
                     // an entry, is skipped in test mode.
                     continue;
                  }
                  // The position options are built from the item's course, category and handicap
                  // settings, together with whether the layout is combined.
                  CurrentPositionDetails currentPositionDetails = entry.GetCurrentPosition(null, false, new SplitsPrintOptionPosition(entry.Event, itemPosition.Course, itemPosition.Category, eventObj.CertificateLayout.CombinedEvent, itemPosition.Handicap).ToSplitsPrintOption());
                  if (currentPositionDetails != null)
                  {
                     List<string> pieces = new List<string>();
                     // Each position detail becomes one piece, formatted according to the item's
                     // type. Several pieces are joined with a comma and a space; no pieces means
                     // no part.
                     foreach (CurrentPositionDetails.PositionDetail positionDetail in currentPositionDetails.AllPositionDetails)
                     {
                        switch (itemPosition.Type)
                        {
                           case CertificateLayout.CertificateItemPositionType.Simple:
                              pieces.Add(positionDetail.Position.ToString(true));
                              break;
                           case CertificateLayout.CertificateItemPositionType.Smart:
                              pieces.Add(positionDetail.Position.ToString(false));
                              break;
                           case CertificateLayout.CertificateItemPositionType.ShortText:
                              pieces.Add(positionDetail.Position.ToString(false) + positionDetail.PositionTypeLabel(true));
                              break;
                           case CertificateLayout.CertificateItemPositionType.FullText:
                              pieces.Add(positionDetail.Position.ToString(false) + positionDetail.PositionTypeLabel(false));
                              break;
                        }
                     }
                     if (pieces.Count > 0)
                     {
                        word.Add(String.Join(", ", pieces.ToArray()));
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemCompetitorName)
               {
                  // Competitor names are only shown when the combined event's name style uses
                  // them. The first competitor whose order matches the item's order is used, and
                  // none matching adds nothing.
                  if (eventObj.CombinedEvent.NameStyleType.UseCompetitorNames)
                  {
                     CertificateLayout.CertificateItemCompetitorName itemCompetitorName = item as CertificateLayout.CertificateItemCompetitorName;
                     if (isTest)
                     {
                        word.Add("Competitor Name" + itemCompetitorName.CompetitorOrder);
                     }
                     else
                     {
                        foreach (Competitor competitor in entry.Entry.Competitors)
                        {
                           if (competitor.CompetitorOrder == itemCompetitorName.CompetitorOrder)
                           {
                              word.Add(competitor.NameForDisplay);
                              break;
                           }
                        }
                     }
                  }
               }
               else if (item is CertificateLayout.CertificateItemComplexScoringExportColumn)
               {
                  CertificateLayout.CertificateItemComplexScoringExportColumn itemComplexScoringExportColumn = item as CertificateLayout.CertificateItemComplexScoringExportColumn;
                  if (isTest)
                  {
                     word.Add(itemComplexScoringExportColumn.ColumnTitle + " Value");
                  }
                  else if (entry.Class != null && entry.Class.CourseDetails.ComplexScoring)
                  {
                     if (!exportColumnValuesCalculated)
                     {
                        // Export column values are calculated for this entry alone, before any
                        // column is read from it.
                        CalculatedResult.GetExportColumns(new EntryEvent[] { entry });
                        exportColumnValuesCalculated = true;
                     }
                     // A column title with no match returns null and adds nothing.
                     ExportColumn exportColumn = entry.GetComplexScoringResultExportColumn(itemComplexScoringExportColumn.ColumnTitle);
                     if (exportColumn != null)
                     {
                        word.Add(exportColumn.Value(TimeFormatType.Display, false));
                     }
                  }
               }
            }
            // An item whose parts all came out empty produces no line at all, so its labels are
            // not printed either. Otherwise the parts are joined with single spaces and the labels
            // placed around them: parts A and B with pre-label P give "P A B".
            if (word.Count > 0)
            {
               string line = string.Join(" ", word.ToArray());
               if (!string.IsNullOrEmpty(certificateItem.PreLabel))
               {
                  line = certificateItem.PreLabel + " " + line;
               }
               if (!string.IsNullOrEmpty(certificateItem.PostLabel))
               {
                  line = line + " " + certificateItem.PostLabel;
               }
               // Both coordinates add the layout-wide adjustment before scaling. For example,
               // XAdjust 5 and item X 20 in millimetres give round(25 × 3.937) = 98. New-style X
               // is then shifted by half the page width, the same origin as the second guide box.
               int x = (int)Math.Round((eventObj.CertificateLayout.XAdjust + certificateItem.X) * factor);
               if (!eventObj.CertificateLayout.OldStyleXY)
               {
                  x += PageWidth / 2;
               }
               int y = (int)Math.Round((eventObj.CertificateLayout.YAdjust + certificateItem.Y) * factor);
               // Bold and Italic are combined as flags, so both can apply at once.
               FontStyle fontStyle = FontStyle.Regular;
               if (certificateItem.Bold)
               {
                  fontStyle |= FontStyle.Bold;
               }
               if (certificateItem.Italic)
               {
                  fontStyle |= FontStyle.Italic;
               }
               Align align = certificateItem.Align;
               // Each text line becomes its own single-element row in the page.
               items.Add(new Item[] { Item.CreateTextAt(new Font(certificateItem.Font, certificateItem.Size, fontStyle), line, align, x, y) });
            }
         }
         return items.ToArray();
      }


   }

}
