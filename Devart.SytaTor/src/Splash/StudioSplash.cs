/*
 * DevExpress splash form hosting the WPF SplashScreen in a docked ElementHost, filling the shared
 * view model from the shell's product info.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Devart.SytaTor.Splash
{
	internal class StudioSplash : DevExpress.XtraSplashScreen.SplashScreen
	{
		System.Windows.Forms.Integration.ElementHost elementHost;
		public StudioSplash()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SplashScreen ss = new SplashScreen();
			// Initialize precedes assignment because the ViewModel setter reads skin resources and
			// the logo.
			SplashScreenViewModel.Instance.Initialize(Shell.ServiceManager.Shell.ProductInfo);
			ss.ViewModel = SplashScreenViewModel.Instance;
			elementHost.Child = ss;
		}

		private void InitializeComponent()
		{
			this.elementHost = new System.Windows.Forms.Integration.ElementHost();
			this.SuspendLayout();
			// 
			// elementHost
			// 
			this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost.Location = new System.Drawing.Point(0, 0);
			this.elementHost.Name = "elementHost";
			this.elementHost.Size = new System.Drawing.Size(540, 360);
			this.elementHost.TabIndex = 0;
			this.ClientSize = new System.Drawing.Size(540, 360);
			this.Controls.Add(this.elementHost);
			this.Name = "StudioSplash";
			this.ResumeLayout(false);
		}
	}
}
