using System;

namespace Xceed.Installer.Common
{
  [Flags()]
  internal enum MsiInstallUILevel : uint
  {
    NoChange = 0,
    None = 2,
    SourceResOnly = 0x100,
    // msi.h has no such level: messages handled by the caller's external UI handler need no internal UI, as None.
    CallerMessagesHandledExternally = None,
  }
}
