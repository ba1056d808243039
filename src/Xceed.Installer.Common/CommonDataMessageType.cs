/*
 * Names the kinds of common-data message; None is the zero value.
 */
namespace Xceed.Installer.Common
{
  internal enum CommonDataMessageType
  {
    None,
    Language,
    Caption,
    CancelShow
  }
}
