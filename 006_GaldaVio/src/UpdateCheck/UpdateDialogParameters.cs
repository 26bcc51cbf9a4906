/*
 * Carries the options the update result dialog reads: title, which buttons are enabled, logo,
 * update channel text and whether release notes are shown.
 */
using System;
using System.Drawing;

namespace GaldaVio.UpdateCheck{
   [Serializable]
   public sealed class UpdateDialogParameters{
      public string TitleText{ get; set; }

      public bool AllowDownloadInstall{ get; set; }

      public bool AllowDownload{ get; set; }

      public bool ShowUpdateChannel{ get; set; }

      public bool AllowShowChangelog{ get; set; }

      public bool AllowSkipVersion{ get; set; }

      public bool AllowRemindLater{ get; set; }

      public Bitmap ProgramLogo{ get; set; }

      public bool ShowReleaseNotes{ get; set; }

      public string UpdateChannel{ get; set; }

      /// <summary>
      /// Everything is enabled or shown by default; TitleText, ProgramLogo and UpdateChannel stay
      /// null, and a null or empty channel is displayed as "not available".
      /// </summary>
      public UpdateDialogParameters(){
         this.AllowDownloadInstall = true;
         this.AllowDownload = true;
         this.AllowShowChangelog = true;
         this.AllowSkipVersion = true;
         this.AllowRemindLater = true;
         
         this.ShowUpdateChannel = true;
         this.ShowReleaseNotes = true;
      }
   }
}
