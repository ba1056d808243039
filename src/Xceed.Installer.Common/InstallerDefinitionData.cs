/*
 * Serializable container that pairs a package name with an observable list of package definitions;
 * the list starts empty.
 */
using System;
using System.Collections.ObjectModel;

namespace Xceed.Installer.Common
{
	[Serializable]
	public class InstallerDefinitionData
	{
		public string PackageName { get; set; }

		ObservableCollection<PackageDefinition> m_packageDefinitions = new ObservableCollection<PackageDefinition>();
		public ObservableCollection<PackageDefinition> PackageDefinitions { get { return m_packageDefinitions; } set { m_packageDefinitions = value; } }
	}
}
