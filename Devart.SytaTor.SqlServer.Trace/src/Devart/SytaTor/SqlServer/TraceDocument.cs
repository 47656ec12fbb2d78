using System;
using System.Threading;
using System.Windows.Forms;
using Devart.SytaTor.SqlServer.Trace;
using Devart.Shell;
using ProfilerPresentation;

namespace Devart.SytaTor.SqlServer
{
	/// <summary>
	/// The document a trace runs in: the wizard creates it, opens the built session in it and lets
	/// it listen to the server's events.
	/// </summary>
	internal partial class TraceDocument : DocumentBase
	{
		private static int count;
		private TraceLoadResult session;
		private TraceLaunchArgs settings;

		private TraceDocument(string moniker)
			: base(moniker, "Design", new Guid("BC8D980D-7B02-493A-B551-F9D4EBD5FFC0"))
		{
			IsNew = true;
			// The Profiler toolbar shows while the active document has the view of its UI context.
			Views.Add("Profiler");
		}

		/// <summary>
		/// True until the document is saved as a profiler project.
		/// </summary>
		public bool IsNew { get; private set; }

		/// <summary>
		/// A new, unsaved document for the wizard's trace.
		/// </summary>
		public static TraceDocument New(TraceWizardController controller)
		{
			Guard.ArgumentNotNull(controller, "controller");
			return new TraceDocument(string.Format("Trace{0}.ssp", Interlocked.Increment(ref count)));
		}

		/// <summary>
		/// Keeps the wizard's settings, so the wizard can be opened again on them.
		/// </summary>
		public void WriteHistory(TraceWizardController controller)
		{
			Guard.ArgumentNotNull(controller, "controller");
			settings = new TraceLaunchArgs(session, controller);
		}

		public void OpenSession(TraceLoadResult session, TraceWizardController controller)
		{
			Guard.ArgumentNotNull(session, "session");
			// A running trace is stopped while the document still holds its session.
			StopTrace();
			this.session = session;
			WriteHistory(controller);
			OpenTrace();
		}

		public void ListenEvents()
		{
			StartTrace();
		}

		public override Control ViewControl
		{
			get { return Grid == null ? null : Grid.GridControl; }
		}

		/// <summary>
		/// Saves the document as a profiler project (*.ssp).
		/// </summary>
		public override bool Save(string fileName)
		{
			SaveProject(fileName);
			return true;
		}

		public override void Copy()
		{
			if (Grid != null)
			{
				Grid.CopyFocusedText();
			}
		}
	}
}
