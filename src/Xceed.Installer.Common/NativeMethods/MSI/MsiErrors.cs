/*
 * Names the results that the imported Windows Installer functions return, each with a readable
 * Description attribute that reflection can fetch for messages. The success codes come first: 0,
 * then 1641 and 3010, which involve a restart. The rest are failures, with UserExit meaning the
 * user cancelled. A returned number with no entry here still converts to this enum as an unnamed
 * value.
 */
using System.ComponentModel;

namespace Xceed.Installer.Common
{
  /// <summary>
  /// The uint underlying type matches the native unsigned return, so the imports can declare this
  /// enum directly as their return type.
  /// </summary>
  public enum MsiErrors : uint
  {
    /// <summary>
    /// RemovePackageAction completes with no error and no reboot flag for this code and for
    /// SuccessRebootInitiated.
    /// </summary>
    [Description( "The operation completed successfully." )]
    Success = 0,

    /// <summary>
    /// A restart is already under way, so RemovePackageAction passes false for the reboot flag, as
    /// it does for Success.
    /// </summary>
    [Description( "The requested operation completed successfully. The system will be restarted so the changes can take effect." )]
    SuccessRebootInitiated = 1641,

    /// <summary>
    /// The only code for which RemovePackageAction passes true as the reboot flag.
    /// </summary>
    [Description( "The requested operation is successful. Changes will not be effective until the system is rebooted." )]
    SuccessRebootRequired = 3010,

    /// <summary>
    /// From here down every entry is a failure. RemovePackageAction wraps all of them except
    /// UserExit, along with any unnamed value, in WindowsInstallerException.
    /// </summary>
    [Description( "The Windows Installer Service could not be accessed. This can occur if the Windows Installer is not correctly installed. Contact your support personnel for assistance." )]
    ServiceFailure = 1601,

    /// <summary>
    /// RemovePackageAction turns this code into UserCancelledException, so a cancel can be told
    /// apart from other failures.
    /// </summary>
    [Description( "User cancel installation." )]
    UserExit = 1602,

    [Description( "Fatal error during installation." )]
    Failure = 1603,

    [Description( "Installation suspended, incomplete." )]
    Suspend = 1604,

    /// <summary>
    /// Shares 1605 with UnknownProduct in MsiGetProductInfoReturnValues, so a cast between the two
    /// enums keeps the name.
    /// </summary>
    [Description( "This action is only valid for products that are currently installed." )]
    UnknownProduct = 1605,

    [Description( "Feature ID not registered." )]
    UnknownFeature = 1606,

    [Description( "Component ID not registered." )]
    UnknownComponent = 1607,

    /// <summary>
    /// Same number, 1608, as UnknownProperty in MsiGetProductInfoReturnValues.
    /// </summary>
    [Description( "Unknown property." )]
    UnknownProperty = 1608,

    [Description( "Handle is in an invalid state." )]
    InvalidHandleState = 1609,

    /// <summary>
    /// 1610 also appears as BadConfiguration in both MsiEnumRelatedProductsReturnValues and
    /// MsiGetProductInfoReturnValues.
    /// </summary>
    [Description( "The configuration data for this product is corrupt. Contact your support personnel." )]
    BadConfiguration = 1610,

    [Description( "Component qualifier not present." )]
    IndexAbsent = 1611,

    [Description( "The installation source for this product is not available. Verify that the source exists and that you can access it." )]
    InstallSourceAbsent = 1612,

    [Description( "This installation package cannot be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service." )]
    PackageVersion = 1613,

    /// <summary>
    /// Distinct from UnknownProduct (1605); either one ends a removal in RemovePackageAction as a
    /// WindowsInstallerException carrying its own code.
    /// </summary>
    [Description( "Product is uninstalled." )]
    ProductUninstalled = 1614,

    [Description( "SQL query syntax invalid or unsupported." )]
    BadQuerySyntax = 1615,

    [Description( "Record field does not exist." )]
    InvalidField = 1616,

    /// <summary>
    /// 1617 has no entry between InvalidField and this one. A native 1617 becomes an unnamed value,
    /// takes the default branch in RemovePackageAction and prints as the number 1617.
    /// </summary>
    [Description( "Another program is being installed. Please wait until that installation is complete, and then try installing this software again." )]
    AlreadyRunning = 1618,

    [Description( "This installation package could not be opened. Verify that the package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer package." )]
    PackageOpenFailed = 1619,

    [Description( "This installation package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer package." )]
    PackageInvalid = 1620,

    [Description( "There was an error starting the Windows Installer service user interface. Contact your support personnel." )]
    UIFailure = 1621,

    [Description( "Error opening installation log file. Verify that the specified log file location exists and is writable." )]
    LogFailure = 1622,

    [Description( "This language of this installation package is not supported by your system." )]
    LanguageUnsupported = 1623,

    [Description( "Error applying transforms. Verify that the specified transform paths are valid." )]
    TransformFailure = 1624,

    [Description( "The system administrator has set policies to prevent this installation." )]
    PackageRejected = 1625,

    [Description( "Function could not be executed." )]
    FunctionNotCalled = 1626,

    [Description( "Function failed during execution." )]
    FunctionFailed = 1627,

    [Description( "Invalid or unknown table specified." )]
    InvalidTable = 1628,

    [Description( "Data supplied is of wrong type." )]
    DataTypeMismatch = 1629,

    [Description( "Data of this type is not supported." )]
    UnsupportedType = 1630,

    [Description( "The Windows Installer service failed to start. Contact your support personnel." )]
    CreateFailed = 1631,

    [Description( "The Temp folder is on a drive that is full or is inaccessible. Free up space on the drive or verify that you have write permission on the Temp folder." )]
    TempUnwritable = 1632,

    [Description( "This installation package is not supported by this processor type. Contact your product vendor." )]
    PlatformUnsupported = 1633,

    [Description( "Component not used on this machine" )]
    NotUsed = 1634,

    [Description( "This patch package could not be opened. Verify that the patch package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer patch package." )]
    PatchOpenFailed = 1635,

    [Description( "This patch package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer patch package." )]
    PatchInvalid = 1636,

    [Description( "This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service." )]
    PatchUnsupported = 1637,

    [Description( "Another version of this product is already installed. Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel." )]
    ProductVersion = 1638,

    [Description( "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help." )]
    InvalidCommandLine = 1639,

    /// <summary>
    /// Separate from RemoteProhibited (1645), although both concern remote sessions; each keeps its
    /// own description.
    /// </summary>
    [Description( "Only administrators have permission to add, remove, or configure server software during a Terminal services remote session. If you want to install or configure software on the server, contact your network administrator." )]
    RemoteDisallowed = 1640,

    /// <summary>
    /// Numbering resumes at 1642 because 1641 is declared near the top as SuccessRebootInitiated.
    /// </summary>
    [Description( "The upgrade patch cannot be installed by the Windows Installer service because the program to be upgraded may be missing, or the upgrade patch may update a different version of the program. Verify that the program to be upgraded exists on your computer and that you have the correct upgrade patch." )]
    PatchTargetNotFound = 1642,

    [Description( "The patch package is not permitted by software restriction policy." )]
    PatchPackageRejected = 1643,

    [Description( "One or more customizations are not permitted by software restriction policy." )]
    TransformRejected = 1644,

    [Description( "The Windows Installer does not permit installation from a Remote Desktop Connection." )]
    RemoteProhibited = 1645,

    [Description( "Uninstallation of the patch package is not supported." )]
    PatchRemovalUnsupported = 1646,

    [Description( "The patch is not applied to this product." )]
    UnknownPatch = 1647,

    [Description( "No valid sequence could be found for the set of patches." )]
    PatchNoSequence = 1648,

    [Description( "Patch removal was disallowed by policy." )]
    PatchRemovalDisallowed = 1649,

    [Description( "The XML patch data is invalid." )]
    InvalidPatchXml = 1650,

    [Description( "Windows Installer does not permit patching of managed advertised products. At least one feature of the product must be installed before applying the patch." )]
    PatchManagedAdvertisedProduct = 1651,

    [Description( "The Windows Installer service is not accessible in Safe Mode. Please try again when your computer is not in Safe Mode or you can use System Restore to return your machine to a previous good state." )]
    ServiceSafeBoot = 1652,

    /// <summary>
    /// The last entry; any higher code also stays unnamed and is handled like the gap at 1617.
    /// </summary>
    [Description( "Multi-package transaction cannot be run when rollback is disabled." )]
    RollbackDisabled = 1653,
  }
}
