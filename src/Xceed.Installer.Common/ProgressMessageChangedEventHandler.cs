/*
 * Declares the progress-message event handler signature and the kinds of progress message it may
 * carry.
 */
namespace Xceed.Installer.Common
{
  public delegate void ProgressMessageChangedEventHandler( object sender, ProgressMessageChangedEventArgs e );

  internal enum ProgressMessageType
  {
    None = 0,
    Reset,
    ActionInfo,
    ProgressReport,
    ProgressAddition
  }
}
