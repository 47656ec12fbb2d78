/*
 * Replaces the merged dictionaries of the given ResourceDictionary with one new dictionary loaded
 * from a relative resource URI, then runs the base command behaviour. Clearing first means only
 * the skin chosen last stays merged; a new dictionary is built on every Execute.
 */
using System;
using System.Windows;

using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.Commands
{
    internal class SkinCommand : CommandBase
    {
        private string resourceName;

        public SkinCommand(ResourceDictionary resources, string resourceName)
        {
            this.Resources = resources;
            this.resourceName = resourceName;
        }

        private ResourceDictionary Resources { get; set; }

        public override void Execute(object parameter)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(this.resourceName, UriKind.Relative);
            this.Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(dictionary);
            base.Execute(parameter);
        }
    }
}
