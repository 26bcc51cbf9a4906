using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.ComplexScoringConfig
{
    // What a playing card of the poker scoring does beyond its XML: its labels, and cards that
    // equal each other by suit and rank and sort by rank (ace low), as the hand evaluation
    // expects.
    public partial class PlayingCard : IComparable<PlayingCard>
    {
        public static bool operator ==(PlayingCard x, PlayingCard y)
        {
            // Casting to object avoids calling this operator again; the same instance or two nulls
            // count as equal.
            if ((object)x == (object)y)
                return true;
            if ((object)x == null || (object)y == null)
                return false;
            return x.Equals(y);
        }

        public static bool operator !=(PlayingCard x, PlayingCard y)
        {
            return !(x == y);
        }

        [XmlIgnore]
        public string LabelRank
        {
            get
            {
                switch (Rank)
                {
                    case PlayingCardRank.T: return "10";
                    case PlayingCardRank.A:
                    case PlayingCardRank.J:
                    case PlayingCardRank.Q:
                    case PlayingCardRank.K: return Rank.ToString();
                    // Every rank other than T, A, J, Q and K must be named with a four-letter
                    // "Item" prefix, which is cut off; a member Item7 shows as "7".
                    default: return Rank.ToString().Substring("Item".Length);
                }
            }
        }

        [XmlIgnore]
        public string LabelSuit
        {
            get { return Suit.ToString() + "s"; }
        }

        [XmlIgnore]
        public string Label
        {
            get { return LabelRank + " of " + LabelSuit; }
        }

        public override bool Equals(object obj)
        {
            PlayingCard other = obj as PlayingCard;
            return other != null && this.Suit == other.Suit && this.Rank == other.Rank;
        }

        public override int GetHashCode()
        {
            return this.Suit.GetHashCode() ^ this.Rank.GetHashCode();
        }

        public int CompareTo(PlayingCard other)
        {
            // Ranks only, so same-rank cards of different suits compare as 0 while Equals is
            // false. A null other throws.
            return this.Rank.CompareTo(other.Rank);
        }
    }
}
