/*
 * Generic base for precedence sets keyed by a value of type T, with a shared registry that
 * subclasses fill and search by name.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using static GaldaVio.Data.DataRow;

namespace GaldaVio.SiTimingBase
{
    public abstract class StartOrFinishTimePrecedence<T> : CourseControlTimePrecedence
    {
        protected T precedence;
        /// <summary>
        /// Static fields belong to each closed generic type, so each T has its own list and a
        /// lookup never sees entries registered under another T.
        /// </summary>
        protected static List<StartOrFinishTimePrecedence<T>> precedences = new List<StartOrFinishTimePrecedence<T>>();

        protected StartOrFinishTimePrecedence(T precedence, params TimePrecedence[] precedenceOrder):
            base(precedence.ToString(), precedenceOrder)
        {
            this.precedence = precedence;
        }

        public T PrecedenceValue
        {
            get
            {
                return this.precedence;
            }
        }

        protected static StartOrFinishTimePrecedence<T> GetPrecedenceInternal(T precedenceName)
        {
            foreach(StartOrFinishTimePrecedence<T> precedence in StartOrFinishTimePrecedence<T>.precedences)
            {
                // Matches by string form because PrecedenceName was built from
                // precedence.ToString(), and returns null when no entry matches.
                if (precedence.PrecedenceName.ToString() == precedenceName.ToString())
                {
                    return precedence;
                }
            }
            return null;
        }
    }
}
