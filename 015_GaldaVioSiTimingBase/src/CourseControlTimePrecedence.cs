/*
 * Holds a named, ordered list of TimePrecedence values and answers membership questions about it;
 * ToString renders the name followed by the comma-joined order, with each part passed through
 * CommonFunctions.FormatEnumName.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class CourseControlTimePrecedence
    {
        private string precedenceName;
        private List<TimePrecedence> precedenceOrder = new List<TimePrecedence>();

        public CourseControlTimePrecedence(string precedenceName, params TimePrecedence[] precedenceOrder)
        {
            this.precedenceName = precedenceName;
            // The params array is copied into the private list, so later changes to the caller's
            // array don't alter this order.
            this.precedenceOrder.AddRange(precedenceOrder);
        }
        
        public string PrecedenceName
        {
            get
            {
                return precedenceName;
            }
        }

        public TimePrecedence[] PrecedenceOrder
        {
            get
            {
                // Returns a fresh array on each call, so callers can't reorder or edit the stored
                // list.
                return this.precedenceOrder.ToArray();
            }
        }

        public bool ContainsPrecedence(TimePrecedence precedence)
        {
            return this.precedenceOrder.Contains(precedence);
        }

        public bool OnlyContainsPrecedence(TimePrecedence precedence)
        {
            // True only for a one-entry list that holds exactly this value.
            return this.precedenceOrder.Contains(precedence) && this.precedenceOrder.Count==1;
        }

        public override string ToString()
        {
            string description = CommonFunctions.FormatEnumName(this.PrecedenceName.ToString()+": ");
            List<string> order = new List<string>();
            foreach (TimePrecedence precedence in this.PrecedenceOrder)
            {
                order.Add(CommonFunctions.FormatEnumName(precedence.ToString()));
            }
            description = description + String.Join(", ", order.ToArray());
            return description;
        }
    }
}
