/*
 * Opens a recent comparison file from the start-page list, or brings its open window to the front.
 * Execute takes the clicked item. When there is no open document, or the open one is modified, it
 * checks the file on disk. A missing file is removed from the list, with a placeholder added if
 * the list becomes empty; otherwise an editor is opened while the wait indicator shows.
 * openingDocuments holds monikers whose editor window has not yet been reported. The WindowCreated
 * handler is attached when that list goes from empty to non-empty and detached when it empties
 * again. While a moniker is pending, clicks on it do not activate its window.
 */
using System.Collections.Generic;
using System.IO;
using Devart.SytaTor.StartPage.ViewModels;
using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.Commands
{
    internal class OpenCompareDocumentCommand : CommandBase
    {
        private ToolsStartPageViewModel viewModel;
        /// <summary>
        /// A list rather than a set, so the same moniker can be held more than once; each matching
        /// WindowCreated call removes one entry.
        /// </summary>
        private IList<string> openingDocuments;

        public OpenCompareDocumentCommand(ToolsStartPageViewModel viewModel)
        {
            this.viewModel = viewModel;
            openingDocuments = new List<string>();
        }

        public override void Execute(object parameter)
        {
            CompareItemViewModel vm = (CompareItemViewModel)parameter;
            if (string.IsNullOrEmpty(vm.Moniker))
            {
                return;
            }

            var document = ServiceManager.Documents.FindDocument(vm.Moniker);
            // A modified open document takes the same path as an unopened one and is handed to
            // OpenEditor again instead of being activated.
            if (document == null || document.Modified)
            {
                if (!File.Exists(vm.Moniker))
                {
                    ServiceManager.Messages.ShowError(null, SR.InvalidRecentFile, vm.Moniker);
                    this.viewModel.FilesItems.Remove(vm);
                    if (this.viewModel.FilesItems.Count == 0)
                    {
                        this.viewModel.FilesItems.Add(new CompareItemViewModel
                        {
                            Title = StudioSR.RecentFilesControl_NoRecentProjects,
                            Path = StudioSR.RecentFilesControl_NoRecentProjectsDescription,
                            TitleEnabled = false
                        });
                    }

                    return;
                }

                ServiceManager.Wait.Start();
                try
                {
                    // Subscribes only on the first pending open, so the handler is attached once
                    // however many opens overlap.
                    if (openingDocuments.Count == 0)
                    {
                        ServiceManager.Windows.WindowCreated += Windows_WindowCreated;
                    }

                    this.openingDocuments.Add(vm.Moniker);
                    ServiceManager.UIShell.OpenEditor(vm.Moniker, null, System.Guid.Empty, null, null, null, true);
                }
                catch
                {
                    // A failed open is no longer pending, so later clicks can activate the file's window.
                    this.openingDocuments.Remove(vm.Moniker);
                    if (openingDocuments.Count == 0)
                    {
                        ServiceManager.Windows.WindowCreated -= Windows_WindowCreated;
                    }
                    throw;
                }
                finally
                {
                    ServiceManager.Wait.Stop();
                }
            }
            else if (document.Window != null && !openingDocuments.Contains(document.Moniker))
            {
                // Reached only for an open, unmodified document with a window; skipped while that
                // moniker is still waiting for its window.
                document.Window.Activate();
            }
        }

        private void Windows_WindowCreated(IWindow window)
        {
            // Windows that are not document windows, or whose moniker is not pending, are ignored;
            // the handler detaches itself once nothing is pending.
            if (window is IDocumentWindow && openingDocuments.Contains((window as IDocumentWindow).Document.Moniker))
            {
                openingDocuments.Remove((window as IDocumentWindow).Document.Moniker);
                if (openingDocuments.Count == 0)
                {
                    ServiceManager.Windows.WindowCreated -= Windows_WindowCreated;
                }
            }
        }
    }
}
