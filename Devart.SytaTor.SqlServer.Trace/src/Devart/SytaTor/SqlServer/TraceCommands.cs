using System;
using Devart.Shell;
using Devart.SytaTor.Common.SqlServer;
using TraceProfiler.Wizard;

namespace Devart.SytaTor.SqlServer
{
	/// <summary>
	/// Handlers of the trace toolbar commands (ServerEventProfiler); they act on the active trace document.
	/// </summary>
	internal static class TraceCommands
	{
		private const string Category = "ServerEventProfiler";

		public static void Register(ICommandTarget target)
		{
			target.RegisterCommandHandlers("ChangeTraceProperties", Category, ChangeTraceProperties_Invoke, Document_Update);
			target.RegisterCommandHandlers("StartTrace", Category, StartTrace_Invoke, StartTrace_Update);
			target.RegisterCommandHandlers("StopTrace", Category, StopTrace_Invoke, StopTrace_Update);
			target.RegisterCommandHandlers("ClearTraceWindow", Category, ClearTraceWindow_Invoke, Trace_Update);
			target.RegisterCommandHandlers("AutoScrollWindow", Category, AutoScrollWindow_Invoke, Trace_Update);
		}

		private static TraceDocument ActiveTrace(object instance)
		{
			return instance as TraceDocument ?? ServiceManager.Documents.ActiveDocument as TraceDocument;
		}

		/// <summary>
		/// Opens the wizard again on the document's settings; executing it runs the new session in this document.
		/// </summary>
		private static void ChangeTraceProperties_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			TraceDocument document = ActiveTrace(instance);
			string connectionString = document.GetSettings().GetSession().GetConnection().ConnectionString;
			TraceProfilerWizard wizard = new TraceProfilerWizard(ServiceManager.GetContainer(Constants.SqlProviderId),
				SytaTorUtils.CreateConnection(Constants.SqlProviderId, Guid.Empty, "ServerTraceWizard", null, connectionString, null, ConnectionCreationOptions.SuppressConnectionEvents, false),
				document.GetSettings());
			wizard.SetTraceDocument(document);
			wizard.ShowWizard(ServiceManager.MainWindow);
		}

		private static void StartTrace_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ActiveTrace(instance).StartTrace();
		}

		private static void StopTrace_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ActiveTrace(instance).StopTrace();
		}

		private static void ClearTraceWindow_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ActiveTrace(instance).ClearTrace();
		}

		/// <summary>
		/// Turns auto scroll on or off; turning it on scrolls to the last row at once.
		/// </summary>
		private static void AutoScrollWindow_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			TraceDocument document = ActiveTrace(instance);
			document.AutoScroll = !document.AutoScroll;
			if (document.AutoScroll)
			{
				document.Grid.ScrollToBottom();
			}
		}

		private static void Document_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = ActiveTrace(instance) != null;
		}

		/// <summary>
		/// A document opened from a project has no trace (no grid) until the wizard executes in it.
		/// </summary>
		private static void Trace_Update(ICommand command, ref CommandStatus status, object instance)
		{
			TraceDocument document = ActiveTrace(instance);
			command.Enabled = document != null && document.Grid != null;
		}

		private static void StartTrace_Update(ICommand command, ref CommandStatus status, object instance)
		{
			TraceDocument document = ActiveTrace(instance);
			command.Enabled = document != null && document.Grid != null && !document.IsRunning;
		}

		private static void StopTrace_Update(ICommand command, ref CommandStatus status, object instance)
		{
			TraceDocument document = ActiveTrace(instance);
			command.Enabled = document != null && document.IsRunning;
		}
	}
}
