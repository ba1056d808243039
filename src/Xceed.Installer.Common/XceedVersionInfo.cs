/*
 * Composes constant version strings: the base version plus the shared build suffix, then culture
 * and the public key token appended for a full name.
 */
using Xceed.Installer.Common;

internal class _XceedVersionInfo
{  
  public const string BaseVersion = "10.3";
  
  public const string Version = _XceedVersionInfo.BaseVersion + _XceedVersionInfoCommon.BuildRevision;
  public const string FullVersion = _XceedVersionInfo.Version + ", Culture=neutral, PublicKeyToken=" + "ba83ff368b7563c6";
}
