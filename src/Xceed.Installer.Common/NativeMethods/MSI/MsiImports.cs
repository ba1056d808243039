/*
 * Declares the msi.dll entry points used here and the callback type through which Windows
 * Installer delivers UI messages. CharSet.Auto binds the Unicode exports on current Windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Xceed.Installer.Common
{
  internal static class MsiImports
  {
    #region Private Constants
    internal const string MsiDllName = "msi.dll";
    internal const int PropertyMaxLength = 1024;
    /// <summary>
    /// A callback's messageType keeps the message kind in its top byte. For example, 0x01000030
    /// &amp; MessageTypeMask gives 0x01000000, which is Error, and 0x01000030 &amp; UIFlagsMask
    /// leaves 0x30.
    /// </summary>
    internal const uint MessageTypeMask = 0xff000000;
    internal const uint UIFlagsMask = 0x00FFFFFF;
    #endregion

    #region Private Methods
    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiEnumRelatedProductsReturnValues MsiEnumRelatedProducts( string upgradeCode, uint reserved, uint index, StringBuilder product );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiGetProductInfoReturnValues MsiGetProductInfo( string productCode, string propertyName, StringBuilder propertyValue, ref int propertyValueLength );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiInstallUILevel MsiSetInternalUI( MsiInstallUILevel level, ref IntPtr parentWindow );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    [return: MarshalAs( UnmanagedType.FunctionPtr )]
    internal static extern MsiInstallUIHandler MsiSetExternalUI( [MarshalAs( UnmanagedType.FunctionPtr )] MsiInstallUIHandler handler, MsiInstallLogMode filter, IntPtr context );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiErrors MsiInstallProduct( string productFileName, string commandLine );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiErrors MsiConfigureProductEx( string productCode, int installLevel, MsiInstallState installState, string commandLine );

    [DllImport( MsiDllName, CharSet = CharSet.Auto )]
    internal static extern MsiErrors MsiEnableLog( MsiInstallLogMode installLogMode, string logFilename, MsiInstallLogAttributes installLogAttributes );
    #endregion

    /// <summary>
    /// Returning 0 tells the installer the message was not handled.
    /// </summary>
    internal delegate int MsiInstallUIHandler( IntPtr context, uint messageType, [MarshalAs( UnmanagedType.LPTStr )] string message );
  }
}
