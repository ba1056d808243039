/*
 * Uninstalls the package's product through Windows Installer with the installer's own dialogs
 * turned off, routing its messages to InstallUiHandlerCallback instead. Each outcome, thrown
 * exceptions included, is reported through CompleteExecution, and the external handler is
 * unregistered afterwards whatever happened.
 */
using System;

namespace Xceed.Installer.Common
{
  [Serializable()]
  public class RemovePackageAction : MsiInstallActionBase
  {
    public RemovePackageAction( PackageConfiguration packageConfiguration )
      : base( packageConfiguration )
    {
    }

    #region Protected Methods
    protected override void ExecuteAsyncCore()
    {
      try
      {
        try
        {
          IntPtr parentWindow = IntPtr.Zero;

          MsiImports.MsiSetInternalUI( MsiInstallUILevel.None | MsiInstallUILevel.NoChange, ref parentWindow );
          // Storing the delegate keeps it referenced for as long as msi.dll holds its function
          // pointer.
          this.InstallUIHandler = new MsiImports.MsiInstallUIHandler( InstallUiHandlerCallback );
          MsiImports.MsiSetExternalUI( this.InstallUIHandler, MsiInstallLogMode.ExternalUI, IntPtr.Zero );

          // REBOOT=ReallySuppress keeps the installer from restarting the machine, so a needed
          // restart comes back as SuccessRebootRequired.
          MsiErrors error = MsiImports.MsiConfigureProductEx( this.PackageConfiguration.ProductCode, 0, MsiInstallState.Absent, "REBOOT=ReallySuppress" );

          switch( error )
          {
            case MsiErrors.Success:
              this.CompleteExecution( null, false );
              break;

            case MsiErrors.SuccessRebootInitiated:
              this.CompleteExecution( null, false );
              break;

            case MsiErrors.SuccessRebootRequired:
              this.CompleteExecution( null, true );
              break;

            case MsiErrors.UserExit:
              this.CompleteExecution( new UserCancelledException(), false );
              break;

            default:
              this.CompleteExecution( new WindowsInstallerException( error ), false );
              break;
          }
        }
        catch( Exception e )
        {
          // Also catches failures of the native calls themselves, such as msi.dll failing to load,
          // and reports them the same way.
          this.CompleteExecution( e, false );
        }
      }
      finally
      {
        try
        {
          // Null clears the external handler; any exception here is swallowed so it cannot escape
          // after a result was already reported.
          MsiImports.MsiSetExternalUI( null, 0, IntPtr.Zero );
        }
        catch
        {
        }
      }
    }
    #endregion
  }
}
