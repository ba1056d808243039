/*
 * Signature for handlers that get the sender and InstallerActionBaseAsyncCompletedEventArgs when
 * an asynchronous action ends.
 */
namespace Xceed.Installer.Common
{
  public delegate void InstallerActionBaseAsyncCompletedEventHandler( object sender, InstallerActionBaseAsyncCompletedEventArgs e );
}
