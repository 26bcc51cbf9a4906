/*
 * Builds a deletion view with two option checkboxes, a Delete or Delete All button and a log that
 * stays hidden until needed, and leaves the actual deletion to subclasses through Delete. Clicking
 * the button validates the view, starts a fresh ProcessingResult and calls Delete. Subclasses
 * record each failure with LogException and then call ReportExceptionsOrClose, which closes the
 * view when nothing failed or shows the collected errors in the log.
 * DeleteSiCardAndDownloadsAndPunches reads the two checkboxes to decide what is removed together
 * with each card.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public abstract class DeleteEntriesBasic : View<SiTiming>
  {
    private CheckBox downloads;
    private CheckBox punches;
    private LogWindowReportable log;
    private ProcessingResult exceptions;
    /// <summary>
    /// Disabled checkboxes that subclasses add with CreatePlaceboCheckbox; OpenViewShowData ticks
    /// them on every open, so they show fixed options the user cannot change.
    /// </summary>
    private List<CheckBox> placebos = new List<CheckBox>();
    
    public DeleteEntriesBasic( SiTiming application, View parentView ) : base( application, parentView, false ) {}

    protected override void DelayedBuild()
    {
      downloads = new CheckBox( this );
      downloads.Text = "Delete all attached downloads as well (else leave as unidentified)?";
      punches = new CheckBox( this );
      punches.Text = "Delete all attached non-downloaded punches as well (else leave as unidentified)?";
      Button dodeleteall = new Button( this );
      if ( IsDeleteAll )
      {
        dodeleteall.Text = "Delete All";
        dodeleteall.SetImage( "DeleteAll.gif" );
      }
      else
      {
        dodeleteall.Text = "Delete";
        dodeleteall.SetImage( "Delete.gif" );
      }
      dodeleteall.ClickDelegate = StartDelete;
      log = new LogWindowReportable( this );
    }

    protected void CreatePlaceboCheckbox( string label )
    {
      CheckBox placebo = new CheckBox( this );
      placebo.Text = label;
      placebo.Enabled = false;
      placebos.Add( placebo );
    }

    protected abstract bool IsDeleteAll { get; }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      foreach ( CheckBox placebo in placebos )
        placebo.Value = true;
      // Hidden on each open so a report from an earlier run stays out of sight until
      // ReportExceptionsOrClose shows a new one.
      log.Visible = false;
    }

    /// <summary>
    /// Works inside the caller's transaction, card by card. A ticked downloads box deletes each
    /// card-download link and then the download with its punches. A ticked punches box does the
    /// same for non-downloaded punches. The card itself is then removed by
    /// DeleteAndReassignDownloadsAndPunches, which is passed whatever links the unticked options
    /// left in place.
    /// </summary>
    protected void DeleteSiCardAndDownloadsAndPunches( DataTransaction transaction, EntryEvent entryEvent )
    {
        foreach ( SiCard siCard in entryEvent.SiCards )
        {
          if ( downloads.Value )
          {
            foreach ( SiCardDownload siCardDownload in siCard.Downloads( true ) )
            {
              siCardDownload.Delete( transaction, true );
              siCardDownload.Download.DeleteAndPunches( transaction );
            }
          }
          if ( punches.Value )
          {
            foreach ( SiCardNonDownloadPunch siCardNonDownloadPunch in siCard.PunchesNonDownload( true ) )
            {
              siCardNonDownloadPunch.Delete( transaction, true );
              siCardNonDownloadPunch.NonDownloadPunch.Delete( transaction, false );
            }
          }
          siCard.DeleteAndReassignDownloadsAndPunches( transaction, true );
        }
    }

    protected bool CheckBoxesEnabled
    {
      set
      {
        downloads.Enabled = value;
        punches.Enabled = value;
      }
    }

    private void StartDelete()
    {
      if ( ValidateView() )
      {
        // A new result is created on every click, so errors from an earlier click are not carried
        // over; LogException and ReportExceptionsOrClose rely on this field being set here first.
        exceptions = new ProcessingResult( Application, GetName() );
        log.Visible = false;
        Delete();
      }
    }

    protected abstract void Delete();

    protected void LogException( Exception e )
    {
      exceptions.AddError( e );
    }

    protected virtual void ReportExceptionsOrClose()
    {
      if ( !exceptions.AreErrors )
        Application.CloseView();
      else
      {
        log.ShowReport( exceptions );
        log.Visible = true;
      }
    }
  }
}
