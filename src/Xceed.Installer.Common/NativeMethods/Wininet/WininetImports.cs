/*
 * Declares the Wininet.dll call that reports whether the machine is connected, with flags telling
 * how it connects.
 */
using System.Runtime.InteropServices;

namespace Xceed.Installer.Common
{
  internal static class WininetImports
  {
    internal const string DllName = "Wininet.dll";

    [DllImport(WininetImports.DllName, EntryPoint = "InternetGetConnectedState", CharSet = CharSet.Auto)]
    internal static extern bool InternetGetConnectedState( out WininetInternetGetConnectedStateFlags flags, uint reserved );
  }

  /// <summary>
  /// Each value is a single bit, so a result must be tested bit by bit.
  /// </summary>
  internal enum WininetInternetGetConnectedStateFlags : uint
  {
    Configured = 0x40,
    Lan = 0x02,
    Modem = 0x01,
    ModemBusy = 0x08,
    Offline = 0x20,
    Proxy = 0x04
  }
}
