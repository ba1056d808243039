/*
 * Exception that wraps a Windows Installer error code and builds its message from a resource
 * format string, filled with a description and the numeric code.
 */
using System;

namespace Xceed.Installer.Common
{
	public class WindowsInstallerException : Exception
	{
		public WindowsInstallerException( MsiErrors errorCode )
		{
			ErrorCode = errorCode;
		}

		public MsiErrors ErrorCode
		{
			get;
			private set;
		}

		public override string Message
		{
			get
			{
				var messageFormat = Xceed.Installer.Common.Properties.Resources.WindowsInstallerExceptionMessageFormat;

				var errorText = ErrorCode.ToString();
				// The cast to uint makes the format show the number rather than the enum name.
				var errorCode = (uint)ErrorCode;

				// Only defined values are looked up. A defined value without a
				// DescriptionAttribute keeps its enum name, and an undefined value gets the
				// unknown-code text.
				if( Enum.IsDefined( typeof( MsiErrors ), ErrorCode ) )
				{
					var field = typeof( MsiErrors ).GetField( ErrorCode.ToString() );

					var attrs = field.GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false ) as System.ComponentModel.DescriptionAttribute[];
					if( ( attrs != null ) && ( attrs.Length > 0 ) )
					{
						errorText = attrs[0].Description;
					}
				}
				else
				{
					errorText = Xceed.Installer.Common.Properties.Resources.WindowsInstallerExceptionUnknownErrorCode;
				}

				return string.Format( messageFormat, errorText, errorCode );
			}
		}
	}
}
