using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.Shell;
using Devart.SytaTor;
using Devart.SytaTor.Splash;
using Devart.SytaTor.StartPage;
using Devart.SytaTor.Studio;

namespace SytaTor.Start
{
	/// <summary>
	/// The host's part: creates the shell stand-in, turns on the features listed in features.txt, loads the
	/// product through its start class and shows the main window. The WPF splash screen and start page are
	/// tried on Windows only: WPF does not load under Mono.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			string features = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "features.txt");
			foreach (string line in File.ReadAllLines(features).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
			{
				ServiceManager.Features.Available.Add(line);
			}
			bool wpf = Type.GetType("Mono.Runtime") == null;
			// The splash screen shows the product information, so that is registered first; it is up while the rest loads.
			SytaTorProduct.RegisterProductInfo();
			Form splash = wpf ? ShowSplash() : null;
			SytaTorProduct.Load();
			ServiceManager.Messages.Interactive = true;
			MainWindow mainWindow = new MainWindow();
			ServiceManager.MainWindow = mainWindow;
			if (wpf)
			{
				splash.Close();
				if ((StartupAction)ServiceManager.Options.GetOptionGroup("Shell").GetValue("StartupAction") == StartupAction.ShowStartupPage)
				{
					ShowStartPage();
				}
			}
			else
			{
				Console.WriteLine("WPF does not load under Mono: going on without the splash screen and the start page.");
			}
			Application.Run(mainWindow);
		}

		private static Form ShowSplash()
		{
			Form splash = new StudioSplash();
			splash.Show();
			Application.DoEvents();
			return splash;
		}

		private static void ShowStartPage()
		{
			ToolWindowAttribute attribute = (ToolWindowAttribute)Attribute.GetCustomAttribute(typeof(StartPageToolWindowControl), typeof(ToolWindowAttribute));
			ServiceManager.Windows.FindToolWindow(attribute.Id).Activate();
		}
	}
}
