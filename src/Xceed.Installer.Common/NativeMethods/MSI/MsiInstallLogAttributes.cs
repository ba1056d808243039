/*
 * Flags for the attribute argument of MsiEnableLog; each value is a single bit, so they can be
 * combined.
 */
namespace Xceed.Installer.Common
{
  internal enum MsiInstallLogAttributes : uint
  {
    Append = 0x00000001,
    FlushEachLine = 0x00000002,
  }
}
