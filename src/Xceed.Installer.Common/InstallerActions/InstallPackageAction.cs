/*
 * Installs a Windows Installer package, first downloading it to the configured package file when
 * the configuration asks for a web download. ExecuteAsyncCore either starts an asynchronous
 * WebClient read or installs at once. The read's completion handler streams the response to disk
 * while reporting progress and honouring pause and cancel, then calls InstallPackage from that
 * same callback. InstallPackage silences the installer's own UI, routes its messages to the base
 * class callback, runs MsiInstallProduct with a property string built from the configuration, and
 * maps the result code onto CompleteExecution. Outcomes, including failures and cancellation, are
 * reported through CompleteExecution rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xceed.Installer.Common.Properties;
using System.Reflection;

namespace Xceed.Installer.Common
{
   /// <summary>
   /// Adds the download step and the MsiInstallProduct call to the message and progress handling
   /// inherited from MsiInstallActionBase.
   /// </summary>
   [Serializable]
   public class InstallPackageAction : MsiInstallActionBase
   {
      #region Constructors

      public InstallPackageAction( PackageConfiguration packageConfiguration )
         : base( packageConfiguration )
      {
      }

      #endregion

      #region Methods
      /// <summary>
      /// When downloading, this returns as soon as OpenReadAsync has been started, and installation
      /// continues later from WebClient_OpenReadCompleted.
      /// </summary>
      protected override void ExecuteAsyncCore()
      {
         if( this.PackageConfiguration.DownloadFromTheWeb == true )
            this.DownloadPackage();
         else
            this.InstallPackage();
      }

      #endregion

      #region Event handlers

      /// <summary>
      /// Raised when OpenReadAsync finishes. Reading e.Result rethrows any error from the request,
      /// and the catch below handles it.
      /// </summary>
      private void WebClient_OpenReadCompleted( object sender, OpenReadCompletedEventArgs e )
      {
         WebClient webClient = ( WebClient )sender;

         // Set on every path that leaves a partial or unwanted package file, so that finally
         // deletes the file.
         bool errorOccurred = false;

         try
         {
            using( Stream responseStream = e.Result )
            using( FileStream downloadedFile = new FileStream( this.PackageConfiguration.PackageFilename, FileMode.Create, FileAccess.Write ) )
            {
               // Without a Content-Length header (a chunked response), the size is unknown.
               long totalDownloadSize = long.Parse( webClient.ResponseHeaders[ "Content-Length" ] ?? "0" );
               long totalDataDownloaded = 0;

               // Copies the response in 8 KB chunks. For each chunk, progress is reported before
               // the chunk is written to the file.
               int bufferSize = 8192;
               byte[] buffer = new byte[ bufferSize ];
               int byteReadCount = 0;

               while( ( byteReadCount = responseStream.Read( buffer, 0, buffer.Length ) ) > 0 )
               {
                  // We can't do anything while the user asks us to pause.
                  while( this.IsPaused )
                  {
                     // To avoid using time slice.
                     Thread.Sleep( 100 );
                  }

                  // We've been asked to cancel.
                  if( this.IsCancelled )
                  {
                     // Cancel is checked once per chunk, after any pause ends. The using blocks
                     // close the file on return, and finally then deletes it.
                     errorOccurred = true;
                     this.CompleteExecution( new UserCancelledException(), false );

                     return;
                  }

                  totalDataDownloaded += byteReadCount;

                  // Example: 4,096,000 of 8,192,000 bytes gives 50. Without Content-Length the
                  // total stays 0 and the reported percentage stays 0. The product is computed in
                  // long.
                  int downloadPercentage = ( totalDownloadSize <= 0 ) ? 0 : ( int )( totalDataDownloaded * 100 / totalDownloadSize );

                  this.ReportProgress( downloadPercentage );
                  this.ReportProgressMessage( string.Format( Resources.ProgressMessageDownloadingHeader,
                     totalDataDownloaded.ToString( "##,#" ), totalDownloadSize.ToString( "##,#" ) ), string.Empty );

                  downloadedFile.Write( buffer, 0, byteReadCount );
               }
            }

            // Runs only after both using blocks have closed the file, so MsiInstallProduct reads
            // the complete package. It runs on the thread that raised the completion event.
            this.InstallPackage();
         }
         catch( Exception ex )
         {
            // Catches request, parse and file errors. InstallPackage reports its own errors.
            errorOccurred = true;
            this.CompleteExecution( ex, false );
         }
         finally
         {
            // Delete the corrupt package file if it exists.
            if( ( errorOccurred == true ) &&
                ( File.Exists( this.PackageConfiguration.PackageFilename ) ) )
            {
               // A failed delete is swallowed, so the error already passed to CompleteExecution
               // remains the only outcome.
               try
               {
                  File.Delete( this.PackageConfiguration.PackageFilename );
               }
               catch
               {
               }
            }

            // Runs on every exit, detaching this handler and disposing the client.
            this.ReleaseWebClient( webClient );
         }
      }

      #endregion

      #region Private methods

      /// <summary>
      /// The completion handler is attached before the client is returned, so no completion event
      /// can be missed.
      /// </summary>
      private WebClient CreateWebClient()
      {
         WebClient webClient = new WebClient();
         webClient.OpenReadCompleted += new OpenReadCompletedEventHandler( WebClient_OpenReadCompleted );

         return webClient;
      }

      /// <summary>
      /// Null is accepted because DownloadPackage may fail before the client exists.
      /// </summary>
      private void ReleaseWebClient( WebClient webClient )
      {
         if( webClient == null )
            return;

         webClient.OpenReadCompleted -= WebClient_OpenReadCompleted;
         webClient.Dispose();
         webClient = null;
      }

      private void DownloadPackage()
      {
         WebClient webClient = null;

         try
         {
            this.ReportProgress( 0 );
            this.ReportProgressMessage( Resources.ProgressMessagePreparingToDownload, string.Empty );

            // We must create the WebClient in the same thread we will call OpenReadAsync in.
            webClient = this.CreateWebClient();
            // Returns immediately, and the response is handled in WebClient_OpenReadCompleted. A
            // malformed PackageWebLocation makes the Uri constructor throw into the catch below.
            webClient.OpenReadAsync( new Uri( this.PackageConfiguration.PackageWebLocation ) );
         }
         catch( Exception ex )
         {
            // Only a failure to start the download gets here. The client is released here, because
            // otherwise only the completion handler releases it.
            this.CompleteExecution( ex, false );
            this.ReleaseWebClient( webClient );
         }
      }

      /// <summary>
      /// Example: C:\My "App" becomes C:\My ""App"", so the value cannot end the surrounding quotes
      /// early. Null stays null, which string.Format renders as nothing.
      /// </summary>
      private static string EscapePropertyValue( string value )
      {
         if( value == null )
            return null;

         // A double quote inside a quoted property value is written as two double quotes.
         return value.Replace( "\"", "\"\"" );
      }

      private void InstallPackage()
      {
         try
         {
            this.ReportProgress( 0 );
            this.ReportProgressMessage( Resources.ProgressMessagePreparingToInstall, string.Empty );

            // Avoid MSI pop-ups.
            IntPtr ignored = IntPtr.Zero;
            // Hides the installer's built-in dialogs, so that user-facing prompts go through the
            // external handler registered next.
            MsiImports.MsiSetInternalUI( MsiInstallUILevel.None | MsiInstallUILevel.SourceResOnly, ref ignored );

            // This allows us to be in charge of progress report, error handling and more.
            this.InstallUIHandler = this.InstallUiHandlerCallback;
            // Storing the delegate in InstallUIHandler keeps it reachable for as long as this
            // action lives, while native code holds the callback.
            MsiImports.MsiSetExternalUI( this.InstallUIHandler, MsiInstallLogMode.ExternalUI, IntPtr.Zero );
            MsiErrors error;

            // None and MajorUpgrade run a full install that receives the target folders. Any other
            // upgrade type reinstalls the already installed product from the new package.
            if( ( this.PackageConfiguration.UpgradeType == UpgradeType.None ) ||
                ( this.PackageConfiguration.UpgradeType == UpgradeType.MajorUpgrade ) )
            {
               // Both paths are quoted and escaped, and the two options become 1 or 0.
               // REBOOT=ReallySuppress stops the installer from restarting on its own; a needed
               // restart comes back as a result code instead.
               string actionProperties =
                  string.Format( "INSTALLDIR=\"{0}\" SAMPLESINSTALLDIR=\"{1}\" VS_INTEGRATION_VS2010={2} DESKTOP_INTEGRATION={3} REBOOT=ReallySuppress",
                                 EscapePropertyValue( this.PackageConfiguration.InstallLocation ),
                                 EscapePropertyValue( this.PackageConfiguration.SamplesInstallLocation ),
                                 this.PackageConfiguration.ShouldIntegrateInVS2010 ? "1" : "0",
                                 this.PackageConfiguration.ShouldInstallDesktopShortcut ? "1" : "0" );

               error = MsiImports.MsiInstallProduct( this.PackageConfiguration.PackageFilename,
                                                actionProperties );
            }
            else
            {
               // Repair the package with the new msi.
               string actionProperties =
                  string.Format( "REINSTALL=ALL REINSTALLMODE=vomus REBOOT=ReallySuppress VS_INTEGRATION_VS2010={0} DESKTOP_INTEGRATION={1}",
                                 this.PackageConfiguration.ShouldIntegrateInVS2010 ? "1" : "0",
                                 this.PackageConfiguration.ShouldInstallDesktopShortcut ? "1" : "0" );

               // Copying the cached package is best effort. Any failure is ignored, including a
               // missing property or an existing target file, since File.Copy is called without
               // overwrite.
               try
               {
                  // Copy the cached msi under its original name next to the application, to avoid warning messages.
                  string oldMsiName = null;
                  if( MsiHelper.TryGetPropertyValue( this.PackageConfiguration.ProductCode, "PackageName", out oldMsiName ) )
                  {
                     string oldMsiNameAndLocation = null;
                     if( MsiHelper.TryGetPropertyValue( this.PackageConfiguration.ProductCode, "LocalPackage", out oldMsiNameAndLocation ) )
                     {
                        // The copy goes to the folder of the entry assembly, using the package
                        // name recorded for the installed product.
                        string oldMsiDirectory = Path.GetDirectoryName( new Uri( Assembly.GetEntryAssembly().CodeBase ).LocalPath );
                        File.Copy( oldMsiNameAndLocation, Path.Combine( oldMsiDirectory, oldMsiName ) );
                     }
                  }
               }
               catch( Exception )
               {
                  //ignore the error. This is not needed to install the new version.
               }


               error = MsiImports.MsiInstallProduct( this.PackageConfiguration.PackageFilename,
                                                actionProperties );
            }

            // Only SuccessRebootRequired passes true as the second argument. UserExit becomes a
            // UserCancelledException, and any code without a case is wrapped in a
            // WindowsInstallerException.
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
         catch( Exception ex )
         {
            this.CompleteExecution( ex, false );
         }
         finally
         {
            try
            {
               // Unregisters the external handler on every exit, so later installer calls in this
               // process no longer reach this action. Errors here are ignored.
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
