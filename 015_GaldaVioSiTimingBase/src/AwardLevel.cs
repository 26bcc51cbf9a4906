using GaldaVio.Constants;
using GaldaVio.Data;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Award level row for a course. Each row gives a cut-off time for an optional gender and an
	/// optional inclusive age range. An entry earns the Standard of the tightest row whose MaxTime
	/// is at or above its total time.
	/// </summary>
	public class AwardLevel : DataTable<SiTimingDatabase>
	{
		/// <summary>
		/// Get award level
		/// </summary>		
		public static string GetAwardLevel(EntryEvent entry)
		{
			string result = string.Empty;

			// Disqualified entries, entries with no result data and entries with no total time get
			// an empty string.
			if (entry.GotResultData && !entry.Result.Disq)
			{
				TimeSpan? time = entry.Result.TotalTime;
				if (time != null)
				{
					// Only single-competitor entries are graded, because gender and date of birth
					// are taken from the first competitor alone. Team entries return an empty
					// string.
					if (entry.Entry.Competitors.Length == 1)
					{
						GenderDateOfBirth gDOB = entry.Entry.CompetitorGenderDOBs[0];
						
						SqlBuilder sqlBuilder = new SqlBuilder();
						AwardLevel awardLevel = new AwardLevel(entry.Class.Course);
						sqlBuilder.AddSimpleSelect(awardLevel);

						sqlBuilder.Append(" WHERE ");
						sqlBuilder.AddWhereEquals(awardLevel.courseId, entry.Class.Course.ID);

						sqlBuilder.Append(" AND ");
						// A row with a null gender applies to both genders. A competitor with a
						// known gender matches their own gender or a null row. A competitor with
						// unknown gender matches only null rows.
						if (gDOB.Gender == null)
						{
							sqlBuilder.AddWhereEquals(awardLevel.gender, null);
						}
						else
						{
							sqlBuilder.Append("(");
							sqlBuilder.AddWhereEquals(awardLevel.gender, gDOB.Gender.Value);
							sqlBuilder.Append(" OR ");
							sqlBuilder.AddWhereEquals(awardLevel.gender, null);
							sqlBuilder.Append(")");
						}

						sqlBuilder.Append(" AND ");
						// With no date of birth, only rows with no age limits at all can match. A
						// row with any age bound is skipped, even a generous one.
						if (gDOB.DateOfBirth == null)
						{
							sqlBuilder.AddWhereEquals(awardLevel.ageFrom, null);
							sqlBuilder.Append(" AND ");
							sqlBuilder.AddWhereEquals(awardLevel.ageTo, null);
						}
						else
						{
							// Age is worked out on the combined event's age date, not on the race
							// day itself.
							int age = AgeAtHelper.CalcAgeAt(entry.Event.CombinedEvent.DateForAge, gDOB.DateOfBirth.Value);

							sqlBuilder.Append("(");
							sqlBuilder.AddWhere(awardLevel.ageFrom, age, "<=", false); // Won't  be null
							sqlBuilder.Append(" OR ");
							sqlBuilder.AddWhereEquals(awardLevel.ageFrom, null);
							sqlBuilder.Append(") AND (");
							sqlBuilder.AddWhere(awardLevel.ageTo, age, ">=", false); // Won't  be null
							sqlBuilder.Append(" OR ");
							sqlBuilder.AddWhereEquals(awardLevel.ageTo, null);
							sqlBuilder.Append(")");
						}

						sqlBuilder.Append(" AND ");
						// Inclusive, so a time exactly equal to MaxTime still earns that level.
						sqlBuilder.AddWhere(awardLevel.maxTime, time.Value, ">=", false);

						// Ascending MaxTime puts the hardest standard the runner achieved first,
						// and that is the one picked below.
						sqlBuilder.Append(" ORDER BY " + awardLevel.maxTime.SqlName);

						AwardLevel[] awardLevels = DataTable.GetDataSet<AwardLevel>(entry.Database, sqlBuilder, delegate { return new AwardLevel(entry.Class.Course); }, null, null);
						if (awardLevels.Length > 0)
						{
							// Return the lowest time as it could be amongst all matching levels
							result = awardLevels[0].Standard;
						}
					}
				}
			}

			return result;
		}

        public static AwardLevel[] GetAwardLevelsForCourse(Course course)
        {
            SqlBuilder sqlBuilder = new SqlBuilder();
            AwardLevel awardLevel = new AwardLevel(course);
            sqlBuilder.AddSimpleSelect(awardLevel);

            sqlBuilder.Append(" WHERE ");
            sqlBuilder.AddWhereEquals(awardLevel.courseId, course.ID);

            // Ordered by gender, age and time so that rows for the same group sit together with
            // the hardest level first.
            sqlBuilder.Append(" ORDER BY " + awardLevel.gender.SqlName + ", " + awardLevel.ageFrom.SqlName + ", " + awardLevel.maxTime.SqlName);
            return DataTable.GetDataSet<AwardLevel>(course.Database, sqlBuilder, delegate { return new AwardLevel(course); }, null, null);
        }


        public static AwardLevel GetById(Course course, Guid id)
        {
            return DataTable.GetRowById<AwardLevel>(course.Database, id, delegate { return new AwardLevel(course); }, null);
        }

        private Course course;

        /// <summary>
        /// Course award levels applies to
        /// </summary>
        private DataFieldGuid courseId;

        /// <summary>
        /// Gender this applies to, or null if it applies to both
        /// </summary>
        private DataFieldIntNullable gender;

		/// <summary>
		/// Minimum age (inclusive) that this applies to - null if no limit
		/// </summary>
		private DataFieldIntNullable ageFrom;

		/// <summary>
		/// Maximum age (inclusive) that this applies to - null if no limit
		/// </summary>
		private DataFieldIntNullable ageTo;

		/// <summary>
		/// Time that is the cut off point for this award level, i.e. if the time is less than in this row then this award level applies
		/// </summary>
		private DataFieldTimeOld time;

		/// <summary>
		/// Award level standard i.e. if the person's time is less than or equal to the value in the time field then they
		/// made it to this standard
		/// </summary>
		private DataFieldString standard;

		/// <summary>
		/// Time that is the MAXIMUM for this award level, i.e. if the person's time is less than or equal to this row then they made the standard
		/// </summary>
		private DataFieldTime maxTime;

		private DataTable.DataIndex index1;

		public AwardLevel(Course course)
			: base(course.Database, "AwardLevel", true)
		{
			this.course = course;

			courseId = new DataFieldGuid(this, "CourseID", course);
			courseId.Value = course.ID;
			gender = new DataFieldIntNullable(this, "Gender", false);
			ageFrom = new DataFieldIntNullable(this, "AgeFrom", false);
			ageTo = new DataFieldIntNullable(this, "AgeTo", false);
			// Legacy time column. It is kept only so patch 326 can copy its values into MaxTime
			// before the column is dropped.
			time = new DataFieldTimeOld(this, "Time", 326);
			standard = new DataFieldString(this, "Standard", 15, false);
            maxTime = new DataFieldTime(this, "MaxTime", null, false);
            // MaxTime only exists from patch 326 onward.
            maxTime.PatchNumberCreated = 326;

			// Index on CourseID alone, because every lookup filters by course.
			index1 = new DataTable.DataIndex(this, 1, true, new DataField[] { courseId });
		}

		public override DataTable.DataCollection[] Collections
		{
			get { return null; }
		}

		protected override DataTable ParentObject
		{
			get { return course; }
		}

		public Course Course
		{
			get { return course; }
		}

		public Gender? Gender
		{
			get
			{
				int? value = gender.Value;
				if (value == null)
				{
					return null;
				}
				else
				{
					return (Gender)gender.Value.Value;
				}
			}

			set
			{
				if (value == null)
				{
					gender.Value = null;
				}
				else
				{
					gender.Value = (int)value.Value;
				}
			}
		}

		public int? AgeFrom
		{
			get { return ageFrom.Value; }
			set { ageFrom.Value = value; }
		}

		public int? AgeTo
		{
			get { return ageTo.Value; }
			set { ageTo.Value = value; }
		}

		public override string RecordRepresentation
		{
			get 
			{
				// DO NOT CHANGE THE ORDER SO THE DELETED ONES ARE STILL ON TOP - LOOK IN DataManagementControlActions
                List<string> strings = new List<string>();
                if (Gender != null) { strings.Add(Gender.Value.ToString()); }
				if (AgeFrom != null) { strings.Add(">=" + AgeFrom.Value.ToString()); }
				if (AgeTo != null) { strings.Add("<=" + AgeTo.Value.ToString()); }
				return string.Join(" ", strings.ToArray());
			}
		}

		public TimeSpan Time
		{
			get { return maxTime.Value; }
			set { maxTime.Value = value; }
		}

		public string Standard
		{
			get { return standard.Value; }
			set { standard.Value = value; }
		}

        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);

            // Copies the legacy time across once, while MaxTime is still unset on a database at
            // patch 326 or later, so existing values are not overwritten.
            if (time.IsInitialised && !maxTime.IsInitialised && Database.DatabasePatchNumber >= 326)
            {
                maxTime.Value = time.Value;
            }
        }

		protected override GaldaVio.Data.Database.Patch[] GetPatches()
		{
			return (new List<Data.Database.Patch>(base.GetPatches())
            {
                CreatePatch(326, delegate(DataTransaction transaction)
                {
                    // The new column is created and filled from the old one before the old one is
                    // dropped. Reversing the order would lose the stored times.
                    maxTime.CreateField(transaction, delegate() { return time.SqlToNewTimeField(maxTime); });
             
                    // Drop the old field
                    time.DropField(transaction);
                })
			}).ToArray();
		}
	}
}
