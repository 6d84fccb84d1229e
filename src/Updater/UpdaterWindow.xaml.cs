/*
 * Applies a downloaded update archive to the install folder on a background task and shows
 * progress in a log box. StartUpdate reads the archive name from the UpdateReady flag file,
 * removes old Backup* folders, copies Devices and moves root files into a fresh timestamped backup
 * folder, extracts the archive over the install root, then restarts the application. Each failure
 * sets CurrentState and calls HandleFailure, which uses that state to decide whether
 * RollBackInstallation moves the backup back, then enables the close button. WriteLog marshals
 * every message onto the UI thread and also writes it to the console and a log file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms;

namespace Peripheral_FX.Updater
{
	/// <summary>
	/// Interaction logic for UpdaterWindow.xaml
	/// </summary>
	public partial class UpdaterWindow : Window
	{
		#region Native
		[DllImport( "user32.dll", SetLastError = true )]
		private static extern int GetWindowLong( IntPtr hWnd, int nIndex );

		[DllImport( "user32.dll" )]
		private static extern int SetWindowLong( IntPtr hWnd, int nIndex, int dwNewLong );

		/// <summary>
		/// Clearing WS_SYSMENU from the GWL_STYLE bits removes the title bar's system menu and
		/// close box while the update runs.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_SYSMENU = 0x80000;
		#endregion

		/// <summary>
		/// Timestamped per run; the backup step skips this file name, so logging keeps appending to
		/// the same file while root files are moved away.
		/// </summary>
		private string LogFilePath;

		/// <summary>
		/// Set before each phase so HandleFailure can tell which step failed and whether to roll
		/// back.
		/// </summary>
		private State CurrentState { get; set; }
		/// <summary>
		/// Static so the background task can reach the window's Dispatcher; the constructor sets
		/// it, so it refers to the most recently created instance.
		/// </summary>
		private static Window ThisWindow { get; set; }

		private string BackupFolderPath { get; set; }
		/// <summary>
		/// True once the whole Devices folder is in the backup, so a rollback may put it back.
		/// </summary>
		private bool DevicesBackedUp { get; set; }

		public UpdaterWindow()
		{
			InitializeComponent();

			UpdaterWindow.ThisWindow = this;
			OutputTextBox.Text = "";

			LogFilePath = AppDomain.CurrentDomain.BaseDirectory + @"UpdateLog-" + DateTime.Now.ToString( "yyyyMMdd-HHmmss" ) + ".txt";
		}


		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper( this ).Handle;
			var value = ( GetWindowLong( hwnd, GWL_STYLE ) & ~WS_SYSMENU );
			SetWindowLong( hwnd, GWL_STYLE, value );

			// StartUpdate runs off the UI thread so the window keeps repainting while log lines
			// arrive through Dispatcher.Invoke.
			Task updaterTask = new Task( () =>
			{
				StartUpdate();
			} );

			updaterTask.Start();
		}

		private void LaunchMainApp()
		{
			try
			{
				// Restart starts a new instance of the executable and Shutdown ends this one; a
				// failure is only logged, and the caller still closes the window.
				System.Windows.Forms.Application.Restart();
				System.Windows.Application.Current.Shutdown();
			}
			catch( Exception ex )
			{
				WriteLog( LoggingLevel.Warning, "Failed to start application: " + ex.Message );
			}
		}

		private void StartUpdate()
		{
			CurrentState = State.Initializing;
			string latestVersionFilename = "";

			if( File.Exists( AppDomain.CurrentDomain.BaseDirectory + "UpdateReady" ) )
			{
				// The flag's full text, untrimmed, is used as the archive file name relative to
				// the install folder.
				latestVersionFilename = File.ReadAllText( AppDomain.CurrentDomain.BaseDirectory + "UpdateReady" );

				try
				{
					File.Delete( AppDomain.CurrentDomain.BaseDirectory + "UpdateReady" );
				}
				catch( Exception e )
				{
					WriteLog( LoggingLevel.Warning, "Failed to delete the update flag. Please manually delete the file \"UpdateReady\" in the install folder." );
					WriteLog( LoggingLevel.Warning, e.Message );
				}
			}
			else
			{
				CurrentState = State.UpdateFlagNotFound;
				HandleFailure();
				return;
			}

			if( !File.Exists( AppDomain.CurrentDomain.BaseDirectory + latestVersionFilename ) )
			{
				CurrentState = State.UpdateFileNotFound;
				HandleFailure();
				return;
			}

			// Backup Installation
			WriteLog( LoggingLevel.Info, "Cleaning up old backups" );
			CurrentState = State.CleaningOldBackups;

			string[] backupDirectories = Directory.GetDirectories( AppDomain.CurrentDomain.BaseDirectory );

			// We only need to look in the root of the program directory, not subdirectories.
			if( backupDirectories != null && backupDirectories.Count() != 0 )
			{
				string lastChecked = "";
				// Only the last path segment is tested, case-sensitively, so any top-level folder
				// starting with "Backup", such as an earlier Backup-stamp folder or BackupOld, is
				// deleted with its contents. The first failure ends the loop with the rest
				// unchecked and logs only a warning.
				try
				{
					foreach( string dir in backupDirectories )
					{
						lastChecked = dir;
						if( dir.Split( new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries ).Last().StartsWith( "Backup" ) )
							Directory.Delete( dir, true );
					}
				}
				catch( Exception ex )
				{
					WriteLog( LoggingLevel.Warning, "Failed to delete backup directory: " + lastChecked );
					WriteLog( LoggingLevel.Warning, ex.Message );
				}
			}

			WriteLog( LoggingLevel.Info, "Backing up current installation." );
			CurrentState = State.BackingUpCurrentInstall;

			BackupFolderPath = AppDomain.CurrentDomain.BaseDirectory + @"Backup-" + DateTime.Now.ToString( "yyyyMMdd-HHmmss" );

			try
			{
				Directory.CreateDirectory( BackupFolderPath );
			}
			catch ( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to create backup folder." );
				WriteLog( LoggingLevel.Error, ex.Message );
				CurrentState = State.BackupFailed;

				HandleFailure();
				return;
			}

			// Take care of device presets, systemwide
			try
			{
				// If Devices is missing, DirectoryCopy logs and returns without throwing, and
				// DevicesBackedUp stays false, so rollback leaves Devices alone. CopyTo without
				// overwrite throws on an existing target file, ending the update as BackupFailed.
				DirectoryCopy( AppDomain.CurrentDomain.BaseDirectory + @"Devices", BackupFolderPath + "\\Devices", true );
				DevicesBackedUp = Directory.Exists( BackupFolderPath + "\\Devices" );
			}
			catch( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to back up Devices folder." );
				WriteLog( LoggingLevel.Error, ex.Message );
				CurrentState = State.BackupFailed;

				HandleFailure();
				return;
			}

			try
			{
				// Reached after a full copy or when Devices was absent; in the latter case
				// GetFiles throws on the missing folder and only a warning is logged.
				DirectoryDelete( AppDomain.CurrentDomain.BaseDirectory + "Devices" );
			}
			catch ( Exception ex )
			{
				WriteLog( LoggingLevel.Warning, "Failed to delete Devices folder." );
				WriteLog( LoggingLevel.Warning, ex.Message );
			}

			string[] InstallationFiles = null;
			try
			{
				InstallationFiles = Directory.GetFiles( AppDomain.CurrentDomain.BaseDirectory );
			}
			catch( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to enumerate files in the install directory." );
				WriteLog( LoggingLevel.Error, ex.Message );
				CurrentState = State.BackupFailed;

				HandleFailure();
				return;
			}
			// Directory.GetFiles returns an empty array rather than null; an empty root still
			// counts as a failed backup.
			if( InstallationFiles == null || InstallationFiles.Count() == 0 )
			{
				WriteLog( LoggingLevel.Error, "Failed to enumerate files in the install directory." );
				CurrentState = State.BackupFailed;

				HandleFailure();
				return;
			}

			try
			{
				foreach( string file in InstallationFiles )
				{
					string filename = Path.GetFileName( file );

					// Kept in place: the archive, this run's log, settings.xml, uninstall.exe and
					// the flag. The last three compare case-insensitively, the archive and log
					// names exactly. Subfolders are never moved.
					if( filename != latestVersionFilename &&
						filename != Path.GetFileName( LogFilePath ) &&
						!String.Equals( filename, "settings.xml", StringComparison.OrdinalIgnoreCase ) &&
						!String.Equals( filename, "uninstall.exe", StringComparison.OrdinalIgnoreCase ) &&
						!String.Equals( filename, "updateready", StringComparison.OrdinalIgnoreCase ) )
					{
						// A failure partway leaves some files already moved; the BackupFailed
						// rollback moves those back.
						File.Move( file, BackupFolderPath + "\\" + filename );
					}
				}
			}
			catch( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to back up all files. Please ensure PeriFX is not currently running." );
				WriteLog( LoggingLevel.Error, ex.Message );
				CurrentState = State.BackupFailed;

				HandleFailure();
				return;
			}

			// Extract Update
			CurrentState = State.Extracting;

			WriteLog( LoggingLevel.Info, "Extracting archive " + AppDomain.CurrentDomain.BaseDirectory + latestVersionFilename );
			try
			{
				// This ExtractToDirectory overload throws if an entry's target file already
				// exists, so moving root files out first keeps their names free; an entry matching
				// a kept file such as settings.xml ends in ExtractionFailed and a rollback.
				ZipFile.ExtractToDirectory( AppDomain.CurrentDomain.BaseDirectory + latestVersionFilename, AppDomain.CurrentDomain.BaseDirectory );
			}
			catch( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to extract archive " + AppDomain.CurrentDomain.BaseDirectory + latestVersionFilename );
				WriteLog( LoggingLevel.Error, ex.Message );
				CurrentState = State.ExtractionFailed;

				HandleFailure();
				return;
			}

			// Cleanup
			CurrentState = State.CleaningUp;

			WriteLog( LoggingLevel.Info, "Cleaning up" );
			try
			{
				File.Delete( AppDomain.CurrentDomain.BaseDirectory + latestVersionFilename );
			}
			catch ( Exception ex )
			{
				WriteLog( LoggingLevel.Warning, "Failed to delete update archive. This can be deleted manually, or it will be cleaned up after the next automatic update." );
				WriteLog( LoggingLevel.Warning, ex.Message );
			}

			// Finish
			CurrentState = State.Finished;

			WriteLog( LoggingLevel.Info, "---------" );
			WriteLog( LoggingLevel.Info, "All done!" );
			WriteLog( LoggingLevel.Info, "Launching Peripheral FX." );

			// Invoke blocks this task until the restart and Close have run on the UI thread.
			ThisWindow.Dispatcher.Invoke( () =>
			{
				LaunchMainApp();
				Close();
			} );
		}


		private void HandleFailure()
		{
			// Only BackupFailed and ExtractionFailed trigger a rollback; the two missing-file
			// states only log, and any other state goes straight to re-enabling the close button.
			switch( CurrentState )
			{
				case State.UpdateFlagNotFound:
					{
						WriteLog( LoggingLevel.Warning, "--------------" );
						WriteLog( LoggingLevel.Warning, "Update failed." );
						WriteLog( LoggingLevel.Info, "The update flag was not found." );

						break;
					}
				case State.UpdateFileNotFound:
					{
						WriteLog( LoggingLevel.Warning, "--------------" );
						WriteLog( LoggingLevel.Warning, "Update failed." );
						WriteLog( LoggingLevel.Info, "The update file was not found." );
						WriteLog( LoggingLevel.Info, "Please download the update from within Peripheral FX once again." );

						try
						{
							// StartUpdate sets UpdateFileNotFound only after reading the flag and
							// trying to delete it, so this is a second attempt at that deletion.
							File.Delete( AppDomain.CurrentDomain.BaseDirectory + "UpdateReady" );
						}
						catch
						{ 
							WriteLog( LoggingLevel.Warning, "Failed to delete Update data. To delete it manually, please delete the following file:" );
							WriteLog( LoggingLevel.Warning, AppDomain.CurrentDomain.BaseDirectory + "UpdateReady" );
						}

						break;
					}
				case State.BackupFailed:
					RollBackInstallation();
					break;
				case State.ExtractionFailed:
					RollBackInstallation();
					break;
			}

			// Runs for every failure path, giving back a way to close the window that the removed
			// system menu took away.
			UpdaterWindow.ThisWindow.Dispatcher.Invoke( () =>
			{
				CloseButton.IsEnabled = true;
				CloseButton.Content = "Close";
			} );
		}


		private bool RollBackInstallation()
		{
			CurrentState = State.RollingBack;
			WriteLog( LoggingLevel.Warning, "--------------" );
			WriteLog( LoggingLevel.Warning, "Update failed." );
			WriteLog( LoggingLevel.Warning, "Rolling back changes." );
			
			try
			{
				// If the backup folder was never created, GetFiles throws here and the catch
				// reports the rollback as failed.
				DirectoryInfo diSource = new DirectoryInfo( BackupFolderPath );

				// Only top-level files are restored; folders extracted from the archive stay in
				// the install root.
				FileInfo[] afiFiles = diSource.GetFiles();

				string filepath = "";

				foreach( FileInfo fiCur in afiFiles )
				{
					filepath = AppDomain.CurrentDomain.BaseDirectory + fiCur.Name;

					// A same-named extracted file is deleted first, since File.Move does not
					// overwrite an existing target.
					if( File.Exists( filepath ) )
						File.Delete( filepath );

					File.Move( fiCur.FullName, filepath );
				}
			}
			catch ( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to roll back changes. Please manually restore files from " + BackupFolderPath );
				WriteLog( LoggingLevel.Error, ex.Message );

				return false;
			}

			try
			{
				string devicePath = AppDomain.CurrentDomain.BaseDirectory + @"Devices";

				// Without a whole backup (there was no Devices folder, or its copy failed) nothing
				// was deleted, so Devices stays as it is.
				if( DevicesBackedUp )
				{
					// Any Devices folder from the archive is removed whole first, since
					// Directory.Move needs a free target.
					if( Directory.Exists( devicePath ) )
						Directory.Delete( devicePath, true );

					Directory.Move( BackupFolderPath + @"\Devices", devicePath );
				}
			}
			catch ( Exception ex )
			{
				WriteLog( LoggingLevel.Error, "Failed to roll back changes. Please manually restore files from " + BackupFolderPath );
				WriteLog( LoggingLevel.Error, ex.Message );

				return false;
			}

			WriteLog( LoggingLevel.Warning, "Please ensure you have permissions in the folder where this is installed." );
			WriteLog( LoggingLevel.Warning, "Your existing installation has been restored." );

			return true;
		}

		private void CloseButton_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}

		/// <summary>
		/// level is matched against LoggingLevel constants, and an unknown value leaves the header
		/// empty. Dispatcher.Invoke is synchronous, so a background caller waits until the text box
		/// has the line.
		/// </summary>
		public void WriteLog( int level, string message )
		{
			string lineHeader = "";

			switch( level )
			{
				case LoggingLevel.Error:
					lineHeader = "Error   :";
					break;
				case LoggingLevel.Warning:
					lineHeader = "Warning :";
					break;
				case LoggingLevel.Info:
					lineHeader = "Info    :";
					break;
			}

			string time = DateTime.Now.ToString( "HH:mm:ss" );

			ThisWindow.Dispatcher.Invoke( () =>
			{
				OutputTextBox.AppendText( time + " " + lineHeader + " " + message + "\r\n" );
				OutputTextBox.Focus();
				OutputTextBox.CaretIndex = OutputTextBox.Text.Length;
				OutputTextBox.ScrollToEnd();
			} );

			// Console Printing
			Console.WriteLine( time + " " + lineHeader + " " + message );

			// The file is opened and closed for each line, so earlier lines survive a crash; a
			// write failure goes only to the console.
			try
			{
				using( StreamWriter sw = System.IO.File.AppendText( LogFilePath ) )
				{
					sw.WriteLine( time + " " + lineHeader + " " + message );
				}
			}
			catch( Exception ex )
			{
				Console.WriteLine( "LOG WRITE FAILED: " + ex.Message );
			}
		}

		#region File System Operations
		/// <summary>
		/// Recursively copies sourceDirName into destDirName, creating it as needed. A missing
		/// source is reported through Logger, not this window's log, and returns without error; an
		/// existing target file makes CopyTo throw.
		/// </summary>
		private static void DirectoryCopy( string sourceDirName, string destDirName, bool copySubDirs )
		{
			DirectoryInfo dir = new DirectoryInfo( sourceDirName );

			if( !dir.Exists )
			{
				Logger.WriteLine( LoggingLevel.Error, "Directory does not exist: " + sourceDirName );
				return;
			}

			DirectoryInfo[] dirs = dir.GetDirectories();

			if( !Directory.Exists( destDirName ) )
				Directory.CreateDirectory( destDirName );

			FileInfo[] files = dir.GetFiles();
			foreach( FileInfo file in files )
			{
				string temppath = Path.Combine( destDirName, file.Name );
				file.CopyTo( temppath, false );
			}

			if( copySubDirs )
			{
				foreach( DirectoryInfo subdir in dirs )
				{
					string temppath = Path.Combine( destDirName, subdir.Name );
					DirectoryCopy( subdir.FullName, temppath, copySubDirs );
				}
			}
		}

		/// <summary>
		/// Deletes bottom-up: each file is reset to Normal attributes so read-only files can go,
		/// subfolders are emptied recursively, then the empty folder is removed non-recursively. A
		/// missing targetDir makes GetFiles throw.
		/// </summary>
		public static void DirectoryDelete( string targetDir )
		{
			string[] files = Directory.GetFiles( targetDir );
			string[] dirs = Directory.GetDirectories( targetDir );

			foreach( string file in files )
			{
				File.SetAttributes( file, FileAttributes.Normal );
				File.Delete( file );
			}

			foreach( string dir in dirs )
			{
				DirectoryDelete( dir );
			}

			File.SetAttributes( targetDir, FileAttributes.Normal );
			Directory.Delete( targetDir, false );
		}
		#endregion
	}
}
