/*
 * Checks exception messages, validation of the two install locations, and that options saved to
 * the registry are read back by a new context.
 */
using System.ComponentModel;
using Xunit;

namespace Xceed.Installer.Common.Tests
{
  public class InstallerContextTests
  {
    [Fact]
    public void WindowsInstallerExceptionMessageGivesDescriptionAndHexCode()
    {
      Assert.Equal( "User cancel installation. (0x642)", new WindowsInstallerException( MsiErrors.UserExit ).Message );
      // A code with no known description still gets the hex suffix: 1 is shown as 0x1.
      Assert.Equal( "Unknown error code. (0x1)", new WindowsInstallerException( ( MsiErrors )1 ).Message );
      Assert.Equal( "Operation cancelled by user.", new UserCancelledException().Message );
    }

    [Fact]
    public void ValidationRequiresBothInstallLocations()
    {
      var context = new Installer().Context();
      Assert.False( context.HasFieldsInError );

      context.RootInstallLocation = string.Empty;
      // An empty string and a null both count as a missing location.
      context.RootSamplesInstallLocation = null;

      Assert.True( context.HasFieldsInError );
      Assert.Equal( "Validation failure occurred", ( ( IDataErrorInfo )context ).Error );
      Assert.Equal( "Please specify an installation directory before continuing", context[ "RootInstallLocation" ] );
      Assert.Equal( "Please specify an installation directory for the samples before continuing", context[ "RootSamplesInstallLocation" ] );
    }

    [Fact]
    public void LastOptionsComeBackFromTheRegistry()
    {
      var installer = new Installer();
      var context = installer.Context();
      context.ShouldIntegrateInVS2010 = false;
      context.ShouldInstallDesktopShortcut = false;
      context.SaveLastInstallDirectoriesToRegistry();

      var next = installer.Context();
      // Another value is set first, so the assertion proves the registry read overwrote it.
      next.RootInstallLocation = "elsewhere";
      next.ReadLastOptionsFromRegistry();

      Assert.Equal( installer.InstallFolder, next.RootInstallLocation );
      Assert.Equal( installer.SamplesFolder, next.RootSamplesInstallLocation );
      Assert.False( next.ShouldIntegrateInVS2010 );
      Assert.False( next.ShouldInstallDesktopShortcut );
    }
  }
}
