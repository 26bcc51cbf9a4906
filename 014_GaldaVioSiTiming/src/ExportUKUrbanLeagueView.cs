/*
 * Exports results for every class whose name is a UK Urban League category, as seven-column rows
 * with no title row. CanShowView requires that the British Orienteering standard membership type
 * is configured and that at least one class name is a league category. WriteFile walks the class
 * cache and calls ExportCourseClass for each matching class, which writes one row per result.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ExportUKUrbanLeagueView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
	{
		private CsvControl filename;

		public ExportUKUrbanLeagueView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{

		}

		protected override void DelayedBuild()
		{
			filename = new CsvControl(this, false);
			filename.Label = "Filename";

			Button save = new Button(this);
			save.SetAction(WinAction.WriteFile);
		}

		public override string GetName()
		{
			return "Export UK Urban League Format";
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			Event e = DataTableCacheGet.Event;
			if (e.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) == null)
			{
				canShowView = false;
			}
			// Stops at the first class whose name is a league category; one is enough to show the
			// view.
			bool foundCategory = false;
			foreach (Class @class in e.ClassCache)
			{
				if (CourseClassSortHelper.GetOrienteeringUKUL(@class.Name) != null)
				{
					foundCategory = true;
					break;
				}
			}
			if (!foundCategory)
			{
				canShowView = false;
			}
			return canShowView;
		}

		/// <summary>
		/// Exports the results of every class whose name is a league category, in class order.
		/// </summary>
		public void WriteFile()
		{
			filename.WriteFile(GetName(), delegate
			{
				Event e = DataTableCacheGet.Event;
				// A single-element array, so a member's British Orienteering membership number is
				// the only one GetFirstNonBlankMembershipNumber can return.
				SiTimingBase.MembershipTypeConfig.MembershipTypeConfig[] membershipTypes = { e.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering) };
				// Seven columns: membership number, class, forename, surname, category, club and
				// time. No title line is added.
				CSV csv = new CSV(7);
				foreach (Class @class in e.ClassCache)
				{
					if (CourseClassSortHelper.GetOrienteeringUKUL(@class.Name) != null)
					{
						ExportCourseClass(csv, membershipTypes, @class);
					}
				}
				return csv;
			});
		}

		private void ExportCourseClass(CSV csv, SiTimingBase.MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, ICourseClass courseClass)
		{
			EntryEvent[] results = EntryEvent.GetResults(courseClass).ReturnValue;
			foreach (EntryEvent entryEvent in results)
			{
				string[] lineTemplate = csv.CreateLineTemplate();
				// An entry with no competitors keeps a blank membership number and blank names.
				if (entryEvent.Entry.Competitors.Length > 0)
				{
					lineTemplate[0] = MembershipTypeHelper.GetFirstNonBlankMembershipNumber(membershipTypes, entryEvent.Entry.Competitors[0]);
				}
				lineTemplate[1] = courseClass.Name;
				// Names are written only when the event's name style uses competitor names;
				// otherwise columns 2 and 3 stay blank.
				if (courseClass.Event.CombinedEvent.NameStyleType.UseCompetitorNames && entryEvent.Entry.Competitors.Length > 0)
				{
					lineTemplate[2] = entryEvent.Entry.Competitors[0].ForenameSurname.Forename;
					lineTemplate[3] = entryEvent.Entry.Competitors[0].ForenameSurname.Surname;
				}
				lineTemplate[4] = entryEvent.Entry.Category;
				lineTemplate[5] = entryEvent.Club;
				// The time text comes from ResultTime for this result.
				lineTemplate[6] = entryEvent.ResultTime(null, entryEvent.Result).FormatString;
				csv.AddLine(lineTemplate);
			}
		}
	}
}
