// Stand-in for the vendor IDE shell (Devart.Shell): the shell's own Open, Save, SaveAll, Copy and Help Contents commands.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>The shell's own commands of the "Standard" group that the product places on its toolbar.</summary>
	internal static class StandardCommands
	{
		public static void Register(CommandService commands)
		{
			Add(commands, "Open", "&Open File...", Open_Invoke);
			Add(commands, "Save", "&Save", Save_Invoke);
			Add(commands, "SaveAll", "Save A&ll", SaveAll_Invoke);
			Add(commands, "Copy", "&Copy", Copy_Invoke);
			Add(commands, "ShowContents", "&Contents", ShowContents_Invoke);
		}

		private static void Add(CommandService commands, string name, string text, CommandHandler invokeHandler)
		{
			commands.AddCommand(name, "Standard", null, text, null, 0, CommandBehaviour.Default);
			commands.RegisterCommandHandlers(name, "Standard", invokeHandler);
		}

		/// <summary>Asks for a file and opens it through the shell's open-file path.</summary>
		private static void Open_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				if (dialog.ShowDialog(ServiceManager.MainWindow) == DialogResult.OK)
				{
					ServiceManager.UIShell.OpenEditor(dialog.FileName, null, Guid.Empty, null, null, null, true);
				}
			}
		}

		private static void Save_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			DocumentBase document = ServiceManager.Documents.ActiveDocument as DocumentBase;
			if (document != null)
			{
				Save(document);
			}
		}

		private static void SaveAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			foreach (DocumentBase document in ServiceManager.Documents.OfType<DocumentBase>())
			{
				Save(document);
			}
		}

		private static void Copy_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			DocumentBase document = ServiceManager.Documents.ActiveDocument as DocumentBase;
			if (document != null)
			{
				document.Copy();
			}
		}

		/// <summary>Opens the product's documentation.</summary>
		private static void ShowContents_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			System.Diagnostics.Process.Start(ServiceManager.Shell.ProductInfo.GetString(ProductInfoString.DocumentationLink));
		}

		/// <summary>Saves to the document's file; a new document (whose moniker is no existing file) asks for a file name first.</summary>
		private static void Save(DocumentBase document)
		{
			string fileName = document.Moniker;
			if (!Path.IsPathRooted(fileName) || !File.Exists(fileName))
			{
				using (SaveFileDialog dialog = new SaveFileDialog { FileName = Path.GetFileName(fileName), DefaultExt = Path.GetExtension(fileName) })
				{
					if (dialog.ShowDialog(ServiceManager.MainWindow) != DialogResult.OK)
					{
						return;
					}
					fileName = dialog.FileName;
				}
			}
			if (document.Save(fileName))
			{
				ServiceManager.GetService<IRecentFilesService>().Add(fileName);
			}
			else
			{
				ServiceManager.Messages.ShowWarning(ServiceManager.MainWindow, "The document '{0}' cannot be saved.", document.Moniker);
			}
		}
	}
}
