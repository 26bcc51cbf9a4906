/*
 * Supplies a shared base for views that add or modify events, storing which of three event kinds
 * the view handles and building its title from that kind and whether it is an edit.
 */
using System;
using GaldaVio.WinBase;
using System.Windows.Forms;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public abstract class AddModifyEventViewBase : View<SiTiming>
    {
        public enum AddModifyEventType
        {
            CombinedEvent,
            SingleEvent,
            EventInCombinedEvent,
        }
        /// <summary>
        /// Set once by the constructor and available to subclasses.
        /// </summary>
        protected AddModifyEventType addModifyType;
        protected static String MakeName(Boolean isModify, AddModifyEventType wizardType)
        {
            String typeStr;
            // For example, (false, SingleEvent) gives "Add Single Event" and (true, SingleEvent)
            // gives "Modify Event"; a combined event always reads "Combined Event", and a value
            // outside the enum throws.
            switch (wizardType)
            {
                case AddModifyEventType.CombinedEvent:
                    typeStr = "Combined Event";
                    break;
                case AddModifyEventType.SingleEvent:
                    if (isModify)
                    {
                        typeStr = "Event";
                    }
                    else
                    {
                        typeStr = "Single Event";
                    }
                    break;
                case AddModifyEventType.EventInCombinedEvent:
                    typeStr = "Event";
                    break;
                default:
                    throw new ApplicationException("Unknwown wizard type.");
            }
            if (isModify)
            {
                return "Modify " + typeStr;
            }
            else
            {
                return "Add " + typeStr;
            }
        }
        
        public AddModifyEventViewBase(SiTiming application, View parentView, AddModifyEventType addModifyType)
            : base(application, parentView, false)
        {
            this.addModifyType = addModifyType;
        }


    }
}
