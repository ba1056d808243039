/*
 * Completion arguments for an installer action, which add a reboot-required flag to the error,
 * cancelled flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace Xceed.Installer.Common
{
	public class InstallerActionBaseAsyncCompletedEventArgs : AsyncCompletedEventArgs
	{
		public InstallerActionBaseAsyncCompletedEventArgs( Exception exception, bool cancelled, bool rebootRequired, Object userState )
			: base( exception, cancelled, userState )
		{
			this.RebootRequired = rebootRequired;
		}

		public bool RebootRequired { get; private set; }
	}
}
