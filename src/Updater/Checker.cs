/*
 * Compares the file version of the executable in the base directory with a downloaded version
 * string, returning null with a reason on any failure, true when the two differ and false when
 * they match.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Peripheral_FX.Updater
{
	public class Checker
	{
		private readonly string VersionCheckUrl = "http://updates.example/perifx/version.txt";

		public string PeriFXVersion;
		public string LatestVersion;

		public string[] LatestVersionSplit = null;


		public bool? CheckVersions( out string versionMessage, out string message )
		{
			message = "";
			versionMessage = "";

			try
			{
				PeriFXVersion = FileVersionInfo.GetVersionInfo( AppDomain.CurrentDomain.BaseDirectory + "\\Peripheral FX.exe" ).FileVersion;
			}
			catch( Exception ex )
			{
				message = "Failed to get current version information.\r\n" + ex.Message;
				return null;
			}

			LatestVersion = "";
			try
			{
				using ( WebClient wc = new WebClient() )
					LatestVersion = wc.DownloadString( VersionCheckUrl );
			}
			catch ( Exception ex )
			{
				message = "Failed to check latest version.\r\n" + ex.Message;
				return null;
			}

			LatestVersionSplit = LatestVersion.Split( ';' );
			if ( LatestVersionSplit.Count() != 2 )
			{
				message = "Latest version info is invalid; cannot proceed with update.";
				return null;
			}

			versionMessage = "PeriFX Version:  " + PeriFXVersion + "\r\n" +
							"Latest Version:  " + LatestVersionSplit[0];
			if ( PeriFXVersion != LatestVersionSplit[0] )
			{
				message = "There is a new version available.";
				return true;
			}
			else
				return false;
		}
	}
}
