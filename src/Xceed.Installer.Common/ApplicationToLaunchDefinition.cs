/*
 * Describes an application that can be launched after installation: a display name, a command, and
 * an install location that XML serialization leaves out.
 */
using System;
using System.Xml.Serialization;

namespace Xceed.Installer.Common
{
	[Serializable]
	public class ApplicationToLaunchDefinition
	{
		public string DisplayName { get; set; }
		public string Command { get; set; }

		[XmlIgnore]
		public string InstallationLocation { get; set; }

		public string GetNormalizedInstallationLocation()
		{
			string location = this.InstallationLocation;
			if( string.IsNullOrEmpty( location ) )
				return string.Empty;

			// A trailing backslash is added only when missing, so "C:\App" becomes "C:\App\" and
			// "C:\App\" is returned unchanged.
			if( !location.EndsWith( @"\" ) )
				location += @"\";

			return location;
		}
	}
}
