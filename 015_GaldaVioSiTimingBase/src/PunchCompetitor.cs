/*
 * Identifies who a punch belongs to, either by SI card number or by competitor id, along with a
 * display string and a force-valid flag. Each constructor sets exactly one of the two keys, and
 * equality, hashing and Title all branch on which one is present.
 */
using System;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public class PunchCompetitor
    {
        private const bool ForPublic = true;

        /// <summary>
        /// The casts to object keep the null checks from calling this operator again; two nulls are
        /// caught earlier by ReferenceEquals.
        /// </summary>
        public static bool operator ==(PunchCompetitor x, PunchCompetitor y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if ((object)x == null || (object)y == null) return false;
            return x.Equals(y);
        }

        public static bool operator !=(PunchCompetitor x, PunchCompetitor y)
        {
            return !(x == y);
        }

        private string representation;
        private Nullable<Guid> competitorId = null;
        private Nullable<int> cardNumber = null;
        private bool forceValidResult = false;

        public PunchCompetitor(SiCard siCard)
        {
            cardNumber = siCard.CardNumber;
            representation = siCard.CardNumber.ToString();
            forceValidResult = siCard.ForceValidResult;
        }

        public PunchCompetitor(EntryEvent entryEvent, Competitor competitor)
        {
            competitorId = competitor.ID;
            representation = competitor.CompetitorRepresentation(ForPublic);
            forceValidResult = false;
            // The flag is set if any of this competitor's cards in the entry event has
            // ForceValidResult; the loop stops at the first such card.
            foreach (SiCard item in entryEvent.SiCards)
                if (item.Competitor == competitor && item.ForceValidResult)
                {
                    forceValidResult = true;
                    break;
                }
        }

        public PunchCompetitor(int cardNumber)
        {
            this.cardNumber = cardNumber;
            representation = cardNumber.ToString();
            forceValidResult = false;
        }

        public PunchCompetitor(CombinedEvent combinedEvent)
        {
            // Every instance built here gets the same id value, so Equals treats them as one
            // competitor.
            competitorId = new Guid();
            representation = Competitor.CompetitorRepresentation(combinedEvent, null, BibNumberAndColour.NoBib, 1, ForPublic);
            forceValidResult = false;
        }

        public string Title
        {
            get
            {
                if (competitorId.HasValue)
                    return "Competitor";
                return "SI-Card";
            }
        }

        public string Representation
        {
            get { return representation; }
        }

        public bool ForceValidResult
        {
            get { return forceValidResult; }
        }

        public override bool Equals(object obj)
        {
            if (obj is PunchCompetitor) return Equals(obj as PunchCompetitor);
            return base.Equals(obj);
        }

        /// <summary>
        /// A card-keyed instance never equals an id-keyed one. Card 123 built from an SiCard equals
        /// card 123 built from the int constructor.
        /// </summary>
        public bool Equals(PunchCompetitor other)
        {
            if (this.cardNumber.HasValue != other.cardNumber.HasValue)
                return false;
            if (this.cardNumber.HasValue)
                return this.cardNumber.Value == other.cardNumber.Value;
            return this.competitorId.Value == other.competitorId.Value;
        }

        /// <summary>
        /// Hashes the same key that Equals compares, so equal instances give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            if (cardNumber.HasValue)
                return cardNumber.Value.GetHashCode();
            return competitorId.Value.GetHashCode();
        }

        public override string ToString()
        {
            return Representation;
        }
    }
}
