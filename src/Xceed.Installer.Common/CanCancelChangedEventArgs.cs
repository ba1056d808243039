/*
 * Carries a can-cancel flag to event handlers; the flag is fixed at construction.
 */
using System;

namespace Xceed.Installer.Common
{
	public class CanCancelChangedEventArgs : EventArgs
	{
		public CanCancelChangedEventArgs( bool canCancel )
		{
			CanCancel = canCancel;
		}

		public bool CanCancel { get; private set; }

	}
}
