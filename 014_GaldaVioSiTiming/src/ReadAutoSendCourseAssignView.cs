/*
 * Receives punches from radio or autosend stations and uses them to set an entry's class from the
 * course whose identifier control was punched. CanOpenViewError builds a map from each identifier
 * control master to its course, drops masters that identify more than one course, and refuses to
 * open when no usable mapping remains; CloseView clears the map. SavePunch stores each punch as a
 * non-download punch and links it to its card. If the punching station's control master is in the
 * map, it gives the entry the first class of that course whose requirements the competitors meet.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
  public class ReadAutoSendCourseAssignView : ReadRadioControlViewBase<SiTiming, DataTableCacheGetEvent>, IEventInProgressView, ILicenceRestrictedView
  {
    /// <summary>
    /// Identifier control master to the single course it identifies; filled in CanOpenViewError and
    /// read in SavePunch.
    /// </summary>
    private Dictionary<ControlMaster, Course> identifierControls = new Dictionary<ControlMaster, Course>();

    public ReadAutoSendCourseAssignView( SiTiming application, View parentView ) : base( application, parentView, false ) {}

    public override string GetName()
    {
      return "Autosend/SRR Course Assign"; // preferably with * as the last character - ideally same as the menu
    }

    public LicenceDetails.Products LicenceProductRequired()
    {
      return LicenceDetails.Products.GaldaVio_Autosend_Course; // our client machine requires this product
    }

    protected override string CanOpenViewError() // must return null if can open
    {
      string error = base.CanOpenViewError();
      DataTableCacheRefresh(); // we normally would put this in OpenViewShowData, but here we need identifierControls
      identifierControls.Clear();
      // Every control master met as an identifier so far. Example: master M on course A, then on
      // course B: the first adds M to A; the second finds M here with A not equal to B and removes
      // M; a later hit on course C finds no key and leaves M removed. Further hits on course A
      // alone keep the mapping.
      List<ControlMaster> duplicateControlMasters = new List<ControlMaster>();
      foreach ( Course course in Course.GetCoursesForEvent( DataTableCacheGet.Event ) )
      {
        Class[] classes = Class.GetClassesForCourse( course );
        foreach ( CourseVariant courseVariant in course.Variants )
          foreach ( CourseControl courseControl in courseVariant.Controls )
            if ( courseControl.IdentifierControl )
            {
              if ( duplicateControlMasters.Contains( courseControl.ControlMaster ) )
              {
                if ( identifierControls.ContainsKey( courseControl.ControlMaster ) && identifierControls[courseControl.ControlMaster] != course )
                  identifierControls.Remove( courseControl.ControlMaster );
              }
              else
              {
                duplicateControlMasters.Add( courseControl.ControlMaster );
                identifierControls.Add( courseControl.ControlMaster, course );
              }
            }
      }
      // Replaces any base error only when no mapping survives, and tells apart the case of no
      // identifier controls at all from the case where every one was ambiguous.
      if ( identifierControls.Count == 0 )
      {
        if ( duplicateControlMasters.Count == 0 )
          error = "No Identifier Controls found.";
        else
          error = "Identifier Control(s) found, but at duplicate Control Master(s) resulting in no useable Controls.";
      }
      return error;
    }

    protected override void CloseView()
    {
      base.CloseView();
      identifierControls.Clear();
    }

    protected override void SavePunch( PunchData punchData )
    {
      Application.ClearMessages();
      // Refreshed before the transaction so DataTableCacheGet.Event reflects current data; the
      // same refresh is passed as the query to run if the transaction throws.
      DataTableCacheRefresh();
      Application.Database.RunTransactionWithRetries
      ( transaction => // database changes in here which are undone if there is an exception
      {
        Event eventObj = DataTableCacheGet.Event;
        NonDownloadPunch nonDownloadPunch = new NonDownloadPunch( eventObj, punchData );
        nonDownloadPunch.Save( transaction, false, false );
        // With no matching card the punch stays saved but unlinked, and no class is changed.
        SiCard siCard = SiCardNonDownloadPunch.SiCardShouldBe( nonDownloadPunch );
        if ( siCard != null )
        {
          (new SiCardNonDownloadPunch( siCard, nonDownloadPunch )).Save( transaction, false, false );
          ControlMaster controlMaster = eventObj.GetControlMasterForStation( PunchDataHelper.GetStationConfigCourse(punchData) );
          if ( controlMaster != null && identifierControls.ContainsKey( controlMaster ) )
          {
            // Array.Find returns the first class, in the order GetClassesForCourse gives them,
            // whose requirements the entry's competitors meet; with none it returns null and the
            // entry keeps its current class.
            Class @class = System.Array.Find( Class.GetClassesForCourse( identifierControls[controlMaster] ), c => c.RequirementsMet( siCard.EntryEvent.Entry.CompetitorGenderDOBs ) );
            if ( @class != null )
            {
              siCard.EntryEvent.Class = @class;
              siCard.EntryEvent.Save( transaction, false, false );
            }
          }
        }
      },
      DataTableCacheRefresh, // database query to refresh cache if there is an exception
      null,
      Application.LogException
      );
    }

    protected override StationConfigCourse[] GetAllowedStationConfig() // which method of saving punches do we allow
    {
      return GetAllowedPunchDataConfig( true, true, true );
    }
  }
}
