using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xceed.Installer.Common.Properties;

namespace Xceed.Installer.Common
{
  /// <summary>
  /// Holds the user's choices, the per-package configurations and the action list. Actions run off
  /// the calling thread, and their events are raised through the synchronization context
  /// ExecuteAsync captured.
  /// </summary>
  [Serializable]
  public sealed class InstallerContext : INotifyPropertyChanged, IDataErrorInfo
  {
    #region Public Fields (10) 

    /// <summary>
    /// Registry root under HKLM; the package name is appended directly, so the trailing backslash
    /// is required.
    /// </summary>
    public static readonly string ApplicationMainRegistryLocation =
      @"Software\Xceed Software\";

    public static readonly string ApplicationToLaunchValueName =
      "ApplicationToLaunch";

    public static readonly string LastOptionInstallLocationValueName =
      "RootInstallLocation";

    public static readonly string LastOptionShouldInstallDesktopShortcutValueName =
      "ShouldInstallDesktopShortcut";

    public static readonly string LastOptionShouldIntegrateInVS2010ValueName =
      "ShouldIntegrateInVS2010";

    public static readonly string DefaultInstallLocation =
     Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles )
      + @"\Xceed";

    /// <summary>
    /// Root of the system directory's drive, e.g. C:\Windows\system32/ gives C:\ and so C:\Xceed
    /// Samples.
    /// </summary>
    public static readonly string DefaultSamplesInstallLocation =
     Path.GetPathRoot( Environment.SystemDirectory + "/" )
      + @"Xceed Samples";

    public static readonly string PackageRegistryInstallDirValueName =
      "InstallDir";

    public static readonly string PackageRegistrySamplesInstallDirValueName =
      "SamplesInstallDir";

    public static readonly string LastOptionSamplesInstallLocationValueName =
      "RootSamplesInstallLocation";

    #endregion

    #region Private Fields 

    /// <summary>
    /// Handlers are not serialized with the context, so a deserialized copy starts without
    /// subscribers.
    /// </summary>
    [NonSerialized]
    private ProgressChangedEventHandler m_progressChangedEventHandler;

    [NonSerialized]
    private AsyncCompletedEventHandler m_executeCompletedEventHandler;

    [NonSerialized]
    private CanCancelChangedEventHandler m_canCancelChangedEventHandler;

    [NonSerialized]
    private EventHandler<MessageReportedEventArgs> m_messageReportedEventHandler;

    private Version _installerVersion;
    private string _rootInstallLocation = DefaultInstallLocation;
    private string _rootSamplesInstallLocation = DefaultSamplesInstallLocation;
    private bool _shouldIntegrateInVS2010 = true;
    private bool _shouldInstallDesktopShortcut = true;
    private ExecutionState _executionState = ExecutionState.Pending;
    private bool _canCancel = true;
    private int _progressPercentage;
    private Exception _executionError;
    private InstallerActionBase _currentAction;
    private bool _isLicenseAgreementAccepted;
    private bool _hasInternetConnectivity;

    [NonSerialized]
    private PropertyChangedEventHandler m_propertyChangedHandler;

    [NonSerialized]
    private AsyncOperation m_asyncOp;

    private readonly ExecuteAsyncCoreDelegate m_executeAsyncCoreDelegate;

    [NonSerialized]
    private AsyncOperation m_checkInternetConnectivityAsyncOp;

    private readonly ExecuteCheckForInternetConnectivity m_executeCheckForInternetConnectivityDelegate;
    private readonly SendOrPostCallback m_setHasInternetConnectivityCallback;
    /// <summary>
    /// -1 means no action started yet; ExecuteNextActionCore increments before indexing, so the
    /// first action is index 0.
    /// </summary>
    private int m_currentActionIndex = -1;

    #endregion

    #region Constructors (1) 

    /// <summary>
    /// Connectivity polling starts here and posts its results to the constructing thread's
    /// synchronization context.
    /// </summary>
    public InstallerContext( InstallerDefinitionData installerDefinitionData )
    {
      if( installerDefinitionData == null )
        throw new ArgumentNullException( "installerDefinitionData" );

      m_installerDefinitionData = installerDefinitionData;

      m_executeAsyncCoreDelegate = new ExecuteAsyncCoreDelegate( ExecuteNextActionCore );
      m_progressChangedCallback = new SendOrPostCallback( ProgressChangedCallback );
      m_executeCompletedCallback = new SendOrPostCallback( ExecuteCompletedCallback );
      m_canCancelChangedCallback = new SendOrPostCallback( CanCancelChangedCallback );
      m_messageReportedCallback = new SendOrPostCallback( MessageReportedCallback );
      m_executeCheckForInternetConnectivityDelegate =
        new ExecuteCheckForInternetConnectivity( CheckForInternetConnectivity );
      m_setHasInternetConnectivityCallback = new SendOrPostCallback( SetHasInternetConnectivity );

      StartInternetConnectivityChecker();
    }

    #endregion

    #region Events (4) 

    /// <summary>
    /// Lock-free add and remove: if another thread changed the field between the read and
    /// CompareExchange, the loop retries with the newer value. The other events use the same
    /// pattern.
    /// </summary>
    public event ProgressChangedEventHandler ProgressChanged
    {
      add
      {
        ProgressChangedEventHandler new_value = m_progressChangedEventHandler;
        ProgressChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          ProgressChangedEventHandler combination =
           ( ProgressChangedEventHandler )Delegate.Combine( original_value, value );
          new_value = Interlocked.CompareExchange<ProgressChangedEventHandler>(
            ref m_progressChangedEventHandler, combination, original_value );
        } while( new_value != original_value );
      }
      remove
      {
        ProgressChangedEventHandler new_value = m_progressChangedEventHandler;
        ProgressChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          ProgressChangedEventHandler removal =
           ( ProgressChangedEventHandler )Delegate.Remove( original_value, value );
          new_value = Interlocked.CompareExchange<ProgressChangedEventHandler>(
            ref m_progressChangedEventHandler, removal, original_value );
        } while( new_value != original_value );
      }
    }

    public event AsyncCompletedEventHandler ExecuteCompleted
    {
      add
      {
        AsyncCompletedEventHandler new_value = m_executeCompletedEventHandler;
        AsyncCompletedEventHandler original_value;
        do
        {
          original_value = new_value;
          AsyncCompletedEventHandler combination =
           ( AsyncCompletedEventHandler )Delegate.Combine( original_value, value );
          new_value = Interlocked.CompareExchange<AsyncCompletedEventHandler>(
            ref m_executeCompletedEventHandler, combination, original_value );
        } while( new_value != original_value );
      }
      remove
      {
        AsyncCompletedEventHandler new_value = m_executeCompletedEventHandler;
        AsyncCompletedEventHandler original_value;
        do
        {
          original_value = new_value;
          AsyncCompletedEventHandler removal =
           ( AsyncCompletedEventHandler )Delegate.Remove( original_value, value );
          new_value = Interlocked.CompareExchange<AsyncCompletedEventHandler>(
            ref m_executeCompletedEventHandler, removal, original_value );
        } while( new_value != original_value );
      }
    }

    /// <summary>
    /// Raised when the <see cref="InstallerContext.CanCancel" /> property changes.
    /// </summary>
    public event CanCancelChangedEventHandler CanCancelChanged
    {
      add
      {
        CanCancelChangedEventHandler new_value = m_canCancelChangedEventHandler;
        CanCancelChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          CanCancelChangedEventHandler combination =
           ( CanCancelChangedEventHandler )Delegate.Combine( original_value, value );
          new_value = Interlocked.CompareExchange<CanCancelChangedEventHandler>(
            ref m_canCancelChangedEventHandler, combination, original_value );
        } while( new_value != original_value );
      }

      remove
      {
        CanCancelChangedEventHandler new_value = m_canCancelChangedEventHandler;
        CanCancelChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          CanCancelChangedEventHandler removal =
           ( CanCancelChangedEventHandler )Delegate.Remove( original_value, value );
          new_value = Interlocked.CompareExchange<CanCancelChangedEventHandler>(
            ref m_canCancelChangedEventHandler, removal, original_value );
        } while( new_value != original_value );
      }
    }

    /// <summary>
    /// Raised when a message has to be reported.
    /// </summary>
    public event EventHandler<MessageReportedEventArgs> MessageReported
    {
      add
      {
        EventHandler<MessageReportedEventArgs> new_value = m_messageReportedEventHandler;
        EventHandler<MessageReportedEventArgs> original_value;
        do
        {
          original_value = new_value;
          EventHandler<MessageReportedEventArgs> combination =
           ( EventHandler<MessageReportedEventArgs> )Delegate.Combine( original_value, value );
          new_value = Interlocked.CompareExchange<EventHandler<MessageReportedEventArgs>>(
            ref m_messageReportedEventHandler, combination, original_value );
        } while( new_value != original_value );
      }

      remove
      {
        EventHandler<MessageReportedEventArgs> new_value = m_messageReportedEventHandler;
        EventHandler<MessageReportedEventArgs> original_value;
        do
        {
          original_value = new_value;
          EventHandler<MessageReportedEventArgs> removal =
           ( EventHandler<MessageReportedEventArgs> )Delegate.Remove( original_value, value );
          new_value = Interlocked.CompareExchange<EventHandler<MessageReportedEventArgs>>(
            ref m_messageReportedEventHandler, removal, original_value );
        } while( new_value != original_value );
      }
    }

    #endregion

    #region Event Handlers (8) 

    private void OnProgressChanged( ProgressChangedEventArgs e )
    {
      if( m_progressChangedEventHandler != null )
        m_progressChangedEventHandler( this, e );
    }

    private void OnExecuteCompleted( AsyncCompletedEventArgs e )
    {
      if( m_executeCompletedEventHandler != null )
        m_executeCompletedEventHandler( this, e );
    }

    private void OnCanCancelChanged( CanCancelChangedEventArgs e )
    {
      if( m_canCancelChangedEventHandler != null )
        m_canCancelChangedEventHandler( this, e );
    }

    private void OnMessageReported( MessageReportedEventArgs e )
    {
      if( m_messageReportedEventHandler != null )
        m_messageReportedEventHandler( this, e );
    }

    /// <summary>
    /// Raised when the value of a property is changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        PropertyChangedEventHandler new_value = m_propertyChangedHandler;
        PropertyChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          PropertyChangedEventHandler combination =
           ( PropertyChangedEventHandler )Delegate.Combine( original_value, value );
          new_value = Interlocked.CompareExchange<PropertyChangedEventHandler>(
            ref m_propertyChangedHandler, combination, original_value );
        } while( new_value != original_value );
      }
      remove
      {
        PropertyChangedEventHandler new_value = m_propertyChangedHandler;
        PropertyChangedEventHandler original_value;
        do
        {
          original_value = new_value;
          PropertyChangedEventHandler removal =
           ( PropertyChangedEventHandler )Delegate.Remove( original_value, value );
          new_value = Interlocked.CompareExchange<PropertyChangedEventHandler>(
            ref m_propertyChangedHandler, removal, original_value );
        } while( new_value != original_value );
      }
    }

    private void OnPropertyChanged( string propertyName )
    {
      if( m_propertyChangedHandler != null )
        m_propertyChangedHandler( this, new PropertyChangedEventArgs( propertyName ) );
    }

    #endregion

    #region Public Properties (23) 

    /// <summary>
    /// Gets the version of this installer instance.
    /// </summary>
    public Version InstallerVersion
    {
      get
      {
        // An explicitly set version wins over the entry assembly's version; null when neither is
        // available.
        if( _installerVersion != null )
          return _installerVersion;

        try
        {
          return Assembly.GetEntryAssembly().GetName().Version;
        }
        catch
        {
          return null;
        }
      }
      set
      {
        _installerVersion = value;
      }
    }

    private ObservableCollection<PackageConfiguration> m_packageConfigurations =
      new ObservableCollection<PackageConfiguration>();

    /// <summary>
    /// Gets a collection of <see cref="PackageConfiguration"/>
    /// associated with this instance.
    /// </summary>
    public ObservableCollection<PackageConfiguration> PackageConfigurations
    {
      get
      {
        return m_packageConfigurations;
      }
    }

    private ObservableCollection<InstallerActionBase> m_installerActions =
      new ObservableCollection<InstallerActionBase>();

    /// <summary>
    /// Gets a collection of <see cref="InstallerActionBase"/>
    /// associated with this instance.
    /// </summary>
    public ObservableCollection<InstallerActionBase> InstallerActions
    {
      get
      {
        return m_installerActions;
      }
    }

    private InstallerDefinitionData m_installerDefinitionData;

    /// <summary>
    /// Gets the <see cref="InstallerDefinitionData"/> object associated
    /// with this instance.
    /// </summary>
    public InstallerDefinitionData InstallConfigurationData
    {
      get
      {
        return m_installerDefinitionData;
      }
    }

    /// <summary>
    /// Gets the common root directory of all the Xceed products.
    /// </summary>
    public string RootInstallLocation
    {
      get
      {
        return _rootInstallLocation;
      }
      // Packages receive the new value before PropertyChanged is raised, so listeners see
      // configurations already updated.
      set
      {
        if( _rootInstallLocation == value )
          return;

        _rootInstallLocation = value;

        PropagateInstallLocation();

        OnPropertyChanged( "RootInstallLocation" );
      }
    }

    /// <summary>
    /// Gets the common root samples directory of all the Xceed products.
    /// </summary>
    public string RootSamplesInstallLocation
    {
      get
      {
        return _rootSamplesInstallLocation;
      }
      set
      {
        if( _rootSamplesInstallLocation == value )
          return;

        _rootSamplesInstallLocation = value;

        PropagateSamplesInstallLocation();

        OnPropertyChanged( "RootSamplesInstallLocation" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether Visual Studio integration will be done.
    /// </summary>
    public bool ShouldIntegrateInVS2010
    {
      get
      {
        return _shouldIntegrateInVS2010;
      }
      set
      {
        if( _shouldIntegrateInVS2010 == value )
          return;

        _shouldIntegrateInVS2010 = value;

        PropagateShouldIntegrateInVS2010();

        OnPropertyChanged( "ShouldIntegrateInVS2010" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether a desktop shortcut will be installed.
    /// </summary>
    public bool ShouldInstallDesktopShortcut
    {
      get
      {
        return _shouldInstallDesktopShortcut;
      }
      set
      {
        if( _shouldInstallDesktopShortcut == value )
          return;

        _shouldInstallDesktopShortcut = value;

        PropagateShouldInstallDesktopShortcut();

        OnPropertyChanged( "ShouldInstallDesktopShortcut" );
      }
    }

    /// <summary>
    /// Gets the flag indicating if there is at least one product to be
    /// installed, updated or removed.
    /// </summary>
    public bool HasActions
    {
      get
      {
        foreach( PackageConfiguration packageConfiguration in m_packageConfigurations )
        {
          if( packageConfiguration.Action != InstallAction.None )
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets a flag indicating if there are any notices to be presented to the
    /// user.
    /// </summary>
    public bool HasNotices
    {
      get
      {
        foreach( PackageConfiguration packageConfiguration in
          m_packageConfigurations )
        {
          if( packageConfiguration.HasNotices )
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets a collection of notices to be presented to the
    /// user.
    /// </summary>
    public ObservableCollection<string> Notices
    {
      // A new snapshot on every read; later changes are signalled by PropertyChanged for Notices,
      // not through this collection.
      get
      {
        ObservableCollection<string> notices =
          new ObservableCollection<string>();

        foreach( PackageConfiguration packageConfiguration in
          m_packageConfigurations )
        {
          foreach( string notice in packageConfiguration.Notices )
          {
            notices.Add( notice );
          }
        }

        return notices;
      }
    }

    /// <summary>
    /// Gets the flag indicating if there was at least one error.
    /// </summary>
    public bool HasExecutionErrors
    {
      get
      {
        foreach( InstallerActionBase action in m_installerActions )
        {
          if( action.ExecutionError != null )
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the installer is Executing, Completed or not.
    /// </summary>
    public ExecutionState ExecutionState
    {
      get
      {
        return _executionState;
      }
      set
      {
        // Has the value changed?
        if( _executionState == value )
          return;

        _executionState = value;

        OnPropertyChanged( "ExecutionState" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether the operation can be cancelled or
    /// not at the current time.
    /// </summary>
    public bool CanCancel
    {
      get
      {
        return _canCancel;
      }
      set
      {
        // Has the value changed?
        if( _canCancel == value )
          return;

        _canCancel = value;

        OnPropertyChanged( "CanCancel" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether the installer has been cancelled by the
    /// user or not.
    /// </summary>
    public bool UserCancelled
    {
      get
      {
        // True only for a cancel, not for other errors.
        return ExecutionError != null && ( ExecutionError is UserCancelledException );
      }
    }

    /// <summary>
    /// Gets the percentage of installers that has been completed (0-100).
    /// </summary>
    public int ProgressPercentage
    {
      get
      {
        return _progressPercentage;
      }
      set
      {
        // has the value changed?
        if( _progressPercentage == value )
          return;

        _progressPercentage = value;

        OnPropertyChanged( "ProgressPercentage" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether the installation process has been paused.
    /// </summary>
    public bool IsPaused
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets a value indicating whether the installation process has been cancelled.
    /// </summary>
    public bool IsCancelled
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the error that occured during the installation.
    /// </summary>
    public Exception ExecutionError
    {
      get
      {
        return _executionError;
      }
      set
      {
        // Has the value changed?
        if( _executionError == value )
          return;

        _executionError = value;

        OnPropertyChanged( "ExecutionError" );
      }
    }

    /// <summary>
    /// Gets the current action being executed.
    /// </summary>
    public InstallerActionBase CurrentAction
    {
      get
      {
        return _currentAction;
      }
      private set
      {
        // Has the value changed?
        if( _currentAction == value )
          return;

        _currentAction = value;

        OnPropertyChanged( "CurrentAction" );
      }
    }

    /// <summary>
    /// Gets a value indicating whether a reboot is required by at least one
    /// of the actions.
    /// </summary>
    public bool RebootRequired
    {
      get;
      private set;
    }

    public bool IsLicenseAgreementAccepted
    {
      get
      {
        return _isLicenseAgreementAccepted;
      }
      set
      {
        if( _isLicenseAgreementAccepted == value )
          return;

        _isLicenseAgreementAccepted = value;

        OnPropertyChanged( "IsLicenseAgreementAccepted" );
      }
    }

    /// <summary>
    /// Gets the filename of the log containing details
    /// about the installation proceess.
    /// </summary>
    public string InstallationLogFilename
    {
      get;
      private set;
    }

    /// <summary>
    /// Specifies if there is any link to the installation log.
    /// </summary>
    public bool HasInstallationLog
    {
      get
      {
        return !String.IsNullOrEmpty( InstallationLogFilename );
      }
    }

    private ObservableCollection<ApplicationToLaunchDefinition> m_applicationsToLaunch =
      new ObservableCollection<ApplicationToLaunchDefinition>();

    /// <summary>
    /// Gets the collection of applications that can be launched from the installer.
    /// </summary>
    public ObservableCollection<ApplicationToLaunchDefinition> ApplicationsToLaunch
    {
      get
      {
        return m_applicationsToLaunch;
      }
    }

    /// <summary>
    /// Specifies if there is any application to launch from the installer.
    /// </summary>
    public bool HasApplicationsToLaunch
    {
      get
      {
        return m_applicationsToLaunch.Count > 0;
      }
    }

    /// <summary>
    /// Fills the list of applications that can be launched from the
    /// successfully installed packages.
    /// </summary>
    public void PrepareApplicationsToLaunchList()
    {
      // Only InstallPackageAction entries without an error contribute. Each definition has the
      // action's InstallLocation written into it, changing the same objects in place.
      m_applicationsToLaunch.Clear();

      foreach( InstallerActionBase action in m_installerActions )
      {
        if( action is InstallPackageAction )
        {
          if( !action.HasExecutionError && ( action.ApplicationsToLaunch != null ) )
          {
            foreach( ApplicationToLaunchDefinition applicationToLaunch in
              action.ApplicationsToLaunch )
            {
              applicationToLaunch.InstallationLocation = action.InstallLocation;

              m_applicationsToLaunch.Add( applicationToLaunch );
            }
          }
        }
      }

      OnPropertyChanged( "ApplicationsToLaunch" );
      OnPropertyChanged( "HasApplicationsToLaunch" );
    }

    /// <summary>
    /// Gets a value indicating whether the system has internet connectivity.
    /// </summary>
    public bool HasInternetConnectivity
    {
      get
      {
        return _hasInternetConnectivity;
      }
    }

    #endregion

    #region Private Methods (27) 

    /// <summary>
    /// Values that aren't bool are ignored, and nothing is raised when the value is unchanged.
    /// </summary>
    private void SetHasInternetConnectivity( object args )
    {
      if( ( args == null ) || !( args is bool ) )
        return;

      bool newHasInternetConnectivityValue = ( bool )args;

      if( _hasInternetConnectivity == newHasInternetConnectivityValue )
        return;

      _hasInternetConnectivity = newHasInternetConnectivityValue;
      OnPropertyChanged( "HasInternetConnectivity" );

      //because notices depends on connectivity
      OnPropertyChanged( "Notices" );
      OnPropertyChanged( "HasNotices" );
    }

    private void StartInternetConnectivityChecker()
    {
      m_checkInternetConnectivityAsyncOp = AsyncOperationManager.CreateOperation( null );
      m_executeCheckForInternetConnectivityDelegate.BeginInvoke( null, null );
    }

    /// <summary>
    /// Polls every 100 ms for as long as the operation accepts posts; the loop ends only when Post
    /// throws, which it does after CompleteExecution calls OperationCompleted.
    /// </summary>
    private void CheckForInternetConnectivity()
    {
      while( true )
      {
        WininetInternetGetConnectedStateFlags connectionState = 0;
        bool hasConnectivity = WininetImports.InternetGetConnectedState( out connectionState, 0 );

        try
        {
          m_checkInternetConnectivityAsyncOp.Post( m_setHasInternetConnectivityCallback, hasConnectivity );
        }
        catch
        {
          break;
        }

        Thread.Sleep( 100 );
      }
    }

    /// <summary>
    /// Gets the compressed installation log file
    /// </summary>
    public byte[] GetCompressedLogFile()
    {
      // Returns an empty array when there is no log or reading it fails.
      byte[] zippedFile = new byte[ 0 ];

      if( this.HasInstallationLog )
      {
        try
        {
          using( FileStream inputFile = System.IO.File.OpenRead( this.InstallationLogFilename ) )
          {
            using( MemoryStream gzStream = new MemoryStream() )
            {
              using( GZipStream outputFile = new GZipStream( gzStream, CompressionMode.Compress ) )
              {
                int length = 4096;
                byte[] buffer = new byte[ length ];
                int numRead = 0;

                while( ( numRead = inputFile.Read( buffer, 0, buffer.Length ) ) > 0 )
                {
                  outputFile.Write( buffer, 0, numRead );
                }
              }

              // Read only after the GZipStream is disposed, so the compressed data is complete;
              // ToArray still works on the closed MemoryStream.
              zippedFile = gzStream.ToArray();
            }
          }
        }
        catch
        {
        }
      }

      return zippedFile;
    }
    /// <summary>
    /// Reset to default values the options about the installation locations.
    /// </summary>
    public void ResetToDefaults()
    {
      // Order matters: defaults first, then saved registry values override them, then
      // ConfigurePackages rebuilds the packages and pushes these values into them.
      this.RootInstallLocation = DefaultInstallLocation;
      this.RootSamplesInstallLocation = DefaultSamplesInstallLocation;
      this.ShouldInstallDesktopShortcut = true;
      this.ShouldIntegrateInVS2010 = true;

      ReadLastOptionsFromRegistry();

      ConfigurePackages();
    }

    /// <summary>
    /// Prepare the PackageConfigurations collection based on input data and system status.
    /// </summary>
    public void ConfigurePackages()
    {
      // Make sure the collection has been cleared before starting to add packages.
      int itemsCount = m_packageConfigurations.Count;
      // Backwards so RemoveAt doesn't shift the items still to visit; the handler is detached so
      // removed configurations no longer raise notices here.
      for( int itemIndex = itemsCount - 1; itemIndex >= 0; itemIndex-- )
      {
        m_packageConfigurations[ itemIndex ].PropertyChanged -= new PropertyChangedEventHandler( PackageConfiguration_PropertyChanged );
        m_packageConfigurations.RemoveAt( itemIndex );
      }

      // Read the package definitions data first so packages without definition data
      // can be removed from the installer definition data package definitions.
      itemsCount = m_installerDefinitionData.PackageDefinitions.Count;
      // A definition whose data file can't be read is removed from the definition data itself, so
      // later calls won't see it either.
      for( int itemIndex = itemsCount - 1; itemIndex >= 0; itemIndex-- )
      {
        PackageDefinition packageDefinition =
          m_installerDefinitionData.PackageDefinitions[ itemIndex ];

        if( !this.ReadPackageDefinitionData( packageDefinition ) )
        {
          m_installerDefinitionData.PackageDefinitions.RemoveAt( itemIndex );
        }
      }

      // Read the package configuration for the packages that remained.
      itemsCount = m_installerDefinitionData.PackageDefinitions.Count;
      for( int itemIndex = 0; itemIndex < itemsCount; itemIndex++ )
      {
        PackageConfiguration packageConfiguration =
          new PackageConfiguration( this, m_installerDefinitionData.PackageDefinitions[ itemIndex ] );
        this.ConfigurePackage( packageConfiguration );
        packageConfiguration.PropertyChanged += new PropertyChangedEventHandler( PackageConfiguration_PropertyChanged );

        m_packageConfigurations.Add( packageConfiguration );
      }

      // Needed because the property setters only propagate on change, and the new configurations
      // have not received these values yet.
      PropagateInstallLocation();
      PropagateSamplesInstallLocation();
      PropagateShouldIntegrateInVS2010();
      PropagateShouldInstallDesktopShortcut();
    }

    /// <summary>
    /// Prepare the InstallerActions list based on the PackageConfigurations list.
    /// </summary>
    public void PrepareInstallerActions()
    {
      // Only Install and Remove create actions, in PackageConfigurations order.
      m_installerActions.Clear();

      foreach( PackageConfiguration packageConfiguration in m_packageConfigurations )
      {
        switch( packageConfiguration.Action )
        {
          case InstallAction.Install:
            {
              m_installerActions.Add( new InstallPackageAction(
                packageConfiguration ) );
              break;
            }
          case InstallAction.Remove:
            {
              m_installerActions.Add( new RemovePackageAction(
                packageConfiguration ) );
              break;
            }
        }
      }
    }

    /// <summary>
    /// Start the installation process.
    /// </summary>
    public void ExecuteAsync()
    {
      // Ignored while running, after completion and with no actions. Nothing in this class sets
      // the state back to Pending, so a context runs its actions once.
      if( ( this.ExecutionState == ExecutionState.Completed ) ||
          ( this.ExecutionState == ExecutionState.Executing )
        || ( m_installerActions.Count == 0 ) )
        return;

      try
      {
        this.ExecutionState = ExecutionState.Executing;
        this.IsPaused = false;
        this.IsCancelled = false;

        // Enable msi logging.
        EnableMsiLogging();

        // Get a new AsyncOperation object.
        m_asyncOp = AsyncOperationManager.CreateOperation( null );

        // Start the actions execution on a new thread; an error raised there completes the execution.
        m_executeAsyncCoreDelegate.BeginInvoke( delegate( IAsyncResult result )
        {
          try
          {
            m_executeAsyncCoreDelegate.EndInvoke( result );
          }
          catch( Exception exception )
          {
            this.CompleteExecution( exception );
          }
        }, null );
      }
      catch( Exception exception )
      {
        this.CompleteExecution( exception );
      }
    }

    /// <summary>
    /// Cancel the installation process.
    /// </summary>
    public void CancelAsync()
    {
      // Set first so an action not yet started is completed with UserCancelledException in
      // ExecuteNextActionCore. Without a current action the whole execution completes at once.
      this.IsCancelled = true;

      // This will cancel the current action if any is being executed.
      if( this.CurrentAction != null )
      {
        this.CurrentAction.CancelAsync();
      }
      else
      {
        // Install cancelled at the action level, so the UserCancelledException
        // is thrown here instead of in the action itself.
        this.CompleteExecution( new UserCancelledException() );
      }
    }

    /// <summary>
    /// Pause the installation process.
    /// </summary>
    public void PauseAsync()
    {
      this.IsPaused = true;

      // This will pause the current action if any is being executed.
      if( this.CurrentAction != null )
      {
        this.CurrentAction.PauseAsync();
      }
    }

    /// <summary>
    /// Resume the installation process.
    /// </summary>
    public void ResumeAsync()
    {
      this.IsPaused = false;

      // This will resume the current action if any is being executed.
      if( this.CurrentAction != null )
      {
        this.CurrentAction.ResumeAsync();
      }
    }

    /// <summary>
    /// Report the current progress.
    /// </summary>
    /// <param name="progressPercentage">Percentage completed</param>
    public void ReportProgress( int progressPercentage )
    {
      // Posts without waiting; the handler runs later on the captured context. Before ExecuteAsync
      // it runs directly on the calling thread.
      ProgressChangedEventArgs eventArgs =
       new ProgressChangedEventArgs( progressPercentage, null );

      if( m_asyncOp != null )
      {
        m_asyncOp.Post( m_progressChangedCallback, eventArgs );
      }
      else
      {
        // Should not reach here, but just in case.
        m_progressChangedCallback( eventArgs );
      }
    }

    /// <summary>
    /// Completes the installation process.
    /// This method should only be called on the main thread.
    /// </summary>
    /// <param name="error">Exception that occurred, null otherwise.</param>
    public void CompleteExecution( Exception error )
    {
      // Complete the execution.
      AsyncCompletedEventArgs e =
       new AsyncCompletedEventArgs( error, error is UserCancelledException, null );

      if( m_asyncOp != null )
      {
        // Ends m_asyncOp, so later posts on it throw.
        m_asyncOp.PostOperationCompleted( m_executeCompletedCallback, e );
      }
      else
      {
        // Should not reach here, but just in case.
        m_executeCompletedCallback( e );
      }

      // Ending this operation stops the connectivity loop at its next Post. Its exception is
      // ignored because the operation may already be completed.
      if( m_checkInternetConnectivityAsyncOp != null )
      {
        try
        {
          m_checkInternetConnectivityAsyncOp.OperationCompleted();
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Event triggered when the current action's "CanCancel" property has
    /// changed.
    /// </summary>
    /// <param name="canCancel">The new value</param>
    public void ChangeCanCancel( bool canCancel )
    {
      CanCancelChangedEventArgs e = new CanCancelChangedEventArgs( canCancel );

      if( m_asyncOp != null )
      {
        // If we need to trigger this event, it must mean that we are currently in the executing
        // stage.
        m_asyncOp.Post( m_canCancelChangedCallback, e );
      }
      else
      {
        // Should not reach here, but just in case.
        m_canCancelChangedCallback( e );
      }
    }

    /// <summary>
    /// Reports a message to the user and returns the result.
    /// </summary>
    /// <param name="message">The message to report.</param>
    /// <param name="caption">The caption to use for the report.</param>
    /// <param name="messageBoxIcon">The type of icon to use for the report.</param>
    /// <param name="messageBoxButtons">The type of buttons to make available for the report.</param>
    /// <returns>The result of the report.</returns>
    public DialogResult ReportMessage(
      string message,
      string caption,
      MessageBoxIcon messageBoxIcon,
      MessageBoxButtons messageBoxButtons )
    {
      MessageReportedEventArgs eventArgs = new MessageReportedEventArgs(
        message,
        caption,
        messageBoxIcon,
        messageBoxButtons );

      if( m_asyncOp != null )
      {
        // This uses Send, unlike the method for reporting progress, because it needs
        // to wait for the message to finished being reported.
        m_asyncOp.SynchronizationContext.Send( m_messageReportedCallback, eventArgs );
      }
      else
      {
        // Should not reach here, but just in case.
        m_messageReportedCallback( eventArgs );
      }

      // Valid only because Send has returned after the handler set Result.
      return eventArgs.Result;
    }

    /// <summary>
    /// Read from the registry previous values of install locations and options.
    /// </summary>
    public void ReadLastOptionsFromRegistry()
    {
      // Each value has its own try so one unreadable value doesn't stop the others. Booleans are
      // stored as "True" or "False", which bool.Parse reads back.
      RegistryKey rootRegistryKey = null;
      try
      {
        string registryLocation =
          InstallerContext.ApplicationMainRegistryLocation +
          this.InstallConfigurationData.PackageName;

        rootRegistryKey = Registry.LocalMachine.OpenSubKey(
          registryLocation, RegistryKeyPermissionCheck.ReadSubTree );
        if( rootRegistryKey != null )
        {
          try
          {
            object valueObject = rootRegistryKey.GetValue( LastOptionInstallLocationValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              this.RootInstallLocation = value;
            }
          }
          catch
          {
          }

          try
          {
            object valueObject = rootRegistryKey.GetValue( LastOptionSamplesInstallLocationValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              this.RootSamplesInstallLocation = value;
            }
          }
          catch
          {
          }

          try
          {
            object valueObject = rootRegistryKey.GetValue( LastOptionShouldIntegrateInVS2010ValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              this.ShouldIntegrateInVS2010 = bool.Parse( value );
            }
          }
          catch
          {
          }

          try
          {
            object valueObject = rootRegistryKey.GetValue( LastOptionShouldInstallDesktopShortcutValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              this.ShouldInstallDesktopShortcut = bool.Parse( value );
            }
          }
          catch
          {
          }
        }
      }
      catch
      {
      }
      finally
      {
        if( rootRegistryKey != null )
        {
          rootRegistryKey.Close();
          rootRegistryKey = null;
        }
      }
    }

    /// <summary>
    /// Save in the registry the last installation locations and options.
    /// </summary>
    public void SaveLastInstallDirectoriesToRegistry()
    {
      RegistryKey rootRegistryKey = null;
      try
      {
        string registryLocation =
          InstallerContext.ApplicationMainRegistryLocation +
          this.InstallConfigurationData.PackageName;

        // Writing under HKLM can fail without write access; such failures are ignored.
        rootRegistryKey = Registry.LocalMachine.CreateSubKey( registryLocation, RegistryKeyPermissionCheck.ReadWriteSubTree );
        if( rootRegistryKey != null )
        {
          rootRegistryKey.SetValue( LastOptionInstallLocationValueName, this.RootInstallLocation );
          rootRegistryKey.SetValue( LastOptionSamplesInstallLocationValueName, this.RootSamplesInstallLocation );
          // A bool is stored as the string "True" or "False".
          rootRegistryKey.SetValue( LastOptionShouldIntegrateInVS2010ValueName, this.ShouldIntegrateInVS2010 );
          rootRegistryKey.SetValue( LastOptionShouldInstallDesktopShortcutValueName, this.ShouldInstallDesktopShortcut );
        }
      }
      catch
      {
      }
      finally
      {
        if( rootRegistryKey != null )
        {
          rootRegistryKey.Close();
          rootRegistryKey = null;
        }
      }
    }

    #endregion

    #region EventHandlers (5) 

    private void PackageConfiguration_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      // Case-insensitive match on the property name.
      if( string.Compare( e.PropertyName, "Action", true ) == 0 )
      {
        // because notices depends on install action
        this.OnPropertyChanged( "Notices" );
        this.OnPropertyChanged( "HasNotices" );
      }
    }

    private void Action_CanCancelChanged( object sender, CanCancelChangedEventArgs e )
    {
      this.ChangeCanCancel( e.CanCancel );
    }

    /// <summary>
    /// Handlers are detached first so a finished action no longer feeds events into the context.
    /// </summary>
    private void Action_ExecuteCompleted( object sender, InstallerActionBaseAsyncCompletedEventArgs e )
    {
      // Remove handlers
      this.CurrentAction.CanCancelChanged -= new CanCancelChangedEventHandler( Action_CanCancelChanged );
      this.CurrentAction.ExecuteCompleted -= new InstallerActionBaseAsyncCompletedEventHandler( Action_ExecuteCompleted );
      this.CurrentAction.MessageReported -= new EventHandler<MessageReportedEventArgs>( Action_MessageReported );

      // Any action needing a reboot keeps the flag set for the whole run.
      this.RebootRequired |= e.RebootRequired;

      // are there more actions to execute ?
      if( m_currentActionIndex + 1 < m_installerActions.Count )
      {
        this.ExecuteNextActionCore();
      }
      else
      {
        // Install was completed, there is no need to check any flag.
        this.CompleteExecution( this.IsCancelled ? new UserCancelledException() : null );
      }
    }

    private void Action_MessageReported( object sender, MessageReportedEventArgs e )
    {
      // Blocks the action's thread until the user has answered.
      e.Result = ReportMessage( e.Message, e.Caption, e.MessageBoxIcon, e.MessageBoxButtons );
    }

    #endregion

    #region PrivateMethods (6) 

    /// <summary>
    /// Examine what is currently installed and prepares the action to take
    /// for this particular configuration.
    /// </summary>
    /// <param name="packageConfiguration">The package configuration to prepare the action for.</param>
    private void ConfigurePackage( PackageConfiguration packageConfiguration )
    {
      // Find all installed versions, normally there should only be one.
      List<string> productCodes = MsiHelper.FindRelatedProducts( packageConfiguration.UpgradeCode );

      // Each related product starts again from NotInstalled, so with several installed products
      // the last one examined decides. With none, the configuration keeps its initial values.
      foreach( string productCode in productCodes )
      {
        // Get installed version.
        Version currentVersion;
        // Get package code of the installed package.
        string currentPackageCode;

        // Products whose version or package code can't be read are skipped.
        if( MsiHelper.TryGetVersion( productCode, out currentVersion ) &&
          MsiHelper.TryGetPackageCode( productCode, out currentPackageCode ) )
        {
          // Set the initial configuration, if multiple versions are installed, this
          // will be overridden by the correct one.
          packageConfiguration.State = InstallState.NotInstalled;
          packageConfiguration.UpgradeType = UpgradeType.None;
          packageConfiguration.VersionToUpgrade = null;

          // Same package code? (Same exact MSI)
          if( string.Compare( packageConfiguration.PackageCode, currentPackageCode, true ) == 0 )
          {
            this.ConfigureInstalledPackage( packageConfiguration );
          }
          else
          {
            // Same product code?
            if( string.Compare( packageConfiguration.ProductCode, productCode, true ) != 0 )
            {
              // Major upgrade.
              this.ConfigureMajorUpgrade( packageConfiguration, currentVersion );
            }
            else
            {
              // Same complete version?
              if( packageConfiguration.ProductVersionComplete != currentVersion )
              {
                // Minor upgrade.
                this.ConfigureMinorUpgrade( packageConfiguration, currentVersion );
              }
              else
              {
                // Small update.
                this.ConfigureSmallUpdate( packageConfiguration, currentVersion );
              }
            }
          }
        }
      }
    }

    private void ConfigureInstalledPackage( PackageConfiguration packageConfiguration )
    {
      packageConfiguration.State = InstallState.Installed;
      packageConfiguration.UpgradeType = UpgradeType.None;
      packageConfiguration.VersionToUpgrade = null;
      packageConfiguration.Action = InstallAction.None;

      ReadPackageInstallDirectoriesFromRegistry( packageConfiguration );
    }

    private void ConfigureMajorUpgrade( PackageConfiguration packageConfiguration, Version installedVersion )
    {
      // NOTE:
      // 
      // This method will not configure the package configuration
      // for major upgrades if the product supports side-by-side installation.
      // This is because the package state of a configuration that supports
      // side-by-side is always NotInstalled.
      //
      if( packageConfiguration.SupportSideBySide )
        return;

      // Only an older package is refused; an equal version is treated as an upgrade.
      if( packageConfiguration.ProductVersionComplete < installedVersion )
      {
        packageConfiguration.State = InstallState.NewerVersionInstalled;
        packageConfiguration.UpgradeType = UpgradeType.None;
        packageConfiguration.VersionToUpgrade = null;
        packageConfiguration.Action = InstallAction.None;
      }
      else
      {
        packageConfiguration.State = InstallState.NotInstalled;
        packageConfiguration.UpgradeType = UpgradeType.MajorUpgrade;
        packageConfiguration.VersionToUpgrade = installedVersion;
      }
    }

    private void ConfigureMinorUpgrade( PackageConfiguration packageConfiguration, Version installedVersion )
    {
      if( packageConfiguration.ProductVersionComplete < installedVersion )
      {
        packageConfiguration.State = InstallState.NewerVersionInstalled;
        packageConfiguration.UpgradeType = UpgradeType.None;
        packageConfiguration.VersionToUpgrade = null;
        packageConfiguration.Action = InstallAction.None;
      }
      else
      {
        packageConfiguration.State = InstallState.NotInstalled;
        packageConfiguration.UpgradeType = UpgradeType.MinorUpgrade;
        packageConfiguration.VersionToUpgrade = installedVersion;

        // Minor upgrades keep the installed directories, which PropagateInstallLocation then
        // leaves untouched.
        this.ReadPackageInstallDirectoriesFromRegistry( packageConfiguration );
      }
    }

    private void ConfigureSmallUpdate( PackageConfiguration packageConfiguration, Version installedVersion )
    {
      packageConfiguration.State = InstallState.NotInstalled;
      packageConfiguration.UpgradeType = UpgradeType.SmallUpdate;
      packageConfiguration.VersionToUpgrade = installedVersion;

      this.ReadPackageInstallDirectoriesFromRegistry( packageConfiguration );
    }

    private void EnableMsiLogging()
    {
      // Enable the MSI logging.

      try
      {
        // A random name next to this assembly, e.g. "a1b2c3d4.e5f" becomes "a1b2c3d4.log".
        // Failures are ignored, so logging is best effort.
        this.InstallationLogFilename = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location )
          + @"\" + Path.GetFileNameWithoutExtension( Path.GetRandomFileName() ) + ".log";

        string logdir = Path.GetDirectoryName( this.InstallationLogFilename );
        if( !Directory.Exists( logdir ) )
          Directory.CreateDirectory( logdir );

        MsiImports.MsiEnableLog(
          MsiInstallLogMode.FatalExit |
          MsiInstallLogMode.Error |
          MsiInstallLogMode.Warning |
          MsiInstallLogMode.User |
          MsiInstallLogMode.Info |
          MsiInstallLogMode.ResolveSource |
          MsiInstallLogMode.OutOfDiskSpace |
          MsiInstallLogMode.ActionStart |
          MsiInstallLogMode.ActionData |
          MsiInstallLogMode.CommonData |
          MsiInstallLogMode.PropertyDump |
          MsiInstallLogMode.Verbose,
          this.InstallationLogFilename,
          MsiInstallLogAttributes.Append );
      }
      catch
      {
      }
    }

    #region Methods Called on the Execution Thread

    private delegate void ExecuteAsyncCoreDelegate();

    private void ExecuteNextActionCore()
    {
      // Pre-increment: the first call selects index 0.
      this.CurrentAction = m_installerActions[ ++m_currentActionIndex ];

      // Add handlers
      this.CurrentAction.CanCancelChanged += new CanCancelChangedEventHandler( Action_CanCancelChanged );
      this.CurrentAction.ExecuteCompleted += new InstallerActionBaseAsyncCompletedEventHandler( Action_ExecuteCompleted );
      this.CurrentAction.MessageReported += new EventHandler<MessageReportedEventArgs>( Action_MessageReported );
      // Notify the beginning Progress, in percentage.
      this.ReportProgress( ( m_currentActionIndex * 100 ) / m_installerActions.Count );

      if( !this.IsCancelled )
      {
        this.CurrentAction.ExecuteAsync();
      }
      else
      {
        // After a cancel, remaining actions are still completed one by one with
        // UserCancelledException, so the chain reaches CompleteExecution.
        this.CurrentAction.CompleteExecution( new UserCancelledException(), false );
      }
    }

    #endregion

    #region Methods Called on the Main Thread

    SendOrPostCallback m_executeCompletedCallback;

    private void ExecuteCompletedCallback( object arg )
    {
      AsyncCompletedEventArgs eventArgs = ( AsyncCompletedEventArgs )arg;

      // Cancel and pause flags are cleared so a later read doesn't see a stale request;
      // ExecutionError is set before the event so handlers can read UserCancelled.
      this.ExecutionState = ExecutionState.Completed;
      this.IsCancelled = false;
      this.IsPaused = false;
      this.ExecutionError = eventArgs.Error;

      this.OnExecuteCompleted( eventArgs );
    }

    SendOrPostCallback m_progressChangedCallback;

    private void ProgressChangedCallback( object arg )
    {
      ProgressChangedEventArgs eventArgs = ( ProgressChangedEventArgs )arg;

      this.ProgressPercentage = eventArgs.ProgressPercentage;

      this.OnProgressChanged( eventArgs );
    }

    SendOrPostCallback m_canCancelChangedCallback;

    private void CanCancelChangedCallback( object arg )
    {
      CanCancelChangedEventArgs eventArgs = ( CanCancelChangedEventArgs )arg;

      this.CanCancel = eventArgs.CanCancel;

      this.OnCanCancelChanged( eventArgs );
    }

    SendOrPostCallback m_messageReportedCallback;

    private void MessageReportedCallback( object arg )
    {
      MessageReportedEventArgs eventArgs = ( MessageReportedEventArgs )arg;

      this.OnMessageReported( eventArgs );
    }

    #endregion

    #region Requirement Propagators 

    /// <summary>
    /// Only fresh installs and major upgrades take the root; a newer installed version gets an
    /// empty location; other upgrades keep the directories read from the registry.
    /// </summary>
    private void PropagateInstallLocation()
    {
      foreach( PackageConfiguration packageConfiguration in
        m_packageConfigurations )
      {
        switch( packageConfiguration.State )
        {
          case InstallState.NotInstalled:
            {
              if( packageConfiguration.UpgradeType == UpgradeType.None ||
                packageConfiguration.UpgradeType == UpgradeType.MajorUpgrade )
              {
                packageConfiguration.InstallLocation = this.RootInstallLocation;
              }

              break;
            }
          case InstallState.NewerVersionInstalled:
            {
              packageConfiguration.InstallLocation = string.Empty;

              break;
            }
        }
      }
    }

    /// <summary>
    /// Same rules as PropagateInstallLocation, for the samples directory.
    /// </summary>
    private void PropagateSamplesInstallLocation()
    {
      foreach( PackageConfiguration packageConfiguration in
        m_packageConfigurations )
      {
        switch( packageConfiguration.State )
        {
          case InstallState.NotInstalled:
            {
              if( packageConfiguration.UpgradeType == UpgradeType.None
                || packageConfiguration.UpgradeType == UpgradeType.MajorUpgrade )
              {
                packageConfiguration.SamplesInstallLocation = this.RootSamplesInstallLocation;
              }

              break;
            }
          case InstallState.NewerVersionInstalled:
            {
              packageConfiguration.SamplesInstallLocation = string.Empty;

              break;
            }
        }
      }
    }

    private void PropagateShouldIntegrateInVS2010()
    {
      foreach( PackageConfiguration packageConfiguration in
        m_packageConfigurations )
      {
        packageConfiguration.ShouldIntegrateInVS2010 = this.ShouldIntegrateInVS2010;
      }
    }

    private void PropagateShouldInstallDesktopShortcut()
    {
      foreach( PackageConfiguration packageConfiguration in
        m_packageConfigurations )
      {
        packageConfiguration.ShouldInstallDesktopShortcut = this.ShouldInstallDesktopShortcut;
      }
    }

    #endregion

    /// <summary>
    /// Reads any already installed directories from the registry and updates
    /// the <see cref="PackageConfiguration"/> objects with these locations.
    /// </summary>
    private void ReadPackageInstallDirectoriesFromRegistry( PackageConfiguration packageConfiguration )
    {
      RegistryKey productRegistryKey = null;
      try
      {
        // Key path built from product name and version with invariant formatting.
        string registryLocation = string.Format(
          CultureInfo.InvariantCulture,
          @"{0}\{1}\{2}",
          ApplicationMainRegistryLocation,
          packageConfiguration.ProductName,
          packageConfiguration.ProductVersion );

        productRegistryKey = Registry.LocalMachine.OpenSubKey(
          registryLocation, RegistryKeyPermissionCheck.ReadSubTree );

        if( productRegistryKey != null )
        {
          try
          {
            object valueObject = productRegistryKey.GetValue( PackageRegistryInstallDirValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              packageConfiguration.InstallLocation = value;
            }
          }
          catch
          {
          }

          try
          {
            object valueObject = productRegistryKey.GetValue( PackageRegistrySamplesInstallDirValueName, string.Empty );

            // This registry is machine wide and could have been created by 
            // newer versions of the product, so the value data type can't 
            // be reliably checked here.
            string value = ( valueObject == null ) ? null : valueObject.ToString();

            if( !string.IsNullOrEmpty( value ) )
            {
              packageConfiguration.SamplesInstallLocation = value;
            }
          }
          catch
          {
          }
        }
      }
      catch
      {
      }
      finally
      {
        if( productRegistryKey != null )
        {
          productRegistryKey.Close();
          productRegistryKey = null;
        }
      }
    }
    /// <summary>
    /// Returns false on any failure, including a missing file or XML that doesn't deserialize, so
    /// the caller drops the definition.
    /// </summary>
    private bool ReadPackageDefinitionData( PackageDefinition packageDefinition )
    {
      try
      {
        string packageDefinitionDataFilename = packageDefinition.PackageDefinitionDataFilename;

        PackageDefinitionData packageDefinitionData;
        using( FileStream installPackageDefinitionFile = System.IO.File.OpenRead( packageDefinitionDataFilename ) )
        {
          XmlSerializer packageDefinitionDataDeserializer = new XmlSerializer(
            typeof( PackageDefinitionData ) );

          packageDefinitionData = ( PackageDefinitionData )packageDefinitionDataDeserializer.Deserialize( installPackageDefinitionFile );
        }

        packageDefinition.PackageDefinitionData = packageDefinitionData;

        return true;
      }
      catch
      {
        // Unable to read package definition data.
        return false;
      }
    }

    #endregion

    #region Private Delegates (1) 

    private delegate void ExecuteCheckForInternetConnectivity();

    #endregion

    #region IDataErrorInfo Members

    /// <summary>
    /// Gets a value indicating whether this object has some fields in error.
    /// </summary>
    public bool HasFieldsInError
    {
      get
      {
        return !String.IsNullOrEmpty( ( ( IDataErrorInfo )this ).Error );
      }
    }

    /// <summary>
    /// Joins both messages with a line break; empty when both locations are set.
    /// </summary>
    string IDataErrorInfo.Error
    {
      get
      {
        bool installLocationIsEmpty = String.IsNullOrEmpty( this.RootInstallLocation );
        bool samplesInstallLocationIsEmpty = String.IsNullOrEmpty( this.RootSamplesInstallLocation );
        string validationErrorMessage = String.Empty;

        StringBuilder errorMessage = new StringBuilder();

        if( installLocationIsEmpty )
        {
          if( errorMessage.Length > 0 )
          {
            errorMessage.AppendLine();
          }

          errorMessage.Append( Resources.InstallerContextInstallLocationFieldMissing );
        }

        if( samplesInstallLocationIsEmpty )
        {
          if( errorMessage.Length > 0 )
          {
            errorMessage.AppendLine();
          }

          errorMessage.Append( Resources.InstallerContextSamplesInstallLocationFieldMissing );
        }

        if( errorMessage.Length > 0 )
        {
          validationErrorMessage = String.Format(
            Resources.InstallerContextValidationError, errorMessage.ToString() );
        }

        return validationErrorMessage;
      }
    }

    /// <summary>
    /// Only the two location properties are validated; other names give an empty string.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        string error = String.Empty;

        switch( columnName )
        {
          case "RootInstallLocation":
            {
              if( String.IsNullOrEmpty( this.RootInstallLocation ) )
              {
                error = Resources.InstallerContextInstallLocationFieldMissingDetail;
              }

              break;
            }
          case "RootSamplesInstallLocation":
            {
              if( String.IsNullOrEmpty( this.RootSamplesInstallLocation ) )
              {
                error = Resources.InstallerContextSamplesInstallLocationFieldMissingDetail;
              }

              break;
            }
        }

        return error;
      }
    }

    #endregion
  }
}
