/*
 * Combine one button value (0 to 5) with one icon value by bitwise OR.
 */
using System;

namespace Xceed.Installer.Common
{
  [Flags]
  internal enum MsiUIFlags : long
  {
    // buttons
    ButtonsOk = 0,
    ButtonsOkCancel,
    ButtonsAbortRetryIgnore,
    ButtonsYesNoCancel,
    ButtonsYesNo,
    ButtonsRetryCancel,

    // icon
    IconHand = 0x10,
    IconQuestion = 0x20,
    /// <summary>
    /// Icons are distinct values rather than bits, since 0x30 equals IconHand | IconQuestion.
    /// </summary>
    IconExclamation = 0x30,
    IconAsterisk = 0x40
  }
}
