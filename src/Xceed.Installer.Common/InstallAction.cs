/*
 * Action chosen for a package; None is the zero value and the default.
 */
namespace Xceed.Installer.Common
{
  public enum InstallAction
  {
    None,
    Install,
    Remove,
  }
}
