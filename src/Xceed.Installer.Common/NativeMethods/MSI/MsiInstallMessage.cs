using System;

namespace Xceed.Installer.Common
{
  /// <summary>
  /// Codes occupy the top byte of a 32-bit value despite the long base type. Compare after masking
  /// with MessageTypeMask. HasFlag cannot be used, because FatalExit is 0 and HasFlag(0) is always
  /// true.
  /// </summary>
  [Flags()]
  internal enum MsiInstallMessage : long
  {
    FatalExit = 0x00000000L, // premature termination, possibly fatal OOM
    Error = 0x01000000L, // formatted error message
    Warning = 0x02000000L, // formatted warning message
    User = 0x03000000L, // user request message
    Info = 0x04000000L, // informative message for log
    FilesInUse = 0x05000000L, // list of files in use that need to be replaced
    ResolveSource = 0x06000000L, // request to determine a valid source location
    OutOfDiskSpace = 0x07000000L, // insufficient disk space message
    ActionStart = 0x08000000L, // start of action: action name & description
    ActionData = 0x09000000L, // formatted data associated with individual action item
    Progress = 0x0A000000L, // progress gauge info: units so far, total
    CommonData = 0x0B000000L, // product info for dialog: language Id, dialog caption
    Initialize = 0x0C000000L, // sent prior to UI initialization, no string data
    Terminate = 0x0D000000L, // sent after UI termination, no string data
    ShowDialog = 0x0E000000L, // sent prior to display or authored dialog or wizard

    Performance = 0x0F000000L, // sent to report performance numbers
    RmFilesInUse = 0x19000000L,
    InstallStart = 0x1A000000L,
    InstallEnd = 0x1B000000L,
  }
}
