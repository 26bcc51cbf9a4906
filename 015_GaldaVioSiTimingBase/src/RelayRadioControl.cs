/*
 * Pairs a ControlMaster with a flag marking whether it is a finish control, and treats two
 * instances with the same pair as equal.
 */
using GaldaVio.Data;
using System;

namespace GaldaVio.SiTimingBase
{
    public class RelayRadioControl
    {
        private ControlMaster controlMaster;
        private bool isFinish;

        /// <summary>
        /// Identical references, including two nulls, are equal; a single null is unequal, so
        /// Equals runs only with both sides non-null.
        /// </summary>
        public static bool operator == (RelayRadioControl x, RelayRadioControl y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Casting to object keeps these null checks from calling this operator again.
            if (((object) x == null) || ((object) y == null)) return false;
            
            return x.Equals(y);
        }

        public static bool operator != (RelayRadioControl x, RelayRadioControl y)
        {
            return !(x == y);
        }

        public RelayRadioControl(ControlMaster controlMaster, bool isFinish)
        {
            this.controlMaster = controlMaster;
            this.isFinish = isFinish;
        }

        public ControlMaster ControlMaster
        {
            get
            {
                return controlMaster;
            }
        }

        public bool IsFinish
        {
            get
            {
                return isFinish;
            }
        }

        public override bool Equals(object obj)
        {
            // For any other type, base.Equals compares references, so it never matches.
            if(obj is RelayRadioControl)
            {
                return Equals(obj as RelayRadioControl);
            }

            return base.Equals(obj);
        }

        public bool Equals(RelayRadioControl other)
        {
            return controlMaster == other.controlMaster && isFinish == other.isFinish;
        }

        public override int GetHashCode()
        {
            // Both fields are set only in the constructor, so the hash cannot change after
            // construction.
            return controlMaster.GetHashCode() ^ isFinish.GetHashCode();
        }
    }
}
