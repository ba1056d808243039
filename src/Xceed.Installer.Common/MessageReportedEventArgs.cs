/*
 * Carries a message box request from a sender to a handler. Text, caption, icon and buttons are
 * fixed at construction, and the handler writes its answer into Result for the sender to read
 * back.
 */
using System;
using System.Windows.Forms;

namespace Xceed.Installer.Common
{
  public class MessageReportedEventArgs : EventArgs
  {
    public MessageReportedEventArgs( string message, string caption, MessageBoxIcon messageBoxIcon, MessageBoxButtons messageBoxButtons )
    {
      // Empty strings are rejected as well as null, both with ArgumentNullException.
      if( string.IsNullOrEmpty( message ) )
        throw new ArgumentNullException( "message" );
      if( string.IsNullOrEmpty( caption ) )
        throw new ArgumentNullException( "caption" );

      this.Message = message;
      this.Caption = caption;
      this.MessageBoxIcon = messageBoxIcon;
      this.MessageBoxButtons = messageBoxButtons;
    }

    public string Message
    {
      get;
      private set;
    }

    public string Caption
    {
      get;
      private set;
    }

    public MessageBoxIcon MessageBoxIcon
    {
      get;
      private set;
    }

    public MessageBoxButtons MessageBoxButtons
    {
      get;
      private set;
    }

    /// <summary>
    /// The only settable member; it stays DialogResult.None until a handler assigns it.
    /// </summary>
    public DialogResult Result
    {
      get;
      set;
    }
  }
}
