// Stand-in for the vendor IDE shell (Devart.Shell): utilities (files, folders, clipboard, waiting, connection opening).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Folder settings of this machine, read where the shell would read its registry: the environment
	/// variable SYTATOR_DIR_&lt;NAME&gt;, else a folder of that name beside the program.
	/// </summary>
	public static class ShellFolders
	{
		/// <summary>The application documents folder: SYTATOR_DOCUMENTS, else "sytaTor Studio" in the user's home.</summary>
		public static string DocumentsDirectory
		{
			get
			{
				return Environment.GetEnvironmentVariable("SYTATOR_DOCUMENTS") ??
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "sytaTor Studio");
			}
		}

		public static string Find(string name)
		{
			string directory = Environment.GetEnvironmentVariable("SYTATOR_DIR_" + name.ToUpperInvariant());
			if (!string.IsNullOrEmpty(directory))
			{
				return directory;
			}
			directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
			return Directory.Exists(directory) ? directory : null;
		}
	}
}

namespace Devart.Shell.Common.Utils
{
	public static class RegUtils
	{
		public static string GetApplicationDocumentsDirectory(bool create)
		{
			string directory = Devart.Shell.Utils.ShellFolders.DocumentsDirectory;
			if (create)
			{
				Directory.CreateDirectory(directory);
			}
			return directory;
		}

		/// <summary>The folder set for name; without one, name under defaultDirectory (empty when that is empty).</summary>
		public static string GetDirectoryFromRegistry(string defaultDirectory, string name, bool create)
		{
			string directory = Devart.Shell.Utils.ShellFolders.Find(name);
			if (directory == null)
			{
				directory = string.IsNullOrEmpty(defaultDirectory) ? string.Empty : Path.Combine(defaultDirectory, name);
			}
			if (create && directory.Length > 0)
			{
				Directory.CreateDirectory(directory);
			}
			return directory;
		}
	}

	public static class FileUtils
	{
		/// <summary>Tries to open the file for writing, or to create it (and delete it again) when it does not exist.</summary>
		public static bool CanCreateAndWriteToFile(string fileName)
		{
			try
			{
				if (File.Exists(fileName))
				{
					using (new FileStream(fileName, FileMode.Open, FileAccess.Write))
					{
					}
				}
				else
				{
					using (new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
					{
					}
				}
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException || ex is System.Security.SecurityException)
			{
				return false;
			}
		}

		/// <summary>baseName + extension, or baseName + number + extension for the first number whose file does not exist.</summary>
		public static string GetUniqueFileName(string baseName, string extension)
		{
			string fileName = baseName + extension;
			for (int i = 1; File.Exists(fileName); i++)
			{
				fileName = baseName + i + extension;
			}
			return fileName;
		}
	}

	public static class MiscUtils
	{
		/// <summary>The manifest resource whose name ends with resourceName, or a blank placeholder when there is none.</summary>
		public static Image GetBitmap(Assembly assembly, string resourceName)
		{
			string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
			if (name != null)
			{
				using (Stream stream = assembly.GetManifestResourceStream(name))
				{
					return new Bitmap(stream);
				}
			}
			return new Bitmap(32, 32);
		}

		public static void SetDataToClipboard(string text, string format)
		{
			Clipboard.SetData(format, text);
		}
	}

	public static class ClipboardUtils
	{
		public static void SetDataToClipboard(string text, string format)
		{
			MiscUtils.SetDataToClipboard(text, format);
		}
	}

	public static class WinUtils
	{
		/// <summary>True when the screen uses more than 96 dots per inch.</summary>
		public static bool SystemHasLargeFonts
		{
			get
			{
				try
				{
					using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
					{
						return graphics.DpiY > 96f;
					}
				}
				catch (Exception ex) when (ex is ArgumentException || ex is ExternalException || ex is DllNotFoundException || ex is TypeInitializationException)
				{
					return false;
				}
			}
		}
	}
}

namespace Devart.Shell
{
	public class ShellAsyncOperation
	{
		public bool CancelRequested { get; set; }
		public bool HasCompleted { get; set; }
		public Exception Error { get; set; }
	}

	public class AsyncOperationEventArgs : EventArgs
	{
		public AsyncOperationEventArgs(ShellAsyncOperation operation)
		{
			AsyncOperation = operation;
		}

		public ShellAsyncOperation AsyncOperation { get; private set; }
	}

	/// <summary>Opens connections in the background and reports the outcome.</summary>
	public static class ConnectionOpenOperation
	{
		/// <summary>
		/// Calls Open() of each connection (the connection classes are the product's, so the method is found
		/// on their interfaces by name), then raises finished on the caller's synchronization context (the UI thread).
		/// </summary>
		public static void OpenConnections(object[] connections, EventHandler<AsyncOperationEventArgs> finished, bool showProgress)
		{
			ShellAsyncOperation operation = new ShellAsyncOperation();
			System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
			Task.Run(() =>
			{
				try
				{
					foreach (object connection in connections)
					{
						MethodInfo open = connection.GetType().GetInterfaces().Concat(new[] { connection.GetType() })
							.Select(t => t.GetMethod("Open", Type.EmptyTypes)).First(m => m != null);
						open.Invoke(connection, null);
					}
					operation.HasCompleted = true;
				}
				catch (Exception ex)
				{
					operation.Error = ex is TargetInvocationException ? ex.InnerException : ex;
				}
				if (finished != null && context != null)
				{
					context.Post(state => finished(null, new AsyncOperationEventArgs(operation)), null);
				}
				else if (finished != null)
				{
					finished(null, new AsyncOperationEventArgs(operation));
				}
			});
		}
	}
}

namespace Devart.Shell.Controls
{
	/// <summary>A view that can show a wait state.</summary>
	public interface IWaitContainer
	{
		void BeginWaiting();
		void EndWaiting();
	}

	public static class WaitControlExtension
	{
		public static void BeginWaiting(this IWaitContainer container)
		{
			if (container != null)
			{
				container.BeginWaiting();
			}
		}

		public static void EndWaiting(this IWaitContainer container)
		{
			if (container != null)
			{
				container.EndWaiting();
			}
		}
	}
}
