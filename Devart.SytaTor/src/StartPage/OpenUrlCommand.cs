using System;
using System.Diagnostics;

namespace Devart.SytaTor.StartPage
{
	/// <summary>
	/// Opens a web or mail link in the system's default program. With an empty url the link is
	/// the command parameter (a news item's address).
	/// </summary>
	internal class OpenUrlCommand : System.Windows.Input.ICommand
	{
		private readonly string url;

		/// <summary>
		/// source names the place the link is opened from, e.g. "startpage"; links carry no
		/// tracking, so it is not used.
		/// </summary>
		public OpenUrlCommand(string url, string source)
		{
			this.url = url;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// "www.host.example" opens as "http://www.host.example", "name@host.example" as
		/// "mailto:name@host.example"; an empty link does nothing.
		/// </summary>
		public void Execute(object parameter)
		{
			string link = string.IsNullOrEmpty(url) ? parameter as string : url;
			if (string.IsNullOrEmpty(link))
			{
				return;
			}

			if (link.IndexOf(':') < 0)
			{
				link = (link.IndexOf('@') > 0 ? "mailto:" : "http://") + link;
			}

			Process.Start(link);
		}
	}
}
