/*
 * A static facade opens one progress window at a time and forwards steps to LoadingInProgress.
 * ProgressForm is a small WinForms dialog that, once loaded, runs an optional work delegate on a
 * lowest-priority thread and shows progress out of 100, marshaling updates and closing from that
 * thread to the UI thread with Invoke. SafeThread wraps a thread start so that exceptions go to a
 * shared static handler instead of escaping the thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

//use only in one thread. Root accessed to methods through static object

namespace ValneVio.SystemUtils
{
	public class ProgressBar
	{
		static ProgressForm progressBar;
		/// <summary>
		/// Set by Open and cleared only by Close, so a second Open before Close throws.
		/// </summary>
		static bool active = false;

		public static void Open(string windowTitle, string processTitle, int stepsCount)
		{
			if (active)
			{
				throw new Exception("Second progress bar opened (Operation can't be comlpleted)");
			}

			active = true;

			// With no work delegate and automatic closing turned off, the form's worker thread
			// does nothing, and the window stays open until Close is called.
			progressBar = new ProgressForm(null, windowTitle, processTitle, null);
			progressBar.ShowInTaskbar = true;
			progressBar.AutomaticalClosing = false;
			progressBar.Show();
			LoadingInProgress.Init(progressBar);
			LoadingInProgress.Begin(stepsCount);
		}

		public static void Close()
		{
			LoadingInProgress.End();
			LoadingInProgress.Uninit();
			progressBar.Close();

			active = false;
		}

		public static void Step()
		{
			LoadingInProgress.NextStep();
		}
	}

	public class ProgressForm : Form, IProgressReceiver
	{
		private ProgressThreadDelegate progressThreadFunc;
		private SafeThread asyncConcession;
		private object[] workData;
		private bool endStatus;
		private IContainer components;
		private GroupBox progressGroupBox;
		private System.Windows.Forms.ProgressBar progressBar;
		private string dialogName = string.Empty;
		private string endMessage = string.Empty;
		private bool automaticalClosing = true;

		/// <summary>
		/// Hides Form.Show(IWin32Window): calling it through a ProgressForm reference throws, and
		/// Open uses the parameterless Show.
		/// </summary>
		public void Show(IWin32Window owner)
		{
			throw new Exception();
		}
		
		public delegate void DSetProgress(int progress);

		public ProgressForm(ProgressThreadDelegate threadFunc, string name, string progressText, object[] data)
		{
			progressThreadFunc = threadFunc;
			dialogName = name;
			workData = data;
			InitializeComponent();
			progressGroupBox.Text = progressText;
		}

		public string DialogName { get => dialogName; set => dialogName = value; }
		public bool AutomaticalClosing { get => automaticalClosing; set => automaticalClosing = value; }

		public object[] GetData()
		{
			return workData;
		}

		void IProgressReceiver.SetProgress(int a) { SetProgress(a); }

		public bool EndStatus { get => endStatus; set => endStatus = value; }
		public string EndMessage { get => endMessage; set => endMessage = value; }

		public void SetProgress(int progress)
		{
			// May be called from the worker thread, so it re-enters itself on the UI thread;
			// Invoke blocks until the UI thread has applied the value.
			if (InvokeRequired)
			{
				this.Invoke(new DSetProgress(SetProgress), new object[] { progress });
				return;
			}

			Text = dialogName;

			// The bounds match the Maximum of 100 set in OnLoad, since ProgressBar.Value throws
			// outside Minimum..Maximum.
			Mathematics.MathUtils.PutToRange(ref progress, 0, 100);

			progressBar.Value = progress;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			Text = dialogName;
			progressBar.Maximum = 100;

			asyncConcession = new SafeThread(new ThreadStart(_updateProcessAsync));
			asyncConcession.Thread.Name = "Async concession";
			asyncConcession.Thread.Priority = ThreadPriority.Lowest;
			asyncConcession.Thread.Start();
		}

		private delegate void CloseDelegate();

		private void _updateProcessAsync()
		{
			if (progressThreadFunc != null)
			{
				// The work delegate receives this form, which is also its IProgressReceiver.
				progressThreadFunc(this);
			}

			if (automaticalClosing)
			{
				_close();
			}
		}

		private void _close()
		{
			if (InvokeRequired)
			{
				this.Invoke(new CloseDelegate(Close));
				return;
			}
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			progressGroupBox = new GroupBox();
			progressBar = new System.Windows.Forms.ProgressBar();
			progressGroupBox.SuspendLayout();
			SuspendLayout();
			// 
			// progressGroupBox
			// 
			progressGroupBox.Controls.Add(progressBar);
			progressGroupBox.Location = new Point(12, 12);
			progressGroupBox.Name = "progressGroupBox";
			progressGroupBox.Size = new Size(284, 58);
			progressGroupBox.TabIndex = 0;
			progressGroupBox.TabStop = false;
			progressGroupBox.Text = "Progress";
			progressGroupBox.UseWaitCursor = true;
			// 
			// progressBar
			// 
			progressBar.Location = new Point(18, 21);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(248, 23);
			progressBar.Style = ProgressBarStyle.Continuous;
			progressBar.TabIndex = 0;
			progressBar.UseWaitCursor = true;
			// 
			// ProgressForm
			// 
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(307, 80);
			ControlBox = false;
			Controls.Add(progressGroupBox);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProgressForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			Text = "ProgressForm";
			UseWaitCursor = true;
			Load += new EventHandler(OnLoad);
			progressGroupBox.ResumeLayout(false);
			ResumeLayout(false);
		}
	}

	public class SafeThread
	{
		public delegate void DHandleUnhandledException(object o);

		public static DHandleUnhandledException HandleUnhandledException;

		private Thread m_MainThread;
		private ThreadStart m_MainThreadFunction;

		public SafeThread(ThreadStart StartFunction)
		{
			m_MainThreadFunction = StartFunction;
			// The thread runs MainFunction rather than the given function directly, and it is not
			// started here; callers start it through the Thread property.
			m_MainThread = new Thread(new ThreadStart(MainFunction));
		}

		public void MainFunction()
		{
			try
			{
				m_MainThreadFunction();
			}
			catch (Exception o)
			{
				// With no handler set, the exception is dropped and the thread ends.
				if (HandleUnhandledException != null)
				{
					HandleUnhandledException(o);
				}
			}
		}

		public Thread Thread => m_MainThread;
	}
}
