/*
 * Checks how the context asks the user through MessageReported when a step fails, and how each
 * answer steers the run: Cancel and Abort stop it, Retry repeats the step, and Ignore goes on but
 * requires a reboot. It also checks that CancelAsync stops the current action and skips later
 * ones, and that PauseAsync freezes progress until ResumeAsync. Failures come from a regular file
 * standing where a folder must be created, or from an installed file held open. The handler picks
 * the answer by setting e.Result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Xceed.Installer.Common.Tests
{
  public class MessageTests
  {
    [Fact]
    public void UnwritableFolderAsksToRetryOrCancel()
    {
      var installer = new Installer();
      string blocker = installer.Blocker();
      // Putting the samples folder below a regular file makes creating it fail, which raises the
      // message.
      installer.SamplesFolder = Path.Combine( blocker, "samples" );
      PackageDefinition package = installer.Package( "Blocked", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=a.txt", "SampleFile=s.txt" );
      var messages = new List<MessageReportedEventArgs>();

      var cancelled = installer.Context( package );
      cancelled.MessageReported += ( sender, e ) => { messages.Add( e ); e.Result = DialogResult.Cancel; };
      Installer.Run( cancelled );

      Assert.True( cancelled.InstallerActions[ 0 ].UserCancelled );
      Assert.Equal( "Error", messages.Single().Caption );
      Assert.Equal( MessageBoxButtons.RetryCancel, messages[ 0 ].MessageBoxButtons );
      Assert.Contains( installer.SamplesFolder, messages[ 0 ].Message );
      // Cancelling at the samples step also leaves the main payload file uninstalled.
      Assert.False( File.Exists( Path.Combine( installer.InstallFolder, "a.txt" ) ) );

      var retried = installer.Context( package );
      // The blocker is deleted before answering Retry, so the repeated step succeeds.
      retried.MessageReported += ( sender, e ) => { File.Delete( blocker ); e.Result = DialogResult.Retry; };
      Installer.Run( retried );

      Assert.False( retried.HasExecutionErrors );
      Assert.True( File.Exists( Path.Combine( installer.SamplesFolder, "s.txt" ) ) );
    }

    [Fact]
    public void FileInUseAsksToAbortRetryOrIgnore()
    {
      var installer = new Installer();
      string productCode = Installer.NewCode(), upgradeCode = Installer.NewCode();
      Installer.Run( installer.Context( installer.Package( "Used", productCode, upgradeCode, "1.0.0.0", "File=a.txt" ) ) );
      PackageDefinition minorUpgrade = installer.Package( "Used", productCode, upgradeCode, "1.1.0.0", "File=a.txt" );
      var messages = new List<MessageReportedEventArgs>();

      // Opening a.txt with FileShare.ReadWrite keeps it in use by this process for both runs.
      using( File.Open( Path.Combine( installer.InstallFolder, "a.txt" ), FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
      {
        var aborted = installer.Context( minorUpgrade );
        aborted.MessageReported += ( sender, e ) => { messages.Add( e ); e.Result = DialogResult.Abort; };
        Installer.Run( aborted );
        Assert.True( aborted.InstallerActions[ 0 ].UserCancelled );

        var ignored = installer.Context( minorUpgrade );
        ignored.MessageReported += ( sender, e ) => { messages.Add( e ); e.Result = DialogResult.Ignore; };
        Installer.Run( ignored );
        Assert.Null( ignored.InstallerActions[ 0 ].ExecutionError );
        Assert.True( ignored.RebootRequired );
      }

      // There is one message per run: the aborted run and the ignored run.
      Assert.Equal( 2, messages.Count );
      Assert.Equal( "Files In Use", messages[ 0 ].Caption );
      Assert.Equal( MessageBoxButtons.AbortRetryIgnore, messages[ 0 ].MessageBoxButtons );
      string[] lines = messages[ 0 ].Message.Split( new[] { Environment.NewLine }, StringSplitOptions.None );
      // The second line starts with " - " and ends with the id, in parentheses, of the process
      // holding the file, here this test process.
      Assert.Equal( " - ", lines[ 1 ].Substring( 0, 3 ) );
      Assert.EndsWith( "(" + Process.GetCurrentProcess().Id + ")", lines[ 1 ] );
    }

    [Fact]
    public void CancelStopsTheRunningActionAndSkipsTheNext()
    {
      var installer = new Installer();
      string blocker = installer.Blocker();
      // An install folder below the blocker makes the first action fail and ask.
      installer.InstallFolder = Path.Combine( blocker, "install" );
      string firstCode = Installer.NewCode();
      var context = installer.Context(
        installer.Package( "First", firstCode, Installer.NewCode(), "1.0.0.0", "File=a.txt" ),
        installer.Package( "Second", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=b.txt" ) );
      // The handler cancels, then answers Retry with the blocker gone. This shows that the
      // cancellation wins over the retry.
      context.MessageReported += ( sender, e ) => { context.CancelAsync(); File.Delete( blocker ); e.Result = DialogResult.Retry; };

      Installer.Run( context );

      Assert.IsType<UserCancelledException>( context.ExecutionError );
      Assert.True( context.InstallerActions[ 0 ].UserCancelled );
      Assert.False( File.Exists( Path.Combine( installer.InstallFolder, "a.txt" ) ) );
      // A fresh context detects the state again, showing that the first product was not left
      // installed.
      Assert.Equal( InstallState.NotInstalled, installer.Context( context.InstallConfigurationData.PackageDefinitions[ 0 ] ).PackageConfigurations[ 0 ].State );
      // The second action still reaches Completed, but only as cancelled, without installing
      // b.txt.
      Assert.Equal( ExecutionState.Completed, context.InstallerActions[ 1 ].ExecutionState );
      Assert.True( context.InstallerActions[ 1 ].UserCancelled );
      Assert.False( File.Exists( Path.Combine( installer.InstallFolder, "b.txt" ) ) );
    }

    [Fact]
    public void PauseHoldsTheInstallerUntilResume()
    {
      var installer = new Installer();
      string blocker = installer.Blocker();
      installer.SamplesFolder = Path.Combine( blocker, "samples" );
      var context = installer.Context( installer.Package( "Paused", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=a.txt", "SampleFile=s.txt" ) );
      var paused = new ManualResetEventSlim();
      // Pausing before answering Retry makes the retried step wait on the pause.
      context.MessageReported += ( sender, e ) => { context.PauseAsync(); File.Delete( blocker ); e.Result = DialogResult.Retry; paused.Set(); };

      using( ManualResetEventSlim completed = Installer.Start( context ) )
      {
        Assert.True( paused.Wait( 60000 ) );
        // The progress posted before the pause may wait for a pool thread (Mono adds them slowly): let it arrive.
        var posted = new ManualResetEventSlim();
        // A queued work item runs only once a pool thread is free, so earlier posts have had their
        // turn. The sleeps then give them time to land.
        ThreadPool.QueueUserWorkItem( state => posted.Set() );
        Assert.True( posted.Wait( 60000 ) );
        Thread.Sleep( 500 );
        int progress = context.InstallerActions[ 0 ].ProgressPercentage;
        Thread.Sleep( 500 );

        // Two reads taken 500 ms apart must match and stay below 100 while the run is paused.
        Assert.InRange( progress, 0, 99 );
        Assert.Equal( progress, context.InstallerActions[ 0 ].ProgressPercentage );
        Assert.Equal( ExecutionState.Executing, context.ExecutionState );
        Assert.False( completed.IsSet );

        context.ResumeAsync();
        Assert.True( completed.Wait( 60000 ) );
      }

      Assert.False( context.HasExecutionErrors );
      // Progress arrives through the pool, so the test waits for 100 instead of reading it at
      // once.
      Installer.Eventually( () => context.InstallerActions[ 0 ].ProgressPercentage == 100 );
    }
  }
}
