// Stand-in for the Pushbutton PDF host's GUI helpers (Mirilix.Utilities.GUI): its message boxes, window
// wrapper, text box and progress form, written from the plug-in's calls.
using System;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Mirilix.Utilities;

namespace Mirilix.Utilities.GUI
{
	public class WinWrapper : IWin32Window
	{
		public WinWrapper(IntPtr pHandle) { Handle = pHandle; }
		public IntPtr Handle { get; private set; }
	}

	public class PushbuttonTextBox : TextBox
	{
		public double Data { get; set; }
	}

	/// <summary>
	/// Message boxes from a resource file: the text of a key, with its arguments, and the buttons named
	/// beside it under "key.Buttons" (OK when there is none).
	/// </summary>
	public class BBMsgBox
	{
		private ResourceManager m_oResources;
		private string m_sAppName;
		private Lager m_oLog;

		public BBMsgBox(string pResourceBaseName, Assembly pAssembly, string pHelpFile, string pAppName, Lager pLog)
		{
			m_oResources = new ResourceManager(pResourceBaseName, pAssembly);
			m_sAppName = pAppName;
			m_oLog = pLog;
		}

		public DialogResult MsgBox(IWin32Window pOwner, string pKey, string[] pArgs)
		{
			string sText = string.Format(m_oResources.GetString(pKey) ?? pKey, pArgs);
			string sButtons = m_oResources.GetString(pKey + ".Buttons");
			MessageBoxButtons eButtons = sButtons == null ? MessageBoxButtons.OK : (MessageBoxButtons) Enum.Parse(typeof(MessageBoxButtons), sButtons);
			m_oLog.Log("BBMsgBox", pKey + ": " + sText);
			if (pOwner != null && pOwner.Handle == IntPtr.Zero)
				pOwner = null;
			return MessageBox.Show(pOwner, sText, m_sAppName, eButtons);
		}
	}

	public interface IProgressCallback
	{
		void Begin(int pMinimum, int pMaximum);
		void SetText(string pText);
		void Increment(int pValue);
		bool IsAborting { get; }
		int Result { get; set; }
		void End();
	}

	/// <summary>
	/// A modal progress form that runs its callback on a worker thread, with itself as the IProgressCallback.
	/// </summary>
	public class FormProgress : Form, IProgressCallback
	{
		private Label m_oLabel = new Label();
		private ProgressBar m_oBar = new ProgressBar();
		private Button m_oCancel = new Button();
		private WaitCallback m_oCallback;
		private volatile bool m_bAborting;

		private FormProgress(WaitCallback pCallback, string pText)
		{
			m_oCallback = pCallback;
			Text = pText;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(360, 110);
			m_oLabel.SetBounds(12, 12, 336, 20);
			m_oLabel.Text = pText;
			m_oBar.SetBounds(12, 40, 336, 20);
			m_oCancel.SetBounds(273, 72, 75, 26);
			m_oCancel.Text = "Cancel";
			m_oCancel.Click += delegate { m_bAborting = true; };
			Controls.AddRange(new Control[] { m_oLabel, m_oBar, m_oCancel });
		}

		public int Result { get; set; }
		public bool IsAborting { get { return m_bAborting; } }

		public static FormProgress ProgressShow(IWin32Window pOwner, WaitCallback pCallback, string pText)
		{
			FormProgress oForm = new FormProgress(pCallback, pText);
			oForm.ShowDialog(pOwner != null && pOwner.Handle != IntPtr.Zero ? pOwner : null);
			return oForm;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			new Thread(() => m_oCallback(this)) { IsBackground = true }.Start();
		}

		public void Begin(int pMinimum, int pMaximum)
		{
			OnUi(() => { m_oBar.Minimum = pMinimum; m_oBar.Maximum = pMaximum; });
		}

		public void SetText(string pText)
		{
			OnUi(() => m_oLabel.Text = pText);
		}

		public void Increment(int pValue)
		{
			OnUi(() => m_oBar.Value = Math.Min(m_oBar.Maximum, m_oBar.Value + pValue));
		}

		public void End()
		{
			OnUi(Close);
		}

		private void OnUi(MethodInvoker pAction)
		{
			if (InvokeRequired)
				BeginInvoke(pAction);
			else
				pAction();
		}
	}
}
