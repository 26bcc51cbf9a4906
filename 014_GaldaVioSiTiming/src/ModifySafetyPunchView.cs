/*
 * Edits the time of day of one non-download punch recorded against an SI card, and shows the card
 * number, station configuration and control master read-only. The punch status decides what is
 * possible: Save and Delete are disabled for Deleted punches, and a Restore action is offered only
 * for them. Saving a punch that is not Created marks the original Deleted and saves a new Created
 * copy with the new time, so the original record is kept. Deleting removes a Created punch
 * outright but only marks any other punch Deleted, and Restore sets it back to Planned. All writes
 * run in a transaction through the base view's helpers.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ModifySafetyPunchView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSiCardNonDownloadPunch>, ISaveView, IDeleteView
    {
        private TextBoxText siCard;

        private TextBoxText modeCode;

        private TextBoxText controlMaster;

        private TextBoxTime timeOfDay;

        public ModifySafetyPunchView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            siCard = new TextBoxText(this);
            siCard.Label = "SI-Card";
            // Only the time of day is editable, so the other three fields are disabled and not
            // required.
            siCard.Enabled = false;
            siCard.Required = false;
            //
            modeCode = new TextBoxText(this);
            modeCode.Label = "Mode/Code";
            modeCode.Enabled = false;
            modeCode.Required = false;
            //
            controlMaster = new TextBoxText(this);
            controlMaster.Label = "Control Master";
            controlMaster.Enabled = false;
            controlMaster.Required = false;
            //
            timeOfDay = new TextBoxTime(this);
            timeOfDay.Label = "Time of Day";
        }

        /// <summary>
        /// Adds a Restore action to the base actions only while the punch is Deleted, giving the
        /// user a way to undo a soft delete.
        /// </summary>
        protected override View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                //
                if (DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus == PunchDataStatus.Deleted)
                {
                    actions.Add(
                        new Action(
                            "Restore",
                            "Refresh.gif",
                            Restore));
                }
                //
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Edit Punch";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            //
            SiCardNonDownloadPunch punch = DataTableCacheGet.SiCardNonDownloadPunch;
            //
            siCard.Value = punch.SiCard.CardNumber.ToString();
            //
            if (punch.NonDownloadPunch.StationConfig != null)
            {
                // Mode/Code stays empty when the punch has no station configuration.
                modeCode.Value = punch.NonDownloadPunch.StationConfig.ToString();
            }
            //
            ControlMaster controlMaster = punch.SiCard.EntryEvent.Event.GetControlMasterForStation(punch.NonDownloadPunch.StationConfig);
            //
            if (controlMaster != null)
            {
                // The long control master name is shown only when the event finds a control master
                // for the station configuration; otherwise the field stays empty.
                this.controlMaster.Value =
                    DataTableCacheGet.Event.ControlNamingModel.ControlMasterNameLong(
                        controlMaster);
            }
            //
            timeOfDay.TimeFormat = DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            // After the calculated time of day is shown, the field is disabled for Deleted
            // punches, which matches SaveEnabled and DeleteEnabled.
            timeOfDay.Value = punch.NonDownloadPunch.CalculatedTimeOfDay;
            //
            this.timeOfDay.Enabled = punch.NonDownloadPunch.PunchStatus != PunchDataStatus.Deleted;
        }

        /// <summary>
        /// Saving is blocked for a Deleted punch; the user has to restore it first.
        /// </summary>
        public override bool SaveEnabled
        {
            get
            {
                return DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus != PunchDataStatus.Deleted;
            }
        }

        /// <summary>
        /// In one transaction, a punch that is not Created is soft-deleted and replaced by a
        /// Created copy that gets the entered time, while a Created punch is edited in place. In
        /// both cases the punch and its card link are then saved.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(
                delegate(DataTransaction transaction)
                {
                    SiCardNonDownloadPunch punch = DataTableCacheGet.SiCardNonDownloadPunch;
                    //
                    if (punch.NonDownloadPunch.PunchStatus != PunchDataStatus.Created)
                    {
                        // The existing punch is marked Deleted instead of being overwritten, so
                        // the original stays on record and can be restored.
                        punch.NonDownloadPunch.PunchStatus = PunchDataStatus.Deleted;
                        punch.NonDownloadPunch.Save(transaction, false, false);
                        //
                        NonDownloadPunch newPunch = new NonDownloadPunch(punch.SiCard.EntryEvent.Event, punch.NonDownloadPunch);
                        newPunch.PunchStatus = PunchDataStatus.Created;
                        //
                        punch = new SiCardNonDownloadPunch(punch.SiCard, newPunch);
                    }
                    //
                    punch.NonDownloadPunch.PunchDateTime =
                        PunchDateTime.ParseManualEntry(
                            timeOfDay.Value.Value,
                            punch.SiCard.EntryEvent.Event);
                    // The entered time is parsed against the card's event before saving;
                    // timeOfDay.Value.Value requires the time box to hold a value.
                    punch.NonDownloadPunch.Save(transaction, false, false);
                    //
                    punch.Save(transaction, false, false);
                });
        }

        public override bool DeleteEnabled
        {
            get
            {
                return DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus != PunchDataStatus.Deleted;
            }
        }

        /// <summary>
        /// Created punches are removed outright, while any other status is only marked Deleted so
        /// that it can be restored later.
        /// </summary>
        private bool HardDelete
        {
            get
            {
                return DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus == PunchDataStatus.Created;
            }
        }

        public void Delete()
        {
            if (DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus == PunchDataStatus.Deleted)
            {
                // punch has already been deleted so just close view
                Application.CloseView();
            }
            else
            {
                // The second delegate tests HardDelete again. For a Created punch the status was
                // left unchanged, so it is still true and the cache is told the card punch is
                // gone. On the soft path the status has just been set to Deleted, so it is false.
                RunTransactionDeleteShowErrorOrClose(
                    delegate(DataTransaction transaction)
                    {
                        if (HardDelete)
                        {
                            // punch was created by view, so just delete
                            DataTableCacheGet.SiCardNonDownloadPunch.Delete(transaction, false);
                            // The card link is deleted before the punch itself.
                            DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.Delete(transaction, false);
                        }
                        else
                        {
                            // mark punch as deleted
                            DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.PunchStatus = PunchDataStatus.Deleted;
                            // The soft delete saves both the punch with its new status and the
                            // card link.
                            DataTableCacheGet.SiCardNonDownloadPunch.NonDownloadPunch.Save(transaction, false, false);
                            //
                            DataTableCacheGet.SiCardNonDownloadPunch.Save(transaction, false, false);
                        }
                    },
                    delegate
                    {
                        if (HardDelete)
                        {
                            DataTableCacheGet.SiCardNonDownloadPunchDeleted();
                        }
                    });
            }
        }

        /// <summary>
        /// Asks for confirmation, then sets the punch status to Planned and saves the punch and its
        /// card link in a transaction.
        /// </summary>
        private void Restore()
        {
            Application.ShowQuestion(
                "Restore this deleted punch?",
                delegate
                {
                    RunTransactionShowErrorOrClose(
                        delegate(DataTransaction transaction)
                        {
                            SiCardNonDownloadPunch punch = DataTableCacheGet.SiCardNonDownloadPunch;
                            //
                            punch.NonDownloadPunch.PunchStatus = PunchDataStatus.Planned;
                            punch.NonDownloadPunch.Save(transaction, false, false);
                            //
                            punch.Save(transaction, false, false);
                        });
                },
                null);
        }
    }
}
