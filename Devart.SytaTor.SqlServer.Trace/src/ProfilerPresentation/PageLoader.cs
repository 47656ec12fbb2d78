using System.ComponentModel;
using Devart;
using Devart.SytaTor;

namespace ProfilerPresentation
{
	/// <summary>
	/// A wizard page model that reads its data on a background worker and makes its view ready when the
	/// data is there.
	/// </summary>
	internal abstract class PageLoader
	{
		protected readonly TraceWizardController presenter;
		private readonly BackgroundWorker worker;
		private FilterView view;

		protected PageLoader(TraceWizardController presenter)
		{
			Guard.ArgumentNotNull(presenter, "presenter");
			this.presenter = presenter;
			worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += WorkerDoWork;
			worker.RunWorkerCompleted += WorkerCompleted;
		}

		public FilterView GetView()
		{
			return view;
		}

		public void SetView(FilterView value)
		{
			view = value;
		}

		public void CancelLoading()
		{
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
		}

		public bool IsLoading()
		{
			return worker.IsBusy;
		}

		/// <summary>
		/// Starts the worker with the wizard's connection and the argument for Load; a request while it runs
		/// is dropped.
		/// </summary>
		protected void RunWorker(object argument)
		{
			if (worker.IsBusy)
			{
				return;
			}
			GetView().BeginWaiting();
			presenter.SetButtonsEnabledAndUpdate(false);
			worker.RunWorkerAsync(new object[] { presenter.GetDataConnection(), argument });
		}

		/// <summary>
		/// Runs on the worker thread; the connection is opened when it is closed.
		/// </summary>
		protected abstract object Load(IDataConnection connection, object argument);

		/// <summary>
		/// Runs on the UI thread with the result of Load.
		/// </summary>
		protected abstract void OnLoaded(object result);

		private void WorkerDoWork(object sender, DoWorkEventArgs e)
		{
			object[] arguments = (object[])e.Argument;
			IDataConnection connection = (IDataConnection)arguments[0];
			Guard.ArgumentNotNull(connection, "connection");
			if (!connection.ConnectionSupport.IsOpen)
			{
				connection.ConnectionSupport.Open();
			}
			e.Result = Load(connection, arguments[1]);
			e.Cancel = worker.CancellationPending;
		}

		private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled || presenter.IsTracingStarted())
			{
				return;
			}
			GetView().EndWaiting();
			if (e.Error != null)
			{
				presenter.ShowPageError(GetView(), e.Error);
				return;
			}
			OnLoaded(e.Result);
			presenter.SetButtonsEnabledAndUpdate(true);
			GetView().OnReady();
		}
	}
}
