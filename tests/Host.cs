using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using Xunit;

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<Host>
{
}

/// <summary>
/// The host's part, as Pushbutton PDF does it: Word started and handed to the plug-in. What the tests
/// change in the registry, the log and the global page setups is put back at the end.
/// </summary>
public class Host : IDisposable
{
	/// <summary>
	/// Each key listed here is copied when the fixture starts and put back when it is disposed.
	/// </summary>
	private static readonly string[] s_aKeys = { @"Software\Mirilix Software" };
	internal static readonly string LogFile = Path.Combine(Path.GetTempPath(), "PbPlusWord.log");
	internal static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mirilix Software");
	/// <summary>
	/// A null value means the key was absent at the start, so Dispose only deletes it.
	/// </summary>
	private Dictionary<string, object> m_htKeys = new Dictionary<string, object>();
	private byte[] m_aLog;
	private bool m_bSettingsFolder;
	private byte[] m_aGlobals;
	public readonly Microsoft.Office.Interop.Word.Application Word = new Microsoft.Office.Interop.Word.Application();
	public readonly WordPlugin Plugin;

	public Host()
	{
		// The copy is taken before the plug-in is made and initialised, so whatever it writes on
		// start is undone as well.
		foreach (string sKey in s_aKeys)
			m_htKeys[sKey] = Take(Registry.CurrentUser.OpenSubKey(sKey));
		m_aLog = File.Exists(LogFile) ? File.ReadAllBytes(LogFile) : null;
		m_bSettingsFolder = Directory.Exists(SettingsFolder);
		m_aGlobals = File.Exists(GlobalsFile) ? File.ReadAllBytes(GlobalsFile) : null;
		Plugin = new WordPlugin(new int[] { 1 });
		Plugin.Initialize(Word);
	}

	internal static string GlobalsFile { get { return Path.Combine(SettingsFolder, "Pushbutton PDF", "Word.plugin.xml"); } }

	internal static string Data(string pName)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", pName);
	}

	/// <summary>
	/// Opens a document in Word, as a user does, and gives back the plug-in's view of it.
	/// </summary>
	public WordNativeDoc Open(string pName)
	{
		object oFile = Data(pName);
		object m = Type.Missing;
		// Every optional parameter of the COM call is passed by ref, so each one needs a
		// Type.Missing variable.
		Word.Documents.Open(ref oFile, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
		return (WordNativeDoc) Plugin.GetActiveDoc();
	}

	public void CloseAll()
	{
		object m = Type.Missing;
		object oSave = WdSaveOptions.wdDoNotSaveChanges;
		((_Application) Word).Quit(ref oSave, ref m, ref m);
		// The plug-in's list is cleared too, so no document from an earlier test can be handed
		// back.
		Plugin.NativeDocList.Clear();
	}

	/// <summary>
	/// Runs pAction and closes the message box it shows; gives back the box's caption, or null.
	/// </summary>
	public static string Answer(System.Action pAction)
	{
		string sCaption = null;
		// This is a Windows Forms timer, so it ticks through the message loop that a modal box
		// runs. The handler therefore fires while pAction is blocked in that box.
		Timer oTimer = new Timer { Interval = 200 };
		oTimer.Tick += delegate
		{
			foreach (Form oForm in System.Windows.Forms.Application.OpenForms)
			{
				// The progress form is modal too, but it is not the box to answer, so closing it
				// would end the job.
				if (oForm.Modal && !(oForm is Mirilix.Utilities.GUI.FormProgress))
				{
					// One box is closed per tick. If several boxes come up, the caption of the
					// last one closed is returned.
					sCaption = oForm.Text;
					oForm.Close();
					break;
				}
			}
		};
		oTimer.Start();
		try
		{
			pAction();
		}
		finally
		{
			// The timer is stopped even when pAction throws, so it can't close boxes that a later
			// test expects.
			oTimer.Stop();
			oTimer.Dispose();
		}
		return sCaption;
	}

	public void Dispose()
	{
		CloseAll();
		foreach (KeyValuePair<string, object> oKey in m_htKeys)
		{
			Flush(Registry.CurrentUser.OpenSubKey(oKey.Key));
			// With false, a key that is already gone is not an error.
			Registry.CurrentUser.DeleteSubKeyTree(oKey.Key, false);
			if (oKey.Value != null)
				Put(Registry.CurrentUser, oKey.Key, (object[]) oKey.Value);
		}
		Restore(LogFile, m_aLog);
		// If the folder did not exist at the start, it is removed with everything in it. Otherwise
		// only the globals file is put back.
		if (!m_bSettingsFolder && Directory.Exists(SettingsFolder))
			Directory.Delete(SettingsFolder, true);
		else
			Restore(GlobalsFile, m_aGlobals);
	}

	private static void Restore(string pFile, byte[] pBytes)
	{
		// Null means the file did not exist at the start. File.Delete does not throw on a missing
		// file.
		if (pBytes == null)
			File.Delete(pFile);
		else
			File.WriteAllBytes(pFile, pBytes);
	}

	/// <summary>
	/// A key's values and subkeys: { name → value, name → { … } }.
	/// </summary>
	private static object[] Take(RegistryKey pKey)
	{
		// Null stands for an absent key, and Dispose then leaves that key deleted.
		if (pKey == null)
			return null;
		using (pKey)
		{
			Dictionary<string, object> htValues = new Dictionary<string, object>();
			Dictionary<string, object[]> htKeys = new Dictionary<string, object[]>();
			foreach (string sName in pKey.GetValueNames())
				htValues[sName] = pKey.GetValue(sName);
			foreach (string sName in pKey.GetSubKeyNames())
				htKeys[sName] = Take(pKey.OpenSubKey(sName));
			return new object[] { htValues, htKeys };
		}
	}

	/// <summary>
	/// Writes out what Mono's registry still holds for a key tree, so that nothing comes back after it is deleted.
	/// </summary>
	private static void Flush(RegistryKey pKey)
	{
		if (pKey == null)
			return;
		using (pKey)
		{
			foreach (string sName in pKey.GetSubKeyNames())
				Flush(pKey.OpenSubKey(sName));
			pKey.Flush();
		}
	}

	private static void Put(RegistryKey pParent, string pName, object[] pSnapshot)
	{
		using (RegistryKey oKey = pParent.CreateSubKey(pName))
		{
			foreach (KeyValuePair<string, object> oValue in (Dictionary<string, object>) pSnapshot[0])
				oKey.SetValue(oValue.Key, oValue.Value);
			foreach (KeyValuePair<string, object[]> oSub in (Dictionary<string, object[]>) pSnapshot[1])
				Put(oKey, oSub.Key, oSub.Value);
		}
	}
}

/// <summary>
/// A test that starts with no document open, the default settings and no global page setups, and a PDF path of its own.
/// </summary>
public abstract class HostTest : IDisposable
{
	protected readonly Host m_oHost;
	/// <summary>
	/// The GUID gives each test its own PDF, which Dispose deletes.
	/// </summary>
	protected readonly string m_sPdf = Path.Combine(Path.GetTempPath(), "mirevia-test-" + Guid.NewGuid().ToString("N") + ".pdf");

	protected HostTest(Host pHost)
	{
		m_oHost = pHost;
		m_oHost.CloseAll();
		// The key is deleted before Reload, so the plug-in's cached settings go back to the
		// defaults.
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\Mirilix Software", false);
		m_oHost.Plugin.GlobalConversionSettings.Reload();
		File.Delete(Host.GlobalsFile);
	}

	public void Dispose()
	{
		File.Delete(m_sPdf);
	}
}
