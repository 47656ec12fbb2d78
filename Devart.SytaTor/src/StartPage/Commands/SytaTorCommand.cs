/*
 * Invokes a shell command by group and name, falling back to the "UnsupportedFeature" command in
 * the "Standard" group when the lookup returns null.
 */
using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.Commands
{
    internal class SytaTorCommand : CommandBase
    {
        private static ICommand unsupportedFeatureCommand;
        private string commandName;
        private string commandGroup;

        private static ICommand UnsupportedFeatureCommand
        {
            get
            {
                // The fallback is looked up on first use and cached in a static field shared by
                // all instances; a null result is not cached, so the lookup is retried on the next
                // access.
                return unsupportedFeatureCommand ?? (unsupportedFeatureCommand = ServiceManager.Commands.FindCommand("UnsupportedFeature", "Standard"));
            }
        }

        /// <summary>
        /// Arguments come in group, name order, while FindCommand takes name first.
        /// </summary>
        public SytaTorCommand(string commandGroup, string commandName)
        {
            this.commandName = commandName;
            this.commandGroup = commandGroup;
        }

        public override void Execute(object parameter)
        {
            ICommand command = ServiceManager.Commands.FindCommand(this.commandName, this.commandGroup);
            if (command != null)
            {
                ((ICommandTarget)ServiceManager.Commands).InvokeCommand(command, null);
            }
            else
            {
                ((ICommandTarget)ServiceManager.Commands).InvokeCommand(UnsupportedFeatureCommand, null);
            }
        }
    }
}
