/*
 * Holds a package's product identity as plain strings and a list: name, two version strings,
 * package, product and upgrade codes, a file name and applications to launch. PackageConfiguration
 * parses ProductVersionComplete into a Version and passes the rest through unchanged.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Installer.Common
{
  [Serializable]
  public class PackageDefinitionData
  {
    public string ProductName
    {
      get;
      set;
    }

    public string ProductVersion
    {
      get;
      set;
    }

    public string ProductVersionComplete
    {
      get;
      set;
    }

    public string PackageCode
    {
      get;
      set;
    }

    public string ProductCode
    {
      get;
      set;
    }

    public string UpgradeCode
    {
      get;
      set;
    }

    public string PackageFilename
    {
      get;
      set;
    }

    public List<ApplicationToLaunchDefinition> ApplicationsToLaunch
    {
      get;
      set;
    }
  }
}
