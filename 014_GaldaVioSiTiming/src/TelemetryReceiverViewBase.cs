/*
 * Base class for views that receive punches from one telemetry device type, in push or pull mode.
 * DelayedBuild creates the device decoder first, then the service URL and API key controls, the
 * subclass refresh controls, two log windows and the subclass grids. Because of this order, the
 * subclass hooks can rely on the decoder and the shared controls already existing. On each show,
 * the URL and key controls are visible, required and loaded from ini settings only when the
 * decoder says they apply. The ini key names come from the device type and mode. For subclasses,
 * EndPullOrPush copies a result's errors and punch messages into the two log windows.
 */
using System.Collections.Generic;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.TelemetryReceipt;
using GaldaVio.WinBase;
using DeviceType = GaldaVio.SiTimingBase.TelemetryDevice.DeviceType;

namespace GaldaVio.SiTiming
{
    public abstract class TelemetryReceiverViewBase : View<SiTiming>, IEventInProgressView
    {
        // -------------  Members  -------------

        protected DeviceType deviceType;
        /// <summary>
        /// Selects push or pull for the default service URL, the service URL ini key and the suffix
        /// in the view name.
        /// </summary>
        private bool isPush;

        protected TelemetryDeviceDecoderBase decoder;

        protected ServiceUrlControl serviceUrl;
        protected TextBoxText apiKey;

        private LogWindow errorWindow;
        private LogWindow punchWindow;

        // -------------  Control Creation  -------------

        protected abstract void CreateRefreshControls();
        /// <summary>
        /// Called last in DelayedBuild, after both log windows exist.
        /// </summary>
        protected abstract void CreateGrids();

        // -------------  Constructor  -------------

        public TelemetryReceiverViewBase( SiTiming application, View parentView, DeviceType deviceType, bool isPush )
            : base( application, parentView, false )
        {
            this.deviceType = deviceType;
            this.isPush = isPush;
        }

        // -------------  iniFile variables  -------------

        /// <summary>If serviceUrl doesn't apply, the ini value will not be used</summary>
        private string IniServiceUrl
        {
            get
            {
                // The generic key is the enum name plus "ServiceUrl", with "Push" added in push
                // mode. Three device types replace it entirely: EIDER pull gives
                // "EiderPullServiceUrl", and SIGSM gives "SiGSMServiceUrl" in both modes.
                string url = deviceType.ToString() + "ServiceUrl";
                if( isPush )
                {
                    url += "Push";
                }
                switch( deviceType )
                {
                    case DeviceType.SIGSM:
                        url = "SiGSMServiceUrl";
                        break;
                    case DeviceType.ROC:
                        url = "RocServiceUrl";
                        break;
                    case DeviceType.EIDER:
                        url = isPush ? "EiderPushServiceUrl" : "EiderPullServiceUrl";
                        break;
                }
                return url;
            }
        }
        /// <summary>If apiKey doesn't apply, the ini value will not be used</summary>
        private string IniApiKey
        {
            get
            {
                // The generic key is the enum name plus "ApiKey", and GPP, SIGSM and EIDER use
                // fixed spellings. Unlike the service URL key, push and pull share one API key
                // setting.
                string url = deviceType.ToString() + "ApiKey";
                switch( deviceType )
                {
                    case DeviceType.GPP:
                        url = "GPPApiKey";
                        break;
                    case DeviceType.SIGSM:
                        url = "SiGSMApiKey";
                        break;
                    case DeviceType.EIDER:
                        url = "EiderApiKey";
                        break;
                }
                return url;
            }
        }

        // -------------  Database connecting views  -------------

        protected sealed override void DelayedBuild()
        {
            // Must come first, because the default service URL below and the applies flags checked
            // on show both come from the decoder.
            decoder = TelemetryDeviceDecoderBase.CreateDecoder( Application, Application.Database, DataTableCacheRefresh, DataTableCacheGet<TelemetryDevice>, deviceType );

            // The control is given its ini key and the decoder's default URL for the current mode.
            serviceUrl = new ServiceUrlControl( this, IniServiceUrl, decoder.DefaultServiceUrl( isPush ) );
            apiKey = new TextBoxText( this );
            apiKey.Label = "API Key";

            CreateRefreshControls();

            errorWindow = new LogWindow( this, true );
            errorWindow.Label = "Error Log";
            errorWindow.SetHeight( 100 );

            punchWindow = new LogWindow( this, true );
            punchWindow.Label = "Punches";
            // Display is capped at 50 punch messages.
            punchWindow.MaxMessagesToDisplay = 50;
            punchWindow.SetHeight( 100 );

            CreateGrids();
        }

        // -------------  iniName overrides  -------------

        public override string GetName()
        {
            StringBuilder name = new StringBuilder();
            name.Append( CommonFunctions.FormatEnumName( deviceType.ToString() ) );
            name.Append( " Receiver" );
            if( isPush )
            {
                name.Append( " Push" );
            }
            else if( TelemetryDevice.CanPush( deviceType ) )
            {
                name.Append( " Pull" );
            }
            return name.ToString();
        }

        // -------------  Show and Hide data  -------------

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // When the decoder doesn't use the URL or key, that field is hidden, not required and
            // not loaded from the ini file.
            serviceUrl.Visible = decoder.ServiceUrlApplies;
            serviceUrl.Required = decoder.ServiceUrlApplies;
            if( decoder.ServiceUrlApplies )
            {
                serviceUrl.ReadFromIni();
            }
            apiKey.Visible = decoder.ApiKeyApplies;
            apiKey.Required = decoder.ApiKeyApplies;
            if( decoder.ApiKeyApplies )
            {
                apiKey.Value = Application.GetIniSetting( IniApiKey );
            }
        }

        // -------------  Actions  -------------

        protected MultipleQuestion[] StartQuestions()
        {
            List<MultipleQuestion> question = new List<MultipleQuestion>();
            // Only the service URL control contributes start questions.
            question.AddRange( serviceUrl.StartQuestions() );
            return question.ToArray();
        }

        protected void WriteToIni()
        {
            // Only fields the decoder uses are saved, matching what OpenViewShowData loads.
            if( decoder.ServiceUrlApplies )
            {
                serviceUrl.WriteToIni();
            }
            if( decoder.ApiKeyApplies )
            {
                Application.WriteIniSetting( IniApiKey, apiKey.Value );
            }
        }

        // -------------  EnableControlsStartStop  -------------

        protected virtual void EnableControlsStartStop( bool nowRunning )
        {
            // Connection settings are locked while running and unlocked when stopped; subclasses
            // can override this to lock more controls.
            serviceUrl.Enabled = !nowRunning;
            apiKey.Enabled = !nowRunning;
        }

        // -------------  Misc  -------------

        protected void LogError( string error )
        {
            errorWindow.LogMessage( error );
        }

        /// <summary>For call by async callback</summary>
        protected void EndPullOrPush( TelemetryPacketProcessingResultWithCount result )
        {
            // Errors go to the error log and punch messages to the punch log, each in the order
            // the result holds them.
            foreach( string error in result.Errors )
            {
                errorWindow.LogMessage( error );
            }
            foreach( string message in result.Punches )
            {
                punchWindow.LogMessage( message );
            }
        }
    }
}
