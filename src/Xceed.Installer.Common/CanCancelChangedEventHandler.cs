/*
 * Signature for handlers that receive a changed can-cancel flag along with the sender.
 */
namespace Xceed.Installer.Common
{
  public delegate void CanCancelChangedEventHandler( object sender, CanCancelChangedEventArgs e );
}
