/*
 * Checks that a package marked for Web download is fetched over HTTP from a local HttpListener
 * before it is installed, and that a failed fetch leaves no package file behind. Each test first
 * deletes the package file written by Installer.Package. It then points PackageWebLocation at a
 * URL served by Serve, waits until the context reports Internet connectivity, and runs the
 * context. Serve answers requests on a background thread that ends when the listener is disposed
 * at the end of the using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Xceed.Installer.Common.Tests
{
  public class DownloadTests
  {
    [Theory]
    [InlineData( "Web.msi" )]
    // A chunked response has no Content-Length header: the size is unknown.
    [InlineData( "chunked/Web.msi" )]
    public void PackageIsDownloadedThenInstalled( string path )
    {
      var installer = new Installer();
      PackageDefinition package = installer.Package( "Web", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=a.txt" );
      string packageFilename = Path.Combine( installer.Folder, "Web", "Web.msi" );
      // The bytes are kept so they can be served and compared later. Deleting the file makes the
      // download the only way the package can reach the install step.
      byte[] content = File.ReadAllBytes( packageFilename );
      File.Delete( packageFilename );

      using( var server = new HttpListener() )
      {
        package.DownloadFromTheWeb = true;
        package.PackageWebLocation = Serve( server, content ) + path;
        var context = installer.Context( package );
        // Connectivity may only be reported later through PropertyChanged, so the helper waits for
        // it, up to 10 seconds.
        WaitForInternetConnectivity( context );
        Assert.Empty( context.Notices );

        var messages = new List<string>();
        // The actions are prepared here so the handler can be attached to the first action before
        // Run. Installer.Start prepares them only when the list is empty.
        context.PrepareInstallerActions();
        context.InstallerActions[ 0 ].ProgressMessageChanged += ( sender, e ) => { lock( messages ) messages.Add( e.Message ); };
        Installer.Run( context );

        Assert.False( context.HasExecutionErrors );
        // The bytes must match both for the response with a size and for the chunked one.
        Assert.Equal( content, File.ReadAllBytes( packageFilename ) );
        Assert.True( File.Exists( Path.Combine( installer.InstallFolder, "a.txt" ) ) );
        lock( messages )
          Assert.Contains( "Downloading..", messages );
      }
    }

    [Fact]
    public void FailedDownloadLeavesNoPackageFile()
    {
      var installer = new Installer();
      PackageDefinition package = installer.Package( "Lost", Installer.NewCode(), Installer.NewCode(), "1.0.0.0", "File=a.txt" );
      string packageFilename = Path.Combine( installer.Folder, "Lost", "Lost.msi" );
      File.Delete( packageFilename );

      using( var server = new HttpListener() )
      {
        package.DownloadFromTheWeb = true;
        package.PackageWebLocation = Serve( server, new byte[ 0 ] ) + "missing.msi";
        var context = installer.Context( package );
        WaitForInternetConnectivity( context );

        Installer.Run( context );

        Assert.NotNull( context.InstallerActions[ 0 ].ExecutionError );
        Assert.False( File.Exists( packageFilename ) );
      }
    }

    private static void WaitForInternetConnectivity( InstallerContext context )
    {
      var connected = new ManualResetEventSlim();
      context.PropertyChanged += ( sender, e ) => { if( e.PropertyName == "HasInternetConnectivity" && context.HasInternetConnectivity ) connected.Set(); };
      // The property is checked after subscribing, so a change that happened before the handler
      // was attached is still seen. A later change sets the event instead.
      Assert.True( context.HasInternetConnectivity || connected.Wait( 10000 ) );
    }

    // Serves content at /Web.msi (chunked at /chunked/Web.msi) on 127.0.0.1, and 404 elsewhere; returns the server's address.
    private static string Serve( HttpListener server, byte[] content )
    {
      // Port 0 lets the system pick a free loopback port. The probe is stopped so the HttpListener
      // can bind that port.
      var probe = new TcpListener( IPAddress.Loopback, 0 );
      probe.Start();
      string prefix = "http://127.0.0.1:" + ( ( IPEndPoint )probe.LocalEndpoint ).Port + "/";
      probe.Stop();

      server.Prefixes.Add( prefix );
      server.Start();
      new Thread( () =>
      {
        try
        {
          for( ; ; )
          {
            HttpListenerContext request = server.GetContext();
            if( request.Request.Url.AbsolutePath.EndsWith( "/Web.msi" ) )
            {
              if( request.Request.Url.AbsolutePath.StartsWith( "/chunked/" ) )
                request.Response.SendChunked = true;
              else
                request.Response.ContentLength64 = content.Length;
              request.Response.OutputStream.Write( content, 0, content.Length );
            }
            else
              request.Response.StatusCode = 404;
            // Close ends each response. For a 404, the response goes out with no body.
            request.Response.Close();
          }
        }
        catch( Exception )
        {
          // The server was stopped.
        }
      } ) { IsBackground = true }.Start();
      return prefix;
    }
  }
}
