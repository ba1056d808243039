/*
 * Installed status of a package; NotInstalled is zero and the default.
 */
namespace Xceed.Installer.Common
{
  public enum InstallState
  {
    NotInstalled,
    Installed,
    NewerVersionInstalled,
  }
}
