using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

// The stand-in for msi.dll keeps one UI handler per process, as Windows Installer does.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Xceed.Installer.Common.Tests
{
  // A temporary folder holding the stand-in's installed products, the packages that a test
  // writes and the folders it installs into.
  internal sealed class Installer
  {
    /// <summary>
    /// Runs once, before the first instance, so every context in the process sees these settings.
    /// </summary>
    static Installer()
    {
      // Mono keeps HKLM in this folder, read once per process.
      Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", NewFolder() );
      // Every InstallerContext holds a pool thread for its Internet connectivity checker.
      ThreadPool.SetMinThreads( 64, 64 );
    }

    public Installer()
    {
      // This is a process-wide variable, so the most recently created Installer decides where
      // state goes.
      Environment.SetEnvironmentVariable( "XCEED_MSI_STATE", Path.Combine( this.Folder, "state" ) );
      this.InstallFolder = Path.Combine( this.Folder, "install" );
      // The folder name contains a space and quotes, so any path or command built from it must
      // keep them intact.
      this.SamplesFolder = Path.Combine( this.Folder, "samples \"quoted\"" );
    }

    /// <summary>
    /// Field initializers run before the constructor body, so Folder is already set when the
    /// constructor uses it.
    /// </summary>
    public readonly string Folder = NewFolder();
    public string InstallFolder;
    public string SamplesFolder;

    public static string NewFolder()
    {
      string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
      Directory.CreateDirectory( folder );
      return folder;
    }

    public static string NewCode()
    {
      return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
    }

    // Writes a stand-in package (its name's folder holds it and its payload files, each
    // holding its own name), and its package definition data file.
    public PackageDefinition Package( string name, string productCode, string upgradeCode, string version, params string[] files )
    {
      string folder = Path.Combine( this.Folder, name );
      Directory.CreateDirectory( folder );
      var lines = new List<string> { "ProductCode=" + productCode, "UpgradeCode=" + upgradeCode, "PackageCode=" + NewCode(), "ProductVersion=" + version };
      foreach( string file in files )
      {
        // The path is the text after the first '='. For example, "File=a.txt" gives "a.txt".
        // Without '=', IndexOf returns -1 and the whole string is the path.
        string path = file.Substring( file.IndexOf( '=' ) + 1 );
        Directory.CreateDirectory( Path.GetDirectoryName( Path.Combine( folder, path ) ) );
        File.WriteAllText( Path.Combine( folder, path ), path );
        lines.Add( file );
      }
      File.WriteAllLines( Path.Combine( folder, name + ".msi" ), lines.ToArray() );

      var data = new PackageDefinitionData
      {
        ProductName = name,
        ProductVersion = version,
        ProductVersionComplete = version,
        PackageCode = lines[ 2 ].Substring( "PackageCode=".Length ),
        ProductCode = productCode,
        UpgradeCode = upgradeCode,
        PackageFilename = Path.Combine( folder, name + ".msi" ),
        ApplicationsToLaunch = new List<ApplicationToLaunchDefinition> { new ApplicationToLaunchDefinition { DisplayName = name, Command = "bin/" + name + ".exe" } },
      };
      string dataFilename = Path.Combine( folder, name + ".xml" );
      using( FileStream stream = File.Create( dataFilename ) )
        new XmlSerializer( typeof( PackageDefinitionData ) ).Serialize( stream, data );

      return new PackageDefinition { ProductDescription = name, DefaultInstallAction = InstallAction.Install, PackageDefinitionDataFilename = dataFilename };
    }

    // An InstallerContext that has configured the packages, with this installer's folders.
    public InstallerContext Context( params PackageDefinition[] packages )
    {
      var data = new InstallerDefinitionData { PackageName = "Tests " + Path.GetFileName( this.Folder ) };
      foreach( PackageDefinition package in packages )
        data.PackageDefinitions.Add( package );

      // The context's operations run on the thread pool, as in a caller without a synchronization
      // context; xunit's own would wait for the connectivity checker, which never completes.
      SynchronizationContext.SetSynchronizationContext( null );
      var context = new InstallerContext( data );
      context.ConfigurePackages();
      context.RootInstallLocation = this.InstallFolder;
      context.RootSamplesInstallLocation = this.SamplesFolder;
      return context;
    }

    // Prepares (unless the test did) and starts the context's actions; the event is set on ExecuteCompleted.
    public static ManualResetEventSlim Start( InstallerContext context )
    {
      var completed = new ManualResetEventSlim();
      // The handler is subscribed before ExecuteAsync, so an early completion still sets the
      // event.
      context.ExecuteCompleted += ( sender, e ) => completed.Set();
      // Actions that were already prepared are kept, so handlers a test attached to them stay in
      // place.
      if( context.InstallerActions.Count == 0 )
        context.PrepareInstallerActions();
      context.ExecuteAsync();
      return completed;
    }

    public static void Run( InstallerContext context )
    {
      using( ManualResetEventSlim completed = Start( context ) )
        Assert.True( completed.Wait( 60000 ), "ExecuteCompleted was not raised." );
      // An action clears the process's UI handler after it reports its completion: let it do so
      // before the test's next run sets its own.
      Thread.Sleep( 100 );
    }

    // A regular file in the way of a folder: no one, root included, can write below it.
    public string Blocker()
    {
      string blocker = Path.Combine( this.Folder, "blocker" );
      File.WriteAllText( blocker, string.Empty );
      return blocker;
    }

    // Progress and messages are posted to the thread pool: waits for them to arrive.
    public static void Eventually( Func<bool> condition )
    {
      // Checks up to 100 times, 50 ms apart (about 5 seconds), then asserts on one last check.
      for( int i = 0; i < 100 && !condition(); i++ )
        Thread.Sleep( 50 );
      Assert.True( condition() );
    }

    // The stand-in's record of an installed product.
    public string[] Record( string productCode )
    {
      return File.ReadAllLines( Path.Combine( this.Folder, "state", productCode + ".record" ) );
    }
  }
}
