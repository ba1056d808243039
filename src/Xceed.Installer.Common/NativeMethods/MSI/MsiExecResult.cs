/*
 * Two-valued result code, with None as zero and Ok as one.
 */
namespace Xceed.Installer.Common
{
  internal enum MsiExecResult
  {
    None = 0,
    Ok = 1,
  }
}
