/*
 * Drives an install or removal from the command line. It loads an installer definition into an
 * InstallerContext, applies any folder overrides, and prints each package's state. It stops early
 * on field errors or when there is nothing to do. Otherwise it wires progress, message and Ctrl+C
 * handlers, runs the context asynchronously and blocks until completion. Exit codes are 2 for
 * usage, 1 for errors and 0 otherwise.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xceed.Installer.Common;

namespace Xceed.Installer.Example
{
  // Does the part of an installer program that calls Xceed.Installer.Common:
  //   InstallerExample.exe Installer.xml [install|remove] [installFolder [samplesFolder]]
  internal static class Program
  {
    private static int Main( string[] args )
    {
      if( args.Length == 0 )
      {
        Console.Error.WriteLine( "usage: InstallerExample.exe Installer.xml [install|remove] [installFolder [samplesFolder]]" );
        return 2;
      }

      // Any second argument other than exactly "remove", "install" included, keeps the actions set
      // by ResetToDefaults.
      bool remove = ( args.Length > 1 ) && ( args[ 1 ] == "remove" );
      string installFolder = ( args.Length > 2 ) ? FullPath( args[ 2 ] ) : null;
      string samplesFolder = ( args.Length > 3 ) ? FullPath( args[ 3 ] ) : null;

      // The file names in the definition are relative to its folder.
      string definitionFilename = Path.GetFullPath( args[ 0 ] );
      // Relative names in the definition then resolve against its folder; the override folders
      // were already made absolute, so this change does not move them.
      Directory.SetCurrentDirectory( Path.GetDirectoryName( definitionFilename ) );
      InstallerDefinitionData data;
      using( FileStream file = File.OpenRead( definitionFilename ) )
        data = ( InstallerDefinitionData )new XmlSerializer( typeof( InstallerDefinitionData ) ).Deserialize( file );

      InstallerContext context = new InstallerContext( data );
      context.ResetToDefaults();
      if( installFolder != null )
        context.RootInstallLocation = installFolder;
      if( samplesFolder != null )
        context.RootSamplesInstallLocation = samplesFolder;

      foreach( PackageConfiguration package in context.PackageConfigurations )
      {
        if( remove )
          package.Action = ( package.State == InstallState.Installed ) ? InstallAction.Remove : InstallAction.None;

        Console.WriteLine( "{0} {1}: {2}, upgrade {3} {4}, action {5}", package.ProductName, package.ProductVersion,
          package.State, package.UpgradeType, package.VersionToUpgrade, package.Action );
      }
      foreach( string notice in context.Notices )
        Console.WriteLine( "Notice: " + notice );

      if( context.HasFieldsInError )
      {
        Console.WriteLine( ( ( IDataErrorInfo )context ).Error );
        return 1;
      }
      if( !context.HasActions )
      {
        Console.WriteLine( "Nothing to do." );
        return 0;
      }

      context.PrepareInstallerActions();
      foreach( InstallerActionBase action in context.InstallerActions )
      {
        // Each handler captures its own copy, so it reports the product and messages of its own
        // action.
        InstallerActionBase current = action;
        current.ProgressChanged += ( sender, e ) =>
          Console.WriteLine( "{0}: {1}% {2} {3}", current.ProductName, e.ProgressPercentage, current.ProgressMessage, current.ProgressMessageDetail );
      }
      context.MessageReported += ( sender, e ) =>
      {
        Console.WriteLine( "[{0}] {1} ({2})", e.Caption, e.Message, e.MessageBoxButtons );
        string answer = Console.ReadLine();
        DialogResult result;
        // An answer that parses case-insensitively as a DialogResult, such as "yes" giving
        // DialogResult.Yes, is used; end of input or unknown text gives Cancel.
        e.Result = ( answer != null ) && Enum.TryParse( answer.Trim(), true, out result ) ? result : DialogResult.Cancel;
      };
      Console.CancelKeyPress += ( sender, e ) =>
      {
        // This keeps the process from terminating on Ctrl+C and asks the run to cancel instead.
        e.Cancel = true;
        context.CancelAsync();
      };

      ManualResetEvent completed = new ManualResetEvent( false );
      // The handler is attached before ExecuteAsync, so an early completion still sets the event
      // that WaitOne blocks on.
      context.ExecuteCompleted += ( sender, e ) => completed.Set();
      context.ExecuteAsync();
      completed.WaitOne();

      foreach( InstallerActionBase action in context.InstallerActions )
        Console.WriteLine( "{0}: {1}", action.ProductName, action.HasExecutionError ? action.ExecutionError.Message : "completed" );
      Console.WriteLine( context.ExecutionError != null ? context.ExecutionError.Message : "completed" );
      Console.WriteLine( "Reboot required: " + context.RebootRequired );

      // The follow-up steps run only when no action reported an execution error.
      if( !context.HasExecutionErrors )
      {
        context.SaveLastInstallDirectoriesToRegistry();
        context.PrepareApplicationsToLaunchList();
        foreach( ApplicationToLaunchDefinition application in context.ApplicationsToLaunch )
          Console.WriteLine( "Application: {0}: {1}", application.DisplayName, application.GetNormalizedInstallationLocation() + application.Command );
        Console.WriteLine( "Log: {0} ({1} bytes compressed)", context.InstallationLogFilename, context.GetCompressedLogFile().Length );
      }

      return context.HasExecutionErrors ? 1 : 0;
    }

    private static string FullPath( string path )
    {
      // An empty argument is returned as is because Path.GetFullPath rejects empty strings; being
      // non-null, it still overrides the location.
      return ( path.Length == 0 ) ? path : Path.GetFullPath( path );
    }
  }
}
