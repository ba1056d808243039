/*
 * Translates Windows Installer external-UI messages into this action's progress percentage, status
 * text, message boxes and cancel availability. A derived class registers InstallUiHandlerCallback,
 * which waits while paused and then sends each message by type to a handler; the integer it
 * returns is the answer the installer receives. The progress fields form a small state machine.
 * Reset sets the tick total and direction, ActionInfo sets the step used for each ActionData
 * message, ProgressReport moves by a given count, and ProgressAddition grows the total.
 * GetCurrentProgressPct turns ticks into a percentage, and ClearState puts every field back to its
 * starting value.
 */
using System;
using Xceed.Installer.Common.Properties;
using System.Windows.Forms;
using System.Threading;

namespace Xceed.Installer.Common
{
   [Serializable]
   public abstract class MsiInstallActionBase : InstallerActionBase
   {
      #region State variables

      /// <summary>
      /// When true, each ActionData message moves progress by m_incrementStep. ActionInfo sets it,
      /// and every ActionStart clears it.
      /// </summary>
      private bool m_isActionDataEnabled;
      /// <summary>
      /// Set from field 4 of the latest Reset. When true, the next Reset first reports 100 before
      /// starting a new bar.
      /// </summary>
      private bool m_isScriptInProgress = false;
      /// <summary>
      /// Total ticks of the current bar. 0 means no bar, so the percentage is 0 and ActionData
      /// messages do not move progress.
      /// </summary>
      private long m_progressMaxValue = 0;
      private long m_currentProgression = 0;
      private long m_incrementStep = 1;
      /// <summary>
      /// False means progress counts down from m_progressMaxValue toward 0.
      /// </summary>
      private bool m_isProgressIncrementing = true;

      #endregion

      #region Constructors

      protected MsiInstallActionBase( PackageConfiguration packageConfiguration )
         : base( packageConfiguration )
      {
      }

      #endregion

      #region Protected properties

      /// <summary>
      /// Set by a derived class before it registers the delegate with the installer.
      /// </summary>
      internal MsiImports.MsiInstallUIHandler InstallUIHandler { get; set; }

      #endregion

      #region Methods
      /// <summary>
      /// Resets the progress state machine so a repeated run starts with no bar, forward direction
      /// and a step of 1.
      /// </summary>
      protected override void ClearState()
      {
         base.ClearState();

         m_currentProgression = 0;
         m_incrementStep = 1;
         m_isActionDataEnabled = false;
         m_isProgressIncrementing = true;
         m_isScriptInProgress = false;
         m_progressMaxValue = 0;
      }

      #endregion

      #region Private methods

      #region MsiInstallUIHandler callback

      /// <summary>
      /// Blocks the installer thread while paused, because the installer waits for this return
      /// value before it continues.
      /// </summary>
      protected int InstallUiHandlerCallback( IntPtr context, uint messageType, string message )
      {
         // messageType packs the message kind and the dialog flags into one value, and the two
         // masks separate them.
         MsiInstallMessage actionType = (MsiInstallMessage)( messageType & MsiImports.MessageTypeMask );
         MsiUIFlags uiFlags = (MsiUIFlags)( messageType & MsiImports.UIFlagsMask );

         // We can't do anything while the user asks us to pause.
         while( this.IsPaused )
         {
            // To avoid using time slice.
            Thread.Sleep( 100 );
         }

         switch( actionType )
         {
            case MsiInstallMessage.FatalExit:
               return HandleMessageBoxMessage( message, Resources.MessageBoxCaptionFatalExit,
                  MessageBoxIcon.Error, uiFlags );

            case MsiInstallMessage.Error:
            case MsiInstallMessage.OutOfDiskSpace:
               return HandleMessageBoxMessage( message, Resources.MessageBoxCaptionError,
                  MessageBoxIcon.Error, uiFlags );

            case MsiInstallMessage.Warning:
            case MsiInstallMessage.User:
               return HandleMessageBoxMessage( message, Resources.MessageBoxCaptionWarning,
                  MessageBoxIcon.Warning, uiFlags );

            case MsiInstallMessage.FilesInUse:
               return HandleFileInUseMessage( message );

            // ResolveSource is answered with None and no prompt is shown.
            case MsiInstallMessage.ResolveSource:
               return ( int )MsiExecResult.None;

            case MsiInstallMessage.ActionStart:
               return HandleActionStartMessage( message );

            case MsiInstallMessage.ActionData:
               return HandleActionDataMessage( message );

            case MsiInstallMessage.Progress:
               return HandleProgressMessage( message );

            case MsiInstallMessage.CommonData:
               return HandleCommonDataMessage( message );

            case MsiInstallMessage.Info:
            case MsiInstallMessage.Initialize:
            case MsiInstallMessage.Terminate:
            case MsiInstallMessage.ShowDialog:

               // These kinds are acknowledged with Ok and cause no other action.
               return ( int )MsiExecResult.Ok;

            default:
               // Any kind without a case is answered with None.
               return ( int )MsiExecResult.None;
         }
      }

      private int HandleMessageBoxMessage( string message, string caption, MessageBoxIcon icon, MsiUIFlags uiFlags )
      {
         return ( int )this.ReportMessage( message, caption, icon, MsiHelper.GetMessageBoxButtonsFromUIFlags( uiFlags ) );
      }

      /// <summary>
      /// The text holds literal backslash-n sequences. Example: "a\n - b\n - " first loses its
      /// trailing "\n - " and becomes "a\n - b", then the newline replacement gives "a", a line
      /// break and " - b".
      /// </summary>
      private int HandleFileInUseMessage( string message )
      {
         if( string.IsNullOrEmpty( message ) )
            return ( int )MsiExecResult.Ok;

         // Keep removing ending \n and - 
         string replacedMessage = message;
         try
         {
            while( replacedMessage.EndsWith( "\\n - " ) )
            {
               replacedMessage = replacedMessage.Remove( replacedMessage.Length - "\\n - ".Length, "\\n - ".Length );
            }
         }
         catch
         {
         }

         // The \\n has to be replaced after we remove the extra stuff at the end.
         replacedMessage = replacedMessage.Replace( "\\n", Environment.NewLine );

         DialogResult result =
            this.ReportMessage( replacedMessage, Resources.MessageBoxCaptionFilesInUse, MessageBoxIcon.Warning, MessageBoxButtons.AbortRetryIgnore );

         // Abort is passed back as Cancel; Retry and Ignore are returned unchanged.
         if( result == DialogResult.Abort )
            result = DialogResult.Cancel;

         return ( int )result;
      }

      private int HandleActionStartMessage( string message )
      {
         string actionName;

         if( MsiHelper.TryParseActionStartMessage( message, out actionName ) )
            this.ReportProgressMessage( actionName, string.Empty );

         // The per-message step stays off until the next ActionInfo turns it on for this action.
         m_isActionDataEnabled = false;

         return ( int )MsiExecResult.Ok;
      }

      private int HandleActionDataMessage( string message )
      {
         if( m_progressMaxValue > 0 )
         {
            if( m_isActionDataEnabled )
            {
               // Example: step 1, direction forward, max 10, current 9 gives 10, and a further
               // message stays at 10 after clamping.
               m_currentProgression = m_isProgressIncrementing ?
                  m_currentProgression += m_incrementStep :
                  m_currentProgression -= m_incrementStep;

               // m_currentProgression can never be greater than m_progressMaxValue
               m_currentProgression = Math.Min( m_currentProgression, m_progressMaxValue );
               // m_currentProgression can never be negative
               m_currentProgression = Math.Max( m_currentProgression, 0 );

               this.ReportProgress( this.GetCurrentProgressPct() );
            }

            // Detail text is reported even while the step is off, but only once a bar exists.
            this.ReportProgressMessage( null, message );
         }

         return ( int )MsiExecResult.Ok;
      }

      private int HandleProgressMessage( string message )
      {
         ProgressMessageType messageType = ProgressMessageType.None;
         long? field2 = null;
         long? field3 = null;
         long? field4 = null;

         if( MsiHelper.TryParseProgressMessage( message, out messageType, out field2, out field3, out field4 ) )
         {
            switch( messageType )
            {
               case ProgressMessageType.Reset:
                  // Reset our progression system, this is what we've got:
                  // Parameter 2: Total number of ticks that will make up the entire progressbar
                  // Parameter 3: Forward or backward progress movement
                  m_progressMaxValue = field2.Value;
                  // Field 3 equal to 0 means forward from 0; any other value means backward from
                  // the maximum.
                  m_isProgressIncrementing = ( field3.Value == 0 );
                  m_currentProgression = m_isProgressIncrementing ? 0 : m_progressMaxValue;

                  // Reported before m_isScriptInProgress is updated, so the bar of a finished
                  // script phase ends at 100 before the new one starts.
                  this.ReportProgress( m_isScriptInProgress ? 100 : this.GetCurrentProgressPct() );

                  m_isScriptInProgress = ( field4.Value == 1 );

                  break;

               case ProgressMessageType.ActionInfo:
                  m_isActionDataEnabled = ( field3.Value == 1 );
                  if( m_isActionDataEnabled == true )
                     m_incrementStep = field2.Value;

                  break;

               case ProgressMessageType.ProgressReport:
                  if( m_progressMaxValue > 0 )
                  {
                     // Moves by the tick count in the message, in the current direction, only
                     // while a bar exists.
                     m_currentProgression = m_isProgressIncrementing ?
                        m_currentProgression += field2.Value :
                        m_currentProgression -= field2.Value;

                     this.ReportProgress( this.GetCurrentProgressPct() );
                  }

                  break;

               case ProgressMessageType.ProgressAddition:
                  // Example: a max of 100 with an addition of 50 gives 150. The total is kept at 0
                  // or above.
                  m_progressMaxValue = Math.Max( 0, m_progressMaxValue + field2.Value );

                  this.ReportProgress( this.GetCurrentProgressPct() );
                  break;
            }
         }

         // A user cancel reaches the installer through this return value on progress messages.
         return ( this.IsCancelled == true ) ? ( int )DialogResult.Cancel : ( int )MsiExecResult.Ok;
      }

      private int HandleCommonDataMessage( string message )
      {
         CommonDataMessageType messageType = CommonDataMessageType.None;
         string field2 = null;
         string field3 = null;

         if( MsiHelper.TryParseCommonDataMessage( message, out messageType, out field2, out field3 ) )
         {
            switch( messageType )
            {
               case CommonDataMessageType.CancelShow:
                  // The installer's CancelShow field set to "1" allows cancelling, and any other
                  // value disallows it.
                  this.ChangeCanCancel( field2 == "1" );

                  break;
            }
         }

         return ( int )MsiExecResult.Ok;
      }

      /// <summary>
      /// Example: 250 of 1000 ticks gives 25. When counting down, the bar starts at 100 and falls.
      /// </summary>
      private int GetCurrentProgressPct()
      {
         if( m_progressMaxValue == 0 )
            // Prevent DivideByZeroException
            return 0;
         else
            // 100% is the max value
            return Math.Min( 100, ( int )( m_currentProgression * 100 / m_progressMaxValue ) );
      }

      #endregion

      #endregion
   }
}
