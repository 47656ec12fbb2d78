/*
 * Runs the shell command named by a recent-item entry, looked up by its CommandName and
 * CommandGroup, and does nothing if the lookup returns null. The wait indicator is stopped in
 * finally, so a command that throws does not leave it running.
 */
using Devart.SytaTor.StartPage.ViewModels;
using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.Commands
{
    internal class OpenRecentFileCommand : CommandBase
    {
        public OpenRecentFileCommand()
        {
        }

        public override void Execute(object parameter)
        {
            RecentItemViewModel vm = (RecentItemViewModel)parameter;
            ICommand command = ServiceManager.Commands.FindCommand(vm.CommandName, vm.CommandGroup);
            if (command != null)
            {
                ServiceManager.Wait.Start();
                try
                {
                    ((ICommandTarget)ServiceManager.Commands).InvokeCommand(command, null);
                }
                finally
                {
                    ServiceManager.Wait.Stop();
                }
            }
        }
    }
}
