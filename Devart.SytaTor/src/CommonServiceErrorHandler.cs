/*
 * Adds connection details to error reports for the shell. Every decision method answers false or
 * null, so this handler never tracks, suppresses, classifies or customizes an exception itself.
 * AddErrorReportText is the only member that contributes anything.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Devart.Shell;

namespace Devart.SytaTor
{
	/// <summary>
	/// Error handler that adds connection details to error reports.
	/// </summary>
	internal sealed class CommonServiceErrorHandler : IErrorHandler
	{
		public CommonServiceErrorHandler()
		{
		}

		public bool ShouldTrackMessages(Control control)
		{
			return false;
		}

		public bool ShouldSuppressException(object sender, Exception ex)
		{
			return false;
		}

		public bool IsMessageException(object sender, Exception ex)
		{
			return false;
		}

		public bool ShouldShowMessageException(object sender, Exception ex)
		{
			return false;
		}

		public string GetCustomMessage(Exception ex)
		{
			return null;
		}

		public bool IsFatalException(object sender, Exception ex)
		{
			return false;
		}

		public IProductInfo GetProductInfo(object sender, Exception ex)
		{
			return null;
		}

		public void AddErrorReportText(ErrorReportInfoType contentType, StringBuilder text, object sender, Exception exception, IProductInfo productInfo, int exceptionPlace)
		{
			// Every other report section is left untouched. Only the AdditionalInfo section gets
			// the connection list, which is appended straight into the caller's shared builder.
			if (contentType == ErrorReportInfoType.AdditionalInfo)
			{
				SytaTorUtils.GenerateConnectionsInfo(text);
			}
		}
	}
}
