/*
 * Upgrade kinds run from no upgrade, at zero, up to a major upgrade.
 */
namespace Xceed.Installer.Common
{
  public enum UpgradeType
  {
    None,
    SmallUpdate,
    MinorUpgrade,
    MajorUpgrade
  }
}
