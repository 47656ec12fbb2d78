// Stand-in for the vendor IDE shell (Devart.Shell): the shell's own Open, Save, SaveAll, Copy, Help Contents and
// CloseAllUnmodified commands, and plain stand-ins for the commands of the maker's Documenter and DataGenerator modules.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>The shell's own commands of the "Standard" group that the product places on its toolbar; the modules' stand-in commands.</summary>
	internal static class StandardCommands
	{
		public static void Register(CommandService commands)
		{
			Add(commands, "Open", "&Open File...", Open_Invoke);
			Add(commands, "Save", "&Save", Save_Invoke);
			Add(commands, "SaveAll", "Save A&ll", SaveAll_Invoke);
			Add(commands, "Copy", "&Copy", Copy_Invoke);
			Add(commands, "ShowContents", "&Contents", ShowContents_Invoke);
			// The product registers a handler for this shell command, which it never adds.
			commands.AddCommand("CloseAllUnmodified", "Standard", null, null, null, 0, CommandBehaviour.Default);
			foreach (string module in new[] { "Documenter", "DataGenerator" }.Where(ServiceManager.Features.IsAvailable))
			{
				commands.AddCommand(module, module, null, null, null, 0, CommandBehaviour.Default);
				commands.RegisterCommandHandlers(module, module, Module_Invoke);
			}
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

		/// <summary>Opens the product's documentation, or says that the product gives no documentation address.</summary>
		private static void ShowContents_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			string link = ServiceManager.Shell.ProductInfo.GetString(ProductInfoString.DocumentationLink);
			if (string.IsNullOrEmpty(link))
			{
				ServiceManager.Messages.ShowWarning(ServiceManager.MainWindow, "The product gives no documentation address.");
				return;
			}
			System.Diagnostics.Process.Start(link);
		}

		/// <summary>Stand-in for a module's command (the module is not loaded here): opens an empty document named for the module.</summary>
		private static void Module_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.Windows.CreateDocumentWindow(ServiceManager.Documents.CreateDocument(command.Name, null, Guid.Empty));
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
