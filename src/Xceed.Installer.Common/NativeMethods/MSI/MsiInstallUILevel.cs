/*
 * Flag values for the user interface level used with Windows Installer.
 */
using System;

namespace Xceed.Installer.Common
{
  [Flags()]
  internal enum MsiInstallUILevel : uint
  {
    NoChange = 0,
    None = 2,
    SourceResOnly = 0x100,
  }
}
