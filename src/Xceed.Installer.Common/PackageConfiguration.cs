/*
 * Holds the per-package choices and status, layered over a PackageDefinition, and reports changes
 * through PropertyChanged. Product identity values are read straight from the definition's
 * PackageDefinitionData and come back null while that data is unset. Locations, options, action,
 * state and upgrade details are stored here and raise events only when they actually change.
 * Notices is rebuilt on every read from Action, UpgradeType, VersionToUpgrade and the context's
 * connectivity, so each of those also announces Notices and HasNotices.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using Xceed.Installer.Common.Properties;

namespace Xceed.Installer.Common
{
  [Serializable()]
  public class PackageConfiguration : INotifyPropertyChanged
  {
    #region Private Fields

    #region Configuration-related fields
    private string _installLocation;
    private string _samplesInstallLocation;

    private bool _shouldIntegrateInVS2010;
    private bool _shouldInstallDesktopShortcut;
    #endregion

    #region Installation state-related fields
    /// <summary>
    /// The starting values are set by InitializeFromPackageDefinition during construction, not by
    /// field defaults.
    /// </summary>
    private InstallAction _action;
    private InstallState _state;

    private UpgradeType _upgradeType;
    private Version _versionToUpgrade;
    #endregion

    /// <summary>
    /// Read for HasInternetConnectivity. The constructor subscribes to its PropertyChanged and
    /// nothing here unsubscribes, so the context keeps this object reachable while the context
    /// lives.
    /// </summary>
    private InstallerContext m_installerContext;
    /// <summary>
    /// Set only in the constructor after a null check; every definition-backed property reads
    /// through it.
    /// </summary>
    private PackageDefinition m_relatedPackageDefinition;
    #endregion

    public PackageConfiguration( InstallerContext installerContext, PackageDefinition relatedPackageDefinition )
    {
      if( installerContext == null )
        throw new ArgumentNullException( "installerContext" );

      if( relatedPackageDefinition == null )
        throw new ArgumentNullException( "relatedPackageDefinition" );

      m_installerContext = installerContext;
      // Lets connectivity changes in the shared context refresh Notices here; see
      // InstallerContext_PropertyChanged.
      m_installerContext.PropertyChanged += new PropertyChangedEventHandler( InstallerContext_PropertyChanged );

      m_relatedPackageDefinition = relatedPackageDefinition;
      // Runs the Action and State setters, so a default that differs from a field's zero value
      // fires PropertyChanged, though no one can have subscribed yet.
      this.InitializeFromPackageDefinition( relatedPackageDefinition );
    }

    #region Public Properties

    #region PackageDefinition-related properties
    /// <summary>
    /// Like the other identity properties below, returns null rather than throwing while the
    /// definition's PackageDefinitionData is unset.
    /// </summary>
    public string ProductName
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.ProductName;

        return null;
      }
    }

    /// <summary>
    /// Read from the definition itself, so unlike ProductName it does not depend on
    /// PackageDefinitionData.
    /// </summary>
    public string ProductDescription
    {
      get { return m_relatedPackageDefinition.ProductDescription; }
    }

    public string ProductVersion
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.ProductVersion;

        return null;
      }
    }

    /// <summary>
    /// Parses the string on every read; an unset, null or malformed value gives null. For example,
    /// "10.3.19076" becomes 10.3.19076, while "10" and "10.3 beta" both throw inside the try block
    /// and yield null.
    /// </summary>
    public Version ProductVersionComplete
    {
      get
      {
        try
        {
          if( m_relatedPackageDefinition.PackageDefinitionData != null )
            return new Version( m_relatedPackageDefinition.PackageDefinitionData.ProductVersionComplete );

          return null;
        }
        catch
        {
          return null;
        }
      }
    }

    public string PackageCode
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.PackageCode;

        return null;
      }
    }

    public string ProductCode
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.ProductCode;

        return null;
      }
    }

    public string UpgradeCode
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.UpgradeCode;

        return null;
      }
    }

    public bool SupportSideBySide
    {
      get { return m_relatedPackageDefinition.SupportSideBySide; }
    }

    public bool DownloadFromTheWeb
    {
      get { return m_relatedPackageDefinition.DownloadFromTheWeb; }
    }

    public string PackageWebLocation
    {
      get { return m_relatedPackageDefinition.PackageWebLocation; }
    }

    /// <summary>
    /// Returns the definition's own list, so changes made through it alter the definition.
    /// </summary>
    public List<string> SubProducts
    {
      get { return m_relatedPackageDefinition.SubProducts; }
    }
    /// <summary>
    /// Requires the definition's SubProducts to be non-null; an empty list gives false.
    /// </summary>
    public bool HasSubProducts
    {
      get { return ( this.SubProducts.Count > 0 ); }
    }

    public List<ApplicationToLaunchDefinition> ApplicationsToLaunch
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.ApplicationsToLaunch;

        return null;
      }
    }

    public string PackageFilename
    {
      get
      {
        if( m_relatedPackageDefinition.PackageDefinitionData != null )
          return m_relatedPackageDefinition.PackageDefinitionData.PackageFilename;

        return null;
      }
    }
    #endregion

    #region Configuration-related properties
    /// <summary>
    /// These setters compare before storing, so assigning the current value raises nothing. The
    /// comparison is ordinal, so null versus "" and "C:\Prog" versus "c:\prog" both count as
    /// changes.
    /// </summary>
    public string InstallLocation
    {
      get { return _installLocation; }
      set
      {
        if( _installLocation == value )
          return;

        _installLocation = value;
        this.OnPropertyChanged( "InstallLocation" );
      }
    }

    public string SamplesInstallLocation
    {
      get { return _samplesInstallLocation; }
      set
      {
        if( _samplesInstallLocation == value )
          return;

        _samplesInstallLocation = value;
        this.OnPropertyChanged( "SamplesInstallLocation" );
      }
    }

    public bool ShouldIntegrateInVS2010
    {
      get { return _shouldIntegrateInVS2010; }
      set
      {
        if( value == _shouldIntegrateInVS2010 )
          return;

        _shouldIntegrateInVS2010 = value;
        this.OnPropertyChanged( "ShouldIntegrateInVS2010" );
      }
    }

    public bool ShouldInstallDesktopShortcut
    {
      get { return _shouldInstallDesktopShortcut; }
      set
      {
        if( value == _shouldInstallDesktopShortcut )
          return;

        _shouldInstallDesktopShortcut = value;
        this.OnPropertyChanged( "ShouldInstallDesktopShortcut" );
      }
    }
    #endregion

    #region Installation state-related properties
    public PackageDefinition PackageDefinition
    {
      get { return m_relatedPackageDefinition; }
    }

    /// <summary>
    /// Builds the whole Notices collection only to count it, so it tracks the same inputs at the
    /// same cost on every read.
    /// </summary>
    public bool HasNotices
    {
      get { return ( this.Notices.Count > 0 ); }
    }

    /// <summary>
    /// Returns a fresh collection each time, so items a caller adds are lost and listeners re-read
    /// it after a Notices event. Example: with Action Install, DownloadFromTheWeb true and no
    /// connectivity, the result holds the connectivity notice. If UpgradeType is also something
    /// other than None, both notices appear, in that order.
    /// </summary>
    public ObservableCollection<string> Notices
    {
      get
      {
        ObservableCollection<string> notices = new ObservableCollection<string>();

        if( ( this.Action == InstallAction.Install ) && this.DownloadFromTheWeb && !m_installerContext.HasInternetConnectivity )
        {
          notices.Add( string.Format( Resources.NoticeNoInternetConnection, this.ProductName, this.ProductVersion ) );
        }

        // VersionToUpgrade or ProductVersionComplete may be null here; string.Format renders a
        // null argument as empty text.
        if( ( this.Action == InstallAction.Install ) && ( this.UpgradeType != UpgradeType.None ) )
        {
          notices.Add( string.Format( Resources.NoticePackageWillBeUpgraded, this.ProductName, this.VersionToUpgrade, this.ProductVersionComplete ) );
        }

        return notices;
      }
    }

    public bool HasInternetConnectivity
    {
      get { return m_installerContext.HasInternetConnectivity; }
    }

    public InstallAction Action
    {
      get { return _action; }

      set
      {
        if( value == _action )
          return;

        _action = value;
        this.OnPropertyChanged( "Action" );
        // Notices and HasNotices are computed from Action, so listeners are told to re-read them.
        this.OnPropertyChanged( "Notices" );
        this.OnPropertyChanged( "HasNotices" );
      }
    }

    /// <summary>
    /// Announces only itself, because Notices does not depend on State.
    /// </summary>
    public InstallState State
    {
      get { return _state; }

      set
      {
        if( value == _state )
          return;

        _state = value;
        this.OnPropertyChanged( "State" );
      }
    }

    public UpgradeType UpgradeType
    {
      get { return _upgradeType; }
      set
      {
        if( value == _upgradeType )
          return;

        _upgradeType = value;
        this.OnPropertyChanged( "UpgradeType" );
        // Same reason as for Action: the upgrade notice reads UpgradeType.
        this.OnPropertyChanged( "Notices" );
        this.OnPropertyChanged( "HasNotices" );
      }
    }


    public Version VersionToUpgrade
    {
      get { return _versionToUpgrade; }
      set
      {
        // Version's == compares component values, so assigning an equal but separate Version
        // instance raises no event.
        if( value == _versionToUpgrade )
          return;

        _versionToUpgrade = value;
        this.OnPropertyChanged( "VersionToUpgrade" );
        this.OnPropertyChanged( "Notices" );
        this.OnPropertyChanged( "HasNotices" );
      }
    }
    #endregion
    #endregion

    #region Private Methods
    /// <summary>
    /// Matches the property name case-insensitively and ignores every other name, including null or
    /// empty. On a match it re-raises the change under this object's own HasInternetConnectivity,
    /// then Notices and HasNotices, because the connectivity notice depends on it.
    /// </summary>
    private void InstallerContext_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if( string.Compare( "HasInternetConnectivity", e.PropertyName, true ) == 0 )
      {
        this.OnPropertyChanged( "HasInternetConnectivity" );
        this.OnPropertyChanged( "Notices" );
        this.OnPropertyChanged( "HasNotices" );
      }
    }

    /// <summary>
    /// Every configuration starts as not installed with the definition's default action; nothing
    /// else in this class changes Action or State.
    /// </summary>
    private void InitializeFromPackageDefinition( PackageDefinition packageDefinition )
    {
      this.Action = packageDefinition.DefaultInstallAction;
      this.State = InstallState.NotInstalled;
    }
    #endregion

    #region INotifyPropertyChanged Members
    /// <summary>
    /// Keeps subscribers out of binary serialization, so a deserialized instance starts with no
    /// handlers.
    /// </summary>
    [field: NonSerialized()]
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    /// <summary>
    /// Does nothing when no handler is attached; derived classes can override it to react to
    /// changes.
    /// </summary>
    protected virtual void OnPropertyChanged( string propertyName )
    {
      if( this.PropertyChanged != null )
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
    }
  }
}
