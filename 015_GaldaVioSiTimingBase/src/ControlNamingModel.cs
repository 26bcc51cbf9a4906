/*
 * Builds display names for controls from a published code and descriptions, in one of several
 * fixed styles. Each style is a nested subclass that says whether the code and the description are
 * shown and picks which description text to use; GetControlNameInternal combines these into one
 * string. GetControlNamingModel finds a style by reflecting over the nested types and
 * instantiating each concrete subclass until one reports the requested enum value. Equality and
 * hashing go by the enum value alone, so two separately created instances of the same style
 * compare equal.
 */
using System;
using System.Linq;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public abstract class ControlNamingModel
	{
		public abstract bool UseCodes { get; }
		public abstract bool UseDescription { get; }
		
		/// <summary>
		/// Picks the description text for a style; shortIfAllowed is true only from the Short
		/// naming methods, and each subclass decides whether to honour it.
		/// </summary>
		protected abstract string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed);

		/// <summary>
		/// The reference check handles both sides being null; the casts to object keep the null
		/// test from calling this operator again.
		/// </summary>
		public static bool operator ==(ControlNamingModel x, ControlNamingModel y)
		{
			if (Object.ReferenceEquals(x, y))
				return true;
			if (((object)x == null) || ((object)y == null))
				return false;

			return x.Equals(y);
		}

		public static bool operator !=(ControlNamingModel x, ControlNamingModel y)
		{
			return !(x == y);
		}

		public static ControlNamingModel GetControlNamingModel(ControlNamingModelEnum controlNamingModel)
		{
			// Only types nested inside this class are searched, and since the constructor is
			// private only nested classes can derive from it.
			foreach (Type type in typeof(ControlNamingModel).GetNestedTypes())
			{
				if (!type.IsAbstract &&
					type.IsSubclassOf(typeof(ControlNamingModel)))
				{
					// Each candidate is built through its public parameterless constructor, so
					// every call returns a new instance.
					ControlNamingModel temp = (ControlNamingModel)Activator.CreateInstance(type);

					if (temp.ControlNamingModelValue == controlNamingModel)
					{
						return temp;
					}
				}
			}

			// Reached when no nested class reports the requested enum value.
			return null;
		}

		readonly ControlNamingModelEnum controlNamingModel;

		/// <summary>
		/// Being private, only the nested classes below can call this, so each concrete style fixes
		/// its enum value here.
		/// </summary>
		private ControlNamingModel(ControlNamingModelEnum controlNamingModel)
		{
			this.controlNamingModel = controlNamingModel;
		}

		public string Name
		{
			get
			{
				// The display name comes from the enum member name, so renaming a member changes
				// what is shown.
				return CommonFunctions.FormatEnumName(controlNamingModel.ToString());
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public ControlNamingModelEnum ControlNamingModelValue
		{
			get { return controlNamingModel; }
		}

		/// <summary>
		/// Objects of any other type fall back to object's reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ControlNamingModel)
				return Equals(obj as ControlNamingModel);
			else
				return base.Equals(obj);
		}

		public bool Equals(ControlNamingModel other)
		{
			return this.controlNamingModel == other.controlNamingModel;
		}

		/// <summary>
		/// Hashing the enum value keeps this consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return ((int)controlNamingModel).GetHashCode();
		}

		public string CourseControlNameLong(CourseControl courseControl)
		{
			// Course-control names pass the course control's own description, which only the
			// CourseControlDescription style reads.
			return GetControlNameInternal(courseControl.ControlMaster.PublishedCode, courseControl.ControlMaster.Description, courseControl.ControlMaster.ShortDescription, courseControl.Description, false);
		}

		public string CourseControlNameShort(CourseControl courseControl)
		{
			return GetControlNameInternal(courseControl.ControlMaster.PublishedCode, courseControl.ControlMaster.Description, courseControl.ControlMaster.ShortDescription, courseControl.Description, true);
		}

		public string ControlMasterNameLong(ControlMaster controlMaster)
		{
			// Control-master names pass null for the course-control description, so
			// CourseControlDescription falls back to the long description.
			return GetControlNameInternal(controlMaster.PublishedCode, controlMaster.Description, controlMaster.ShortDescription, null, false);
		}

		public string ControlMasterNameShort(ControlMaster controlMaster)
		{
			return GetControlNameInternal(controlMaster.PublishedCode, controlMaster.Description, controlMaster.ShortDescription, null, true);
		}

		/// <summary>
		/// Example: code "31" with long description "Bridge" gives "(31) Bridge" under
		/// CodesAndDescription, "31" under CodeOnly and "Bridge" under DescriptionOnly; the
		/// brackets appear only when both parts are used.
		/// </summary>
		private string GetControlNameInternal(string publishedCode, string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed)
		{
			StringBuilder result = new StringBuilder();

			if (this.UseCodes)
			{
				if (this.UseDescription)
					result.Append("(");
				result.Append(publishedCode);
				if (this.UseDescription)
					result.Append(")");
			}

			if (this.UseDescription)
			{
				string description = GetDescription(controlMasterLongDescription, controlMasterShortDescription, courseControlDescription, shortIfAllowed);

				// An empty or null description adds nothing, so CodesAndDescription gives "(31)"
				// with no trailing space and a description-only style gives an empty string.
				if (!string.IsNullOrEmpty(description))
				{
					if (this.UseCodes)
						result.Append(" ");
					result.Append(description);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Defaults for every style; only the styles that read the short or the course-control
		/// description override them to true.
		/// </summary>
		public virtual bool AllowShortDescription { get { return false; } }
		public virtual bool AllowCourseControlDescription { get { return false; } }

		public class CodeOnly : ControlNamingModel
		{
			public CodeOnly() : base(ControlNamingModelEnum.CodeOnly) { }

			public override bool UseCodes { get { return true; } }
			public override bool UseDescription { get { return false; } }
			protected override string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed) { return null; }
		}

		public class CodesAndDescription : ControlNamingModel
		{
			public CodesAndDescription() : base(ControlNamingModelEnum.CodeAndDescription) { }

			public override bool UseCodes { get { return true; } }
			public override bool UseDescription { get { return true; } }
			protected override string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed) { return controlMasterLongDescription; }
		}

		public class DescriptionOnly : ControlNamingModel
		{
			public DescriptionOnly() : base(ControlNamingModelEnum.DescriptionOnly) { }

			public override bool UseCodes { get { return false; } }
			public override bool UseDescription { get { return true; } }
			protected override string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed) { return controlMasterLongDescription; }
		}

		public class LongAndShortDescriptions : ControlNamingModel
		{
			public LongAndShortDescriptions() : base(ControlNamingModelEnum.LongAndShortDescriptions) { }

			public override bool UseCodes { get { return false; } }
			public override bool UseDescription { get { return true; } }
			protected override string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed)
			{
				// The short description is used only when requested and non-empty; otherwise the
				// long one is returned.
				if (shortIfAllowed && !string.IsNullOrEmpty(controlMasterShortDescription))
					return controlMasterShortDescription;
				return controlMasterLongDescription;
			}

			public override bool AllowShortDescription { get { return true; } }
		}

		public class CourseControlDescription : ControlNamingModel
		{
			public CourseControlDescription() : base(ControlNamingModelEnum.CourseControlDescription) { }

			public override bool UseCodes { get { return false; } }
			public override bool UseDescription { get { return true; } }
			protected override string GetDescription(string controlMasterLongDescription, string controlMasterShortDescription, string courseControlDescription, bool shortIfAllowed)
			{
				// Example: course-control description "Gate" wins over master description
				// "Bridge"; an empty or null course-control description gives "Bridge".
				if (!string.IsNullOrEmpty(courseControlDescription))
					return courseControlDescription;

				return controlMasterLongDescription;
			}

			public override bool AllowCourseControlDescription { get { return true; } }
		}

		/// <summary>
		/// GetControlNamingModel matches these values against each subclass's constructor argument,
		/// so a member without a matching nested subclass makes the lookup return null.
		/// </summary>
		public enum ControlNamingModelEnum
		{
			CodeOnly,
			CodeAndDescription,
			DescriptionOnly,
			LongAndShortDescriptions,
			CourseControlDescription,
		}
	}
}
