using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// What the class CSV import and export share: the file's columns (class name, course name,
	/// mass start time, requirements) and the short packed form of gender/age requirements, such as
	/// "M10-14Y" (an optional gender letter, the minimum and maximum ages, then the AgeAt letter).
	/// </summary>
	public abstract class ImportExportCsvClassesViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		/// <summary>
		/// The AgeAt letter of a packed requirement: Y is the age at the end of the year (month 12),
		/// E is the age with no AgeAt set.
		/// </summary>
		protected enum CsvPackAgeAt
		{
			E,
			Y
		}

		protected class Columns : ColumnsBase
		{
			public Columns()
				: base(false)
			{
				ClassName = new Column(columns);
				CourseName = new Column(columns);
				MassStartTime = new Column(columns);
				Requirements = new Column(columns);
			}

			public Column ClassName { get; private set; }
			public Column CourseName { get; private set; }
			public Column MassStartTime { get; private set; }
			public Column Requirements { get; private set; }
		}

		public ImportExportCsvClassesViewBase(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		/// <summary>
		/// The packed form holds one gender for one competitor and an age range, so it is used
		/// only when the event records gender and date of birth and each entry has one competitor.
		/// </summary>
		protected bool CsvPackAllowed
		{
			get
			{
				CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;
				return combinedEvent.UseGenderDOB && combinedEvent.MaxNumberCompetitors == 1;
			}
		}
	}
}
