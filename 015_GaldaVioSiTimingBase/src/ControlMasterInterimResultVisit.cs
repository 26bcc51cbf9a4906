/*
 * Represents one visit to a control master as an interim result, identified by its control master,
 * a finish flag and an optional visit number. It provides value equality over those three fields,
 * an ordering, a display legend and a stored string form.
 */
namespace GaldaVio.SiTimingBase
{
	using System;
	using System.Xml.Serialization;

	using GaldaVio.Base;
	using GaldaVio.Constants;
	using GaldaVio.Data;

	public class ControlMasterInterimResultVisit
	{
		/// <summary>
		/// Reference identity short-circuits, so two nulls are equal; one null alone yields false
		/// before Equals is reached.
		/// </summary>
		public static bool operator ==(ControlMasterInterimResultVisit x, ControlMasterInterimResultVisit y) {
			if (ReferenceEquals(x, y))
				return true;
			return ((object)x == null || (object)y == null ? false : x.Equals(y));
		}
		public static bool operator !=(ControlMasterInterimResultVisit x, ControlMasterInterimResultVisit y) {
			return !(x == y);
		}
		/// <summary>
		/// Pairs are compared by position with the != operator, so order matters and each pair uses
		/// value equality.
		/// </summary>
		public static bool ArraysEqual(ControlMasterInterimResultVisit[] x, ControlMasterInterimResultVisit[] y) {
			if (x.Length != y.Length)
				return false;
			for (int i = 0; i < x.Length; i++) {
				if (x[i] != y[i])
					return false;
			}
			return true;
		}
		/// <summary>
		/// Orders by control master first; on a tie, a missing visit number sorts before a present
		/// one, and two present numbers compare numerically, e.g. 1 against 3 gives a negative
		/// result. IsFinish takes no part.
		/// </summary>
		public static int CompareAcrossCourses(ControlMasterInterimResultVisit x, ControlMasterInterimResultVisit y) {
			int result = ControlMaster.Compare(x.ControlMaster, y.ControlMaster);
			if (result == 0) {
				if (!x.VisitNumber.HasValue && !y.VisitNumber.HasValue)
					result = 0;
				else if (x.VisitNumber.HasValue && !y.VisitNumber.HasValue)
					result = 1;
				else if (!x.VisitNumber.HasValue && y.VisitNumber.HasValue)
					result = -1;
				else
					result = x.VisitNumber.Value.CompareTo(y.VisitNumber.Value);
			}
			return result;
		}

		public ControlMasterInterimResultVisit(ControlMaster controlMaster, bool isFinish, int? visitNumber) {
			this.ControlMaster = controlMaster;
			this.IsFinish = isFinish;
			this.VisitNumber = visitNumber;
		}

		public ControlMaster ControlMaster { get; private set; }
		public bool IsFinish { get; private set; }
		public int? VisitNumber { get; private set; }

		public string Legend {
			get {
				// For visit number 2, " [2]" follows the naming model's short name.
				string name = this.ControlMaster.Event.ControlNamingModel.ControlMasterNameShort(this.ControlMaster);
				if (this.VisitNumber != null)
					name += " [" + this.VisitNumber.ToString() + "]";
				return name;
			}
		}
		public string StoredResultValue {
			get {
				// For visit number 2, "##2" is appended to the published code; without a number
				// the code stands alone.
				string result = this.ControlMaster.PublishedCode;
				if (this.VisitNumber != null)
					result += "##" + this.VisitNumber.ToString();
				return result;
			}
		}
		public override string ToString() {
			return this.Legend;
		}
		public override bool Equals(object obj) {
			if (obj is ControlMasterInterimResultVisit)
				return this.Equals(obj as ControlMasterInterimResultVisit);
			return base.Equals(obj);
		}

		public bool Equals(ControlMasterInterimResultVisit other) {
			// The casts make the control masters compare with DataTable's == operator.
			return (DataTable)this.ControlMaster == (DataTable)other.ControlMaster && this.IsFinish == other.IsFinish && this.VisitNumber == other.VisitNumber;
		}
		public override int GetHashCode() {
			// XOR of the same three fields that Equals compares.
			return this.ControlMaster.GetHashCode() ^ this.IsFinish.GetHashCode() ^ this.VisitNumber.GetHashCode();
		}
	}
}
