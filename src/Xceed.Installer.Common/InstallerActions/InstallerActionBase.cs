/*
 * Base class for an installer step that does its work on a background thread and reports back to
 * the thread that started it. ExecuteAsync checks web connectivity and marks the action Executing.
 * It then captures the caller's synchronization context in an AsyncOperation and starts the
 * subclass's ExecuteAsyncCore through a delegate's BeginInvoke. From that worker code, the report
 * methods marshal to the captured context, where private callbacks update the bindable properties
 * and then raise the matching events. The worker ends a run by calling CompleteExecution, which
 * sets the state to Completed and stores any error.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Xceed.Installer.Common.Properties;
using System.Collections.Generic;

namespace Xceed.Installer.Common
{
	[Serializable]
	public abstract class InstallerActionBase : INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Each event is marked NonSerialized on its backing field, so serializing the action does
		/// not try to serialize its subscribers.
		/// </summary>
		[field: NonSerialized]
		public event InstallerActionBaseAsyncCompletedEventHandler ExecuteCompleted;
		protected virtual void OnExecuteCompleted( InstallerActionBaseAsyncCompletedEventArgs e )
		{
			if( this.ExecuteCompleted != null )
				this.ExecuteCompleted( this, e );
		}

		[field: NonSerialized]
		public event ProgressChangedEventHandler ProgressChanged;
		protected virtual void OnProgressChanged( ProgressChangedEventArgs e )
		{
			if( this.ProgressChanged != null )
				this.ProgressChanged( this, e );
		}

		[field: NonSerialized]
		public event ProgressMessageChangedEventHandler ProgressMessageChanged;
		protected virtual void OnProgressMessageChanged( ProgressMessageChangedEventArgs e )
		{
			if( this.ProgressMessageChanged != null )
				this.ProgressMessageChanged( this, e );
		}

		[field: NonSerialized]
		public event CanCancelChangedEventHandler CanCancelChanged;
		protected virtual void OnCanCancelChanged( CanCancelChangedEventArgs e )
		{
			if( this.CanCancelChanged != null )
				this.CanCancelChanged( this, e );
		}

		[field: NonSerialized]
		public event EventHandler<MessageReportedEventArgs> MessageReported;
		protected virtual void OnMessageReported( MessageReportedEventArgs e )
		{
			if( this.MessageReported != null )
				this.MessageReported( this, e );
		}
		#endregion

		#region ctor
		/// <summary>
		/// The marshaling callbacks are created once here and reused by every Post, Send or direct
		/// call; ExecuteAsyncCore is bound through the delegate to the subclass override.
		/// </summary>
		protected InstallerActionBase( PackageConfiguration packageConfiguration )
		{
			if( packageConfiguration == null )
				throw new ArgumentNullException( "packageConfiguration" );

			this.PackageConfiguration = packageConfiguration;

			m_executeAsyncCoreDelegate = new ExecuteAsyncCoreDelegate( this.ExecuteAsyncCore );
			m_executeCompletedCallback = new SendOrPostCallback( this.ExecuteCompletedCallback );
			m_progressChangedCallback = new SendOrPostCallback( this.ProgressChangedCallback );
			m_progressMessageChangedCallback = new SendOrPostCallback( this.ProgressMessageChangedCallback );
			m_canCancelChangedCallback = new SendOrPostCallback( this.CanCancelChangedCallback );
			m_messageReportedCallback = new SendOrPostCallback( this.MessageReportedCallback );

		}
		#endregion

		#region Public Properties

		public PackageConfiguration PackageConfiguration { get; private set; }

		/// <summary>
		/// These product properties read through to PackageConfiguration on every call, so they
		/// always reflect its current values.
		/// </summary>
		public string ProductName
		{
			get
			{
				return this.PackageConfiguration.ProductName;
			}
		}

		public string ProductVersion
		{
			get
			{
				return this.PackageConfiguration.ProductVersion;
			}
		}

		public Version ProductVersionComplete
		{
			get
			{
				return this.PackageConfiguration.ProductVersionComplete;
			}
		}

		public List<ApplicationToLaunchDefinition> ApplicationsToLaunch
		{
			get
			{
				return this.PackageConfiguration.ApplicationsToLaunch;
			}
		}

		public string InstallLocation
		{
			get
			{
				return this.PackageConfiguration.InstallLocation;
			}
		}

		public bool CanCancel
		{
			get
			{
				return m_canCancel;
			}

			// Like the other setters here, this raises PropertyChanged only when the value
			// actually changes.
			set
			{
				if( m_canCancel == value )
					return;
				m_canCancel = value;

				this.OnPropertyChanged( "CanCancel" );
			}
		}

		/// <summary>
		/// Set by CancelAsync and PauseAsync and cleared by ClearState and on completion; nothing
		/// in this class waits on them, so the running code must check them itself.
		/// </summary>
		public bool IsCancelled { get; private set; }
		public bool IsPaused { get; private set; }
		public ExecutionState ExecutionState
		{
			get
			{
				return m_executionState;
			}
			set
			{
				if( m_executionState == value )
					return;

				m_executionState = value;
				OnPropertyChanged( "ExecutionState" );
			}
		}

		public int ProgressPercentage
		{
			get
			{
				return m_progressPercentage;
			}

			set
			{
				if( m_progressPercentage == value )
					return;

				m_progressPercentage = value;
				this.OnPropertyChanged( "ProgressPercentage" );
			}
		}

		public string ProgressMessage
		{
			get
			{
				return m_progressMessage;
			}
			set
			{
				if( m_progressMessage == value )
					return;

				m_progressMessage = value;

				this.OnPropertyChanged( "ProgressMessage" );
			}
		}

		public string ProgressMessageDetail
		{
			get
			{
				return m_progressMessageDetail;
			}

			set
			{
				if( m_progressMessageDetail == value )
					return;

				m_progressMessageDetail = value;

				this.OnPropertyChanged( "ProgressMessageDetail" );
			}
		}

		public Exception ExecutionError
		{
			get
			{
				return m_executionError;
			}
			set
			{
				if( m_executionError == value )
					return;

				m_executionError = value;
				this.OnPropertyChanged( "ExecutionError" );
				// HasExecutionError is derived from ExecutionError, so listeners bound to it are
				// notified here as well.
				this.OnPropertyChanged( "HasExecutionError" );
			}
		}

		public bool HasExecutionError
		{
			get
			{
				return ( this.ExecutionError != null );
			}
		}

		/// <summary>
		/// True only when the completion error is a UserCancelledException, for example after
		/// CompleteExecution(new UserCancelledException(), false).
		/// </summary>
		public bool UserCancelled
		{
			get
			{
				return ( ( this.ExecutionError != null ) && ( this.ExecutionError is UserCancelledException ) );
			}
		}
		#endregion


		#region Protected Properties

		/// <summary>
		/// Null until the first ExecuteAsync that passes the connectivity check; while it is null,
		/// the report methods run their callbacks inline on the calling thread.
		/// </summary>
		protected AsyncOperation AsyncOp
		{
			get
			{
				return m_asyncOp;
			}
			private set
			{
				m_asyncOp = value;
			}
		}


		#endregion

		#region Public Methods

		public void ExecuteAsync()
		{
			// A call made while the action is running or after it has completed is ignored, so the
			// action does not run again unless ExecutionState is reset.
			if( ( this.ExecutionState == ExecutionState.Completed )
				|| ( this.ExecutionState == ExecutionState.Executing ) )
			{
				return;
			}

			try
			{
				// Verify if we have internet connectivity when downloading from the web
				if( this.PackageConfiguration.DownloadFromTheWeb && !this.PackageConfiguration.HasInternetConnectivity )
				{
					// The failure goes through the normal completion path, so handlers receive the
					// error and the state becomes Completed even though ExecuteAsyncCore never
					// ran.
					this.CompleteExecution( new Exception( Resources.NoInternetConnectionDetected ), false );
					return;
				}

				this.ExecutionState = ExecutionState.Executing;
				this.ClearState();
				// Captures the current SynchronizationContext, such as a UI thread, so that later
				// Post and Send calls deliver their callbacks there.
				this.AsyncOp = AsyncOperationManager.CreateOperation( null );

				// Launch ExecuteAsyncCore to handle context switches for completion
				m_executeAsyncCoreDelegate.BeginInvoke( null, null );
			}
			catch( Exception error )
			{
				// A failure during setup, including from BeginInvoke, is reported as a completed
				// execution with that error instead of being thrown to the caller.
				CompleteExecution( error, false );
			}
		}

		public void CancelAsync()
		{
			this.IsCancelled = true;
			// A hook so a subclass can react to cancellation at once; the base version does
			// nothing.
			this.CancelAsyncCore();
		}

		public void PauseAsync()
		{
			this.IsPaused = true;
		}

		public void ResumeAsync()
		{
			this.IsPaused = false;
		}

		//
		// This method is thread-safe
		//
		public void ReportProgress( int progressPercentage )
		{
			// Post is asynchronous, so ProgressPercentage and ProgressChanged are updated later on
			// the captured context, not before this method returns.
			var args = new ProgressChangedEventArgs( progressPercentage, null );
			if( this.AsyncOp != null )
				this.AsyncOp.Post( m_progressChangedCallback, args );
			else
				m_progressChangedCallback( args );
		}

		//
		// This method is thread-safe
		//
		public void ReportProgressMessage( string message, string detail )
		{
			var args = new ProgressMessageChangedEventArgs( message, detail );
			if( this.AsyncOp != null )
				this.AsyncOp.Post( m_progressMessageChangedCallback, args );
			else
				m_progressMessageChangedCallback( args );
		}

		//
		// This method is thread-safe
		//
		public void CompleteExecution( Exception error, bool rebootRequired )
		{
			// Cancelled is inferred from the error type, so a cancellation counts as cancelled
			// only if it is reported as a UserCancelledException.
			var args = new InstallerActionBaseAsyncCompletedEventArgs( error, error is UserCancelledException, rebootRequired, null );
			if( this.AsyncOp != null )
				this.AsyncOp.PostOperationCompleted( m_executeCompletedCallback, args );
			else
				m_executeCompletedCallback( args );
		}

		//
		// This method is thread-safe
		//
		public void ChangeCanCancel( bool canCancel )
		{
			var args = new CanCancelChangedEventArgs( canCancel );
			if( this.AsyncOp != null )
				this.AsyncOp.Post( m_canCancelChangedCallback, args );
			else
				m_canCancelChangedCallback( args );
		}

		//
		// This method is thread-safe
		//
		public DialogResult ReportMessage( string message, string caption, MessageBoxIcon messageBoxIcon, MessageBoxButtons messageBoxButtons )
		{
			var args = new MessageReportedEventArgs( message, caption, messageBoxIcon, messageBoxButtons );

			// Send blocks the worker until the handlers have run on the captured context, so any
			// Result a handler stores in the args is already set when it is returned below.
			if( this.AsyncOp != null )
				this.AsyncOp.SynchronizationContext.Send( m_messageReportedCallback, args );
			else
				m_messageReportedCallback( args );

			return args.Result;
		}

		#endregion

		#region Protected Abstract Methods

		/// <summary>
		/// Runs on a thread-pool thread through BeginInvoke. An override must end by calling
		/// CompleteExecution, because nothing else in this class moves the state to Completed.
		/// </summary>
		protected abstract void ExecuteAsyncCore();

		#endregion

		#region Protected Virtual Methods

		protected virtual void CancelAsyncCore()
		{
		}

		/// <summary>
		/// ExecuteAsync calls this before each run; an override should call the base version so the
		/// pause and cancel flags are cleared.
		/// </summary>
		protected virtual void ClearState()
		{
			this.IsPaused = false;
			this.IsCancelled = false;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Runs on the captured context. State and error are updated before ExecuteCompleted fires,
		/// so handlers read the final values.
		/// </summary>
		private void ExecuteCompletedCallback( Object arg )
		{
			var e = (InstallerActionBaseAsyncCompletedEventArgs)arg;

			this.ExecutionState = ExecutionState.Completed;

			this.IsCancelled = false;
			this.IsPaused = false;
			this.ExecutionError = e.Error;

			this.OnExecuteCompleted( e );
		}

		private void ProgressChangedCallback( Object arg )
		{
			var e = (ProgressChangedEventArgs)arg;

			this.ProgressPercentage = e.ProgressPercentage;
			this.OnProgressChanged( e );
		}

		private void ProgressMessageChangedCallback( Object arg )
		{
			var e = (ProgressMessageChangedEventArgs)arg;

			// A null message or detail keeps the previous value, so ReportProgressMessage(null,
			// "Copying") changes only the detail; the event is raised either way.
			if( e.Message != null )
				this.ProgressMessage = e.Message;

			if( e.Detail != null )
				this.ProgressMessageDetail = e.Detail;

			this.OnProgressMessageChanged( e );
		}

		private void CanCancelChangedCallback( Object arg )
		{
			var e = (CanCancelChangedEventArgs)arg;

			this.CanCancel = e.CanCancel;

			this.OnCanCancelChanged( e );
		}

		private void MessageReportedCallback( Object arg )
		{
			var e = (MessageReportedEventArgs)arg;

			this.OnMessageReported( e );
		}
		#endregion

		#region Private Fields

		private delegate void ExecuteAsyncCoreDelegate();

		private ExecutionState m_executionState;
		private int m_progressPercentage;
		private string m_progressMessage;
		private string m_progressMessageDetail;
		private Exception m_executionError;
		/// <summary>
		/// Defaults to true, so the action counts as cancellable until ChangeCanCancel(false) is
		/// reported.
		/// </summary>
		private bool m_canCancel = true;

		/// <summary>
		/// The operation is tied to a live synchronization context, so it is not serialized.
		/// </summary>
		[NonSerialized]
		private AsyncOperation m_asyncOp;

		private readonly ExecuteAsyncCoreDelegate m_executeAsyncCoreDelegate;
		private readonly SendOrPostCallback m_executeCompletedCallback;
		private readonly SendOrPostCallback m_progressChangedCallback;
		private readonly SendOrPostCallback m_progressMessageChangedCallback;
		private readonly SendOrPostCallback m_canCancelChangedCallback;
		private readonly SendOrPostCallback m_messageReportedCallback;
		#endregion


		#region INotifyPropertyChanged Members

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged( string propertyName )
		{
			if( this.PropertyChanged != null )
				this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion
	}
}
