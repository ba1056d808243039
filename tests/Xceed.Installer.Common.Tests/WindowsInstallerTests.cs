/*
 * Runs the installer against the package format written by Installer.Package and checks the
 * results on disk and in the product records. The tests cover a two-package install with its
 * progress, log and applications to launch, and detection of installed, upgradable and newer
 * versions. They also cover removal and two failure paths. Each test builds packages, makes a
 * context from them, optionally changes actions or options, runs it with Installer.Run and then
 * asserts.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Xceed.Installer.Common.Tests
{
  public class WindowsInstallerTests
  {
    [Fact]
    public void InstallCopiesTwoPackagesWithProgressLogAndApplications()
    {
      var installer = new Installer();
      string editorCode = Installer.NewCode();
      var context = installer.Context(
        installer.Package( "Editor", editorCode, Installer.NewCode(), "1.0.0.0", "File=bin/Editor.dll", "SampleFile=Demo/demo.txt" ),
        installer.Package( "Grid", Installer.NewCode(), Installer.NewCode(), "2.0.0.0", "File=bin/Grid.dll" ) );
      // Turning VS2010 integration off is checked below as VS_INTEGRATION_VS2010=0 in the product
      // record.
      context.ShouldIntegrateInVS2010 = false;
      // The actions post their progress to the thread pool, in no set order: keep all of it.
      var progress = new ConcurrentBag<string>();
      context.PrepareInstallerActions();
      foreach( InstallerActionBase action in context.InstallerActions )
      {
        // Each entry is prefixed with the product name, so the two actions' progress can be told
        // apart in the shared bag.
        action.ProgressChanged += ( sender, e ) => progress.Add( action.ProductName + " " + e.ProgressPercentage );
        action.ProgressMessageChanged += ( sender, e ) => progress.Add( action.ProductName + " " + e.Message );
      }

      Installer.Run( context );

      Assert.Null( context.ExecutionError );
      Assert.False( context.HasExecutionErrors );
      // Each payload file holds its own relative path, so its content proves the right file was
      // copied.
      Assert.Equal( "bin/Editor.dll", File.ReadAllText( Path.Combine( installer.InstallFolder, "bin/Editor.dll" ) ) );
      Assert.True( File.Exists( Path.Combine( installer.InstallFolder, "bin/Grid.dll" ) ) );
      Assert.True( File.Exists( Path.Combine( installer.SamplesFolder, "Demo/demo.txt" ) ) );
      Assert.Contains( "VS_INTEGRATION_VS2010=0", installer.Record( editorCode ) );
      Assert.Contains( "DESKTOP_INTEGRATION=1", installer.Record( editorCode ) );
      // The end of the script's creation fills the bar once, then the copy of the files fills it again.
      foreach( string product in new[] { "Editor", "Grid" } )
        Installer.Eventually( () => progress.Count( value => value == product + " 100" ) == 2 && progress.Contains( product + " Copying new files" ) );

      string log = File.ReadAllText( context.InstallationLogFilename );
      Assert.Contains( "InstallFiles. Copying new files", log );
      // GetCompressedLogFile returns the log gzip-compressed. Decompressing it must give exactly
      // the text of the log file.
      using( var unzipped = new StreamReader( new GZipStream( new MemoryStream( context.GetCompressedLogFile() ), CompressionMode.Decompress ) ) )
        Assert.Equal( log, unzipped.ReadToEnd() );

      context.PrepareApplicationsToLaunchList();
      Assert.Equal( new[] { "Editor", "Grid" }, context.ApplicationsToLaunch.Select( application => application.DisplayName ) );
      // The normalized location is the install folder followed by a backslash.
      Assert.Equal( installer.InstallFolder + @"\", context.ApplicationsToLaunch[ 0 ].GetNormalizedInstallationLocation() );
    }

    [Fact]
    public void DetectionFindsInstalledUpgradesAndNewerVersions()
    {
      var installer = new Installer();
      string productCode = Installer.NewCode(), upgradeCode = Installer.NewCode();
      PackageDefinition installed = installer.Package( "V1", productCode, upgradeCode, "1.0.0.0", "File=a.txt" );
      Installer.Run( installer.Context( installed ) );

      // It has the same upgrade code at a higher version but runs side by side, so it is not
      // treated as an upgrade of V1.
      PackageDefinition sideBySide = installer.Package( "SideBySide", Installer.NewCode(), upgradeCode, "2.0.0.0", "File=s.txt" );
      sideBySide.SupportSideBySide = true;
      var context = installer.Context(
        installed,
        installer.Package( "Major", Installer.NewCode(), upgradeCode, "2.0.0.0", "File=a.txt" ),
        installer.Package( "Minor", productCode, upgradeCode, "1.1.0.0", "File=a.txt", "File=b.txt" ),
        installer.Package( "Older", Installer.NewCode(), upgradeCode, "0.5.0.0", "File=a.txt" ),
        sideBySide );
      PackageConfiguration[] packages = context.PackageConfigurations.ToArray();

      Assert.Equal( new[] { InstallState.Installed, InstallState.NotInstalled, InstallState.NotInstalled, InstallState.NewerVersionInstalled, InstallState.NotInstalled },
        packages.Select( package => package.State ).ToArray() );
      Assert.Equal( new[] { UpgradeType.None, UpgradeType.MajorUpgrade, UpgradeType.MinorUpgrade, UpgradeType.None, UpgradeType.None },
        packages.Select( package => package.UpgradeType ).ToArray() );
      Assert.Equal( new[] { InstallAction.None, InstallAction.Install, InstallAction.Install, InstallAction.None, InstallAction.Install },
        packages.Select( package => package.Action ).ToArray() );
      Assert.Equal( new Version( 1, 0, 0, 0 ), packages[ 1 ].VersionToUpgrade );
      Assert.Contains( "Major (2.0.0.0) will be installed. 1.0.0.0 will be upgraded.", context.Notices );

      // The minor upgrade reinstalls the product into the folder it was installed in.
      packages[ 1 ].Action = packages[ 4 ].Action = InstallAction.None;
      // A new root that must stay unused proves the minor upgrade does not use
      // RootInstallLocation.
      context.RootInstallLocation = Path.Combine( installer.Folder, "unused" );
      Installer.Run( context );

      Assert.Null( context.ExecutionError );
      Assert.True( File.Exists( Path.Combine( installer.InstallFolder, "b.txt" ) ) );
      Assert.False( Directory.Exists( Path.Combine( installer.Folder, "unused" ) ) );
      Assert.Contains( "VersionString=1.1.0.0", installer.Record( productCode ) );
    }

    [Fact]
    public void RemoveDeletesTheProductFiles()
    {
      var installer = new Installer();
      PackageDefinition package = installer.Package( "Removed", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=bin/a.dll", "SampleFile=s.txt" );
      Installer.Run( installer.Context( package ) );
      Assert.True( File.Exists( Path.Combine( installer.InstallFolder, "bin/a.dll" ) ) );

      var context = installer.Context( package );
      // Setting the action to Remove makes the context prepare a RemovePackageAction, checked
      // below.
      context.PackageConfigurations[ 0 ].Action = InstallAction.Remove;
      Installer.Run( context );

      Assert.Null( context.ExecutionError );
      Assert.IsType<RemovePackageAction>( context.InstallerActions[ 0 ] );
      Assert.False( File.Exists( Path.Combine( installer.InstallFolder, "bin/a.dll" ) ) );
      Assert.False( File.Exists( Path.Combine( installer.SamplesFolder, "s.txt" ) ) );
      Assert.Equal( InstallState.NotInstalled, installer.Context( package ).PackageConfigurations[ 0 ].State );
    }

    [Fact]
    public void ErrorWhileStartingAnActionEndsTheExecution()
    {
      var installer = new Installer();
      var context = installer.Context( installer.Package( "Started", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=a.txt" ) );
      // As a view that may only be touched from its own thread does when the worker thread changes it.
      context.PropertyChanged += ( sender, e ) => { if( e.PropertyName == "CurrentAction" ) throw new InvalidOperationException( "Cross-thread operation." ); };

      Installer.Run( context );

      // The exception thrown by the PropertyChanged handler becomes the context's ExecutionError,
      // and the execution still completes.
      Assert.Equal( ExecutionState.Completed, context.ExecutionState );
      Assert.IsType<InvalidOperationException>( context.ExecutionError );
    }

    [Fact]
    public void MissingPackageFileEndsWithPackageOpenFailed()
    {
      var installer = new Installer();
      // There are no payload files: only the package file matters here, and it is deleted next.
      PackageDefinition package = installer.Package( "Missing", Installer.NewCode(), Installer.NewCode(), "1.0.0.0" );
      File.Delete( Path.Combine( installer.Folder, "Missing", "Missing.msi" ) );
      var context = installer.Context( package );

      Installer.Run( context );

      Assert.True( context.HasExecutionErrors );
      var error = Assert.IsType<WindowsInstallerException>( context.InstallerActions[ 0 ].ExecutionError );
      Assert.Equal( MsiErrors.PackageOpenFailed, error.ErrorCode );
    }
  }
}
