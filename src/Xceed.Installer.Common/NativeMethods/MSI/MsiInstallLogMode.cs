using System;

namespace Xceed.Installer.Common
{
  /// <summary>
  /// Each message-type bit is 1 shifted by the message code's top byte. For example, Info = 1
  /// &lt;&lt; (0x04000000 &gt;&gt; 24) = 1 &lt;&lt; 4 = 0x10.
  /// </summary>
  [Flags()]
  internal enum MsiInstallLogMode : uint
  {
    FatalExit = (1 << ((int)MsiInstallMessage.FatalExit >> 24)),
    Error = (1 << ((int)MsiInstallMessage.Error >> 24)),
    Warning = (1 << ((int)MsiInstallMessage.Warning >> 24)),
    User = (1 << ((int)MsiInstallMessage.User >> 24)),
    Info = (1 << ((int)MsiInstallMessage.Info >> 24)),
    ResolveSource = (1 << ((int)MsiInstallMessage.ResolveSource >> 24)),
    OutOfDiskSpace = (1 << ((int)MsiInstallMessage.OutOfDiskSpace >> 24)),
    ActionStart = (1 << ((int)MsiInstallMessage.ActionStart >> 24)),
    ActionData = (1 << ((int)MsiInstallMessage.ActionData >> 24)),
    CommonData = (1 << ((int)MsiInstallMessage.CommonData >> 24)),
    /// <summary>
    /// Maps to Progress's slot (1 &lt;&lt; 10 = 0x400), the same bit value as the Progress setting
    /// below.
    /// </summary>
    PropertyDump = (1 << ((int)MsiInstallMessage.Progress >> 24)),
    Verbose = (1 << ((int)MsiInstallMessage.Initialize >> 24)),
    ExtraDebug = (1 << ((int)MsiInstallMessage.Terminate >> 24)),
    LogOnlyError = (1 << ((int)MsiInstallMessage.ShowDialog >> 24)),

    // Flags
    FilesInUse = 0x00000020,  // don't stop on files in use  
    LogPerformance = 0x00008000,  // log performance details   
    RmFilesInUse = 0x02000000,
    InstallStart = 0x04000000,
    InstallEnd = 0x08000000,

    // Settings
    Progress = 0x00000400, // progress information
    Initialize = 0x00001000, // initializes the log file with a predefined set of flags and attributes, and logs the command line 
    Terminate = 0x00002000, // logging is terminated
    ShowDialog = 0x00004000, // shows the Message box display; if LogOnlyError == 1 it also logs it as an error message

    /// <summary>
    /// Bits 0 to 14 (0x7FFF) select message codes 0 to 14, FatalExit through ShowDialog, for the
    /// external UI handler.
    /// </summary>
    ExternalUI = 0x00007FFF
  }
}
