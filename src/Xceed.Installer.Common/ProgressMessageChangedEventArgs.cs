/*
 * Carries a progress message and its detail text to handlers; neither argument is checked, so
 * either may be null.
 */
using System;

namespace Xceed.Installer.Common
{
  public class ProgressMessageChangedEventArgs : EventArgs
  {
    public ProgressMessageChangedEventArgs( string message, string detail )
    {
      this.Message = message;
      this.Detail = detail;
    }

    public string Message
    {
      get;
      private set;
    }

    public string Detail
    {
      get;
      private set;
    }
  }
}
