/*
 * Exception that signals a user cancellation; its message always comes from a resource string.
 */
using System;
using Xceed.Installer.Common.Properties;

namespace Xceed.Installer.Common
{
	public class UserCancelledException : Exception
	{
		public UserCancelledException()
		{
		}

		public override string Message
		{
			get
			{
				return Resources.UserCancelledExceptionMessage;
			}
		}
	}
}
