/*
 * Describes one package in serializable form: description text, side-by-side and web-download
 * switches, a web location, sub-products, the default action and a data file name.
 * PackageDefinitionData is skipped by XmlSerializer, so it stays null after XML reading until set,
 * and PackageConfiguration then reports its identity values as null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Xceed.Installer.Common
{
  [Serializable]
  public class PackageDefinition
  {
    public string ProductDescription
    {
      get;
      set;
    }

    public bool SupportSideBySide
    {
      get;
      set;
    }

    public InstallAction DefaultInstallAction
    {
      get;
      set;
    }

    public bool DownloadFromTheWeb
    {
      get;
      set;
    }

    public string PackageWebLocation
    {
      get;
      set;
    }

    public List<string> SubProducts
    {
      get;
      set;
    }

    public string PackageDefinitionDataFilename
    {
      get;
      set;
    }

    [XmlIgnore()]
    public PackageDefinitionData PackageDefinitionData
    {
      get;
      set;
    }
  }
}
