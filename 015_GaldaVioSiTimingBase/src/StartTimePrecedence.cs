/*
 * Defines the fixed set of start-time precedence rules, one per Precedence value, each an ordered
 * list of TimePrecedence sources, and lets callers fetch them by value.
 */
using GaldaVio.Base;
using static GaldaVio.Data.DataRow;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// The allowed reftime order.
    /// </summary>
    public sealed class StartTimePrecedence : StartOrFinishTimePrecedence<StartTimePrecedence.Precedence>
    {
        /// <summary>
        /// The numbers are explicit and skip 4 and 7, so an int with either value casts to no named
        /// member.
        /// </summary>
        public enum Precedence
        {
            PunchingStart = 0,
            StrictTimedStart = 1,
            LazyTimedStart = 2,
            MassStart = 3,
            Relay = 5,
            MiniMassStarts = 6,
            StrictMassStart = 8,
            StrictMiniMassStarts = 9,
            SprinterStart = 10,
            StrictSprinterStart = 11
        }

        /// <summary>
        /// Runs once, before StartTimePrecedence is first used, and registers one instance for each
        /// of the ten Precedence members. Some entries list the same sources in a different order;
        /// for example, StrictTimedStart has Allocated then Punching, while LazyTimedStart has the
        /// reverse.
        /// </summary>
        static StartTimePrecedence()
        {
            precedences.Add(new StartTimePrecedence(Precedence.PunchingStart, TimePrecedence.Punching));
            precedences.Add(new StartTimePrecedence(Precedence.StrictTimedStart, TimePrecedence.Allocated, TimePrecedence.Punching));
            precedences.Add(new StartTimePrecedence(Precedence.LazyTimedStart, TimePrecedence.Punching, TimePrecedence.Allocated));
            precedences.Add(new StartTimePrecedence(Precedence.MassStart, TimePrecedence.Punching, TimePrecedence.Allocated, TimePrecedence.Mass));
            precedences.Add(new StartTimePrecedence(Precedence.Relay, TimePrecedence.Punching, TimePrecedence.MiniMass, TimePrecedence.RelayMass, TimePrecedence.PriorLapFinish));
            precedences.Add(new StartTimePrecedence(Precedence.MiniMassStarts, TimePrecedence.Punching, TimePrecedence.MiniMass, TimePrecedence.Allocated, TimePrecedence.Mass));
            precedences.Add(new StartTimePrecedence(Precedence.StrictMassStart, TimePrecedence.Mass));
            precedences.Add(new StartTimePrecedence(Precedence.StrictMiniMassStarts, TimePrecedence.MiniMass, TimePrecedence.Allocated, TimePrecedence.Mass));
            precedences.Add(new StartTimePrecedence(Precedence.SprinterStart, TimePrecedence.Allocated, TimePrecedence.Sprinter, TimePrecedence.Punching));
            precedences.Add(new StartTimePrecedence(Precedence.StrictSprinterStart, TimePrecedence.SprinterStrict, TimePrecedence.Allocated));
        }

        /// <summary>
        /// Private, so the instances made by the static constructor are the only ones.
        /// </summary>
        private StartTimePrecedence(Precedence precedenceName, params TimePrecedence[] precedenceOrder ) 
            : base(precedenceName, precedenceOrder)
        {
        }

        public static StartTimePrecedence GetPrecedence(Precedence precedenceName)
        {
            // Calling this static member runs the static constructor first, so the registry is
            // filled before the search. An undefined Precedence value returns null.
            return (StartTimePrecedence)GetPrecedenceInternal(precedenceName);
        }
    }
}
