using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;

namespace CustomAction
{
	// Set the 'RunInstaller' attribute to true for the
	// installer to be used by the Visual Studio 2005 Installer.
	[RunInstaller(true)]
    public class Installer1 : Installer
	{
		private IContainer components = null;

		// Constructor for your installer class.
		public Installer1()
		{
			// Required for Visual Studio 2005 Installer.
			InitializeComponent();

		}  // End of constructor for the installer class.

		// Overrides the Dispose method to clean up any resources being used.
		protected override void Dispose( bool isDisposing )
		{
			if( isDisposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( isDisposing );

		}  // End of the Dispose method.

        // Asks the user whether to install the application on the
        // cradled mobile device once the installation is committed.
        public override void Commit( System.Collections.IDictionary savedState )
        {
          // Runs before the prompt so the desktop installation is committed whatever the user
          // answers.
          base.Commit( savedState );
          DialogResult dlgRes = MessageBox.Show( @"Make sure your mobile device is cradled using ActiveSync.  "
            + "Click the Yes button to install i-Clickr on your device.", "Install i-Clickr on your mobile device?",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ); 
          if( dlgRes == DialogResult.Yes )
            InstallDevice();
          else
              MessageBox.Show( @"The installer will not install i-Clickr on your mobile device.", 
              "Installation completed successfully.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, 
              MessageBoxDefaultButton.Button1 );
        }

        private void InstallDevice()
        {
          string strTargetPath = GetInstallPath();
          RegistryKey theKey =
            Registry.LocalMachine.OpenSubKey( @"Software\microsoft\windows\currentversion\app paths\ceappmgr.exe" );
          if( theKey != null )
          {
            // Passing null reads the key's default value, which under App Paths holds the
            // executable's full path; a non-string value gives null.
            string strPath = theKey.GetValue( null ) as string; // ActiveSync installed
            theKey.Close();
            // If the key exists but has no string default, the step ends without any message.
            if( strPath != null )
            {
              Process command = new Process();
              command.StartInfo.FileName = strPath;
              command.StartInfo.Arguments = @"""" + strTargetPath + @"\i-Clickr.ini""";
              command.Start();
              while( !command.HasExited );
            }
          }
          else
              MessageBox.Show( @"This machine does not have ActiveSync installed.  The installer will skip the device installation.",
              "Installation completed successfully.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, 
              MessageBoxDefaultButton.Button1 );
        }

        private string GetInstallPath()
        {
          // Returns null when "targ" is absent, and concatenation then treats it as empty.
          return Context.Parameters[ "targ" ];
        }


        #region Component Designer generated code
		
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			components = new Container();
		}
		#endregion
	}
}
