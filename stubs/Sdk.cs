// Stand-in for the Pushbutton PDF host's SDK (Mirilix.SDK, Mirilix.Utilities, Mirilix.Utilities.Brand,
// Mirilix.Brewery): the base classes that the plug-in derives from, its settings, page setups, log and
// printer, written from the plug-in's calls. The host itself can't run here. Its licence check,
// PushbuttonPub.ShowRegister, always refuses: nothing here registers a product.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using Mirilix.Utilities;

namespace Mirilix.SDK
{
	#region Enumerations

	public enum pbPageSetupTypeEnu { E_PBPSTYPE_ORIGINAL = 0, E_PBPSTYPE_CUSTOM = 1, E_PBPSTYPE_GLOBAL = 2, Model = E_PBPSTYPE_ORIGINAL }
	public enum WhatToPlotEnu { Current = 0, All = 1, Range = 2 }
	public enum PrintMarkupEnu { SystemSetting = 0, Print = 1, DontPrint = 2 }
	public enum AddToPubDocResultEnu { Success = 0, Aborted = 1, PlotFails = -1, PageSetupFails = -2, AddPageFails = -3 }
	public enum pbSaveAsResultEnu { Success = 0, ConversionFailed = -1, ReaderNotInstalled = -12, UserCancelled = -16 }
	public enum PbWindowStateEnu { Normal = 0, Minimized = 1, Maximized = 2 }

	#endregion

	/// <summary>
	/// A bag of named settings, kept as set and read back in the invariant culture.
	/// </summary>
	public abstract class ASettings
	{
		private Hashtable m_htValues = new Hashtable();
		private Hashtable m_htSaved = new Hashtable();

		public void Set(string pName, object pValue)
		{
			m_htValues[pName] = pValue;
		}

		public string GetString(string pName)
		{
			object oValue = m_htValues[pName];
			return oValue == null ? null : Convert.ToString(oValue, CultureInfo.InvariantCulture);
		}

		public double GetDouble(string pName)
		{
			double dValue;
			bool bValue;
			string sValue = GetString(pName);
			if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
				return dValue;
			return bool.TryParse(sValue, out bValue) && bValue ? 1 : 0;
		}

		public int GetInt(string pName)
		{
			return (int) GetDouble(pName);
		}

		public bool GetBool(string pName)
		{
			return GetDouble(pName) != 0;
		}

		/// <summary>
		/// Keeps a copy of the values, which RestoreSettings puts back.
		/// </summary>
		protected void UpdateSettings()
		{
			m_htSaved = (Hashtable) m_htValues.Clone();
		}

		protected void RestoreSettings()
		{
			m_htValues = (Hashtable) m_htSaved.Clone();
		}
	}

	/// <summary>
	/// The converter's job options, kept in the registry under the settings' BrewRegPath.
	/// </summary>
	public class JobOpts
	{
		private string m_sRegPath;
		public int ImageCompression = 1, JpegQuality = 75, ImageResolution = 300, ImageAliasingText = 4, ImageAliasingGraphics = 4;
		public bool LineMergeOn, PDFPostProcess, PDFProcessMasks, PDFFixStripedImages, PDFOptimizeSolidColorImages, PDFRemoveTextClipping;
		public int BlendMode, PDFVersion = 4, Orient;
		public double BlendAlpha = 1.0, Width = 612, Height = 792;

		internal JobOpts(string pRegPath)
		{
			m_sRegPath = pRegPath;
			using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(pRegPath))
			{
				foreach (FieldInfo oField in GetType().GetFields())
				{
					object oValue = oKey == null ? null : oKey.GetValue(oField.Name);
					if (oValue != null)
						oField.SetValue(this, Convert.ChangeType(oValue, oField.FieldType, CultureInfo.InvariantCulture));
				}
			}
		}

		public JobOpts Copy()
		{
			return (JobOpts) MemberwiseClone();
		}

		public void Save()
		{
			using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(m_sRegPath))
			{
				foreach (FieldInfo oField in GetType().GetFields())
					oKey.SetValue(oField.Name, Convert.ToString(oField.GetValue(this), CultureInfo.InvariantCulture));
			}
		}
	}

	public abstract class AConversionSettings : ASettings
	{
		public static readonly string DEFAULT_PROJECTS_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		protected JobOpts m_oJobOpts;

		public string AppName { get; private set; }

		/// <summary>
		/// Names the settings and loads the converter's job options from the registry.
		/// </summary>
		protected void Initialize(string pAppName)
		{
			AppName = pAppName;
			Set("BrewRegPath", @"Software\Mirilix Software\Pushbutton PDF\Brewery\" + pAppName);
			m_oJobOpts = new JobOpts(GetString("BrewRegPath"));
		}

		public JobOpts GetJobOptsCopy()
		{
			return m_oJobOpts.Copy();
		}

		public void SetString(string pName, string pValue)
		{
			Set(pName, pValue);
		}

		public abstract int Update();
		public abstract void Restore();
		public abstract void Reload();
	}

	/// <summary>
	/// A printer form; width and height in inches.
	/// </summary>
	public class Media
	{
		public Media(string pName, double pWidth, double pHeight) { Name = pName; Width = pWidth; Height = pHeight; }
		public string Name { get; private set; }
		public double Width { get; private set; }
		public double Height { get; private set; }
	}

	/// <summary>
	/// Page setups: the plug-in's own, and the named global ones kept in GlobalXMLFileName in the user's settings folder.
	/// </summary>
	public abstract class APageSetup : ASettings
	{
		protected pbPageSetupTypeEnu m_epbPageSetupType;
		protected bool m_bIsInitialed;
		protected string m_sCurrentPageSetup = "Global";
		private Hashtable m_htGlobals = new Hashtable();

		public bool IsInitiallized { get { return m_bIsInitialed; } }
		public pbPageSetupTypeEnu PageSetupType { get { return m_epbPageSetupType; } }

		public abstract string NativePageSetupName { get; }
		public abstract string GlobalXMLFileName { get; }
		protected abstract ArrayList PersistantList { get; }
		public abstract bool Initialize(ANativeDoc pNativeDoc);
		public abstract bool Initialize(ANativeDoc pNativeDoc, pbPageSetupTypeEnu pPageSetupTypeEnu);
		public abstract bool InitalizeGlobal(ANativeDoc pNativeDoc, string pName);
		public abstract void Restore();
		public abstract void SetMedia(Media pMedia);
		public abstract bool LoadDefaultGlobalPageSetup();
		protected abstract bool Update(ANativeDoc pNativeDoc);

		/// <summary>
		/// The host's page setup dialog applies the values it set, under the global name in "GlobalPageSetupSelected".
		/// </summary>
		public bool Apply(ANativeDoc pNativeDoc)
		{
			string sName = GetString("GlobalPageSetupSelected");
			m_sCurrentPageSetup = string.IsNullOrEmpty(sName) ? "Global" : sName;
			return Update(pNativeDoc);
		}

		/// <summary>
		/// A document with no stored choice uses its own page setup.
		/// </summary>
		protected void InitWithDefault()
		{
			m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL;
			Set("UsePageSetup", "0");
		}

		private string GlobalXMLPath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mirilix Software", "Pushbutton PDF", GlobalXMLFileName);
			}
		}

		protected void LoadGlobalPageSetups(ANativeDoc pNativeDoc)
		{
			m_htGlobals.Clear();
			if (File.Exists(GlobalXMLPath))
			{
				XmlDocument oXml = new XmlDocument();
				oXml.Load(GlobalXMLPath);
				foreach (XmlElement oSetup in oXml.DocumentElement.SelectNodes("PageSetup"))
				{
					Hashtable htValues = new Hashtable();
					foreach (XmlElement oValue in oSetup.SelectNodes("Value"))
						htValues[oValue.GetAttribute("Name")] = oValue.InnerText;
					m_htGlobals[oSetup.GetAttribute("Name")] = htValues;
				}
			}
			if (!m_htGlobals.ContainsKey("Global") && LoadDefaultGlobalPageSetup())
				SetGlobalPageSetup("Global");
		}

		protected bool ContainsGlobalPageSetup(string pName)
		{
			return m_htGlobals.ContainsKey(pName);
		}

		public virtual bool GetGlobalPageSetup(string pName)
		{
			Hashtable htValues = (Hashtable) m_htGlobals[pName];
			if (htValues == null)
				return false;
			foreach (DictionaryEntry oValue in htValues)
				Set((string) oValue.Key, oValue.Value);
			return true;
		}

		protected void SetGlobalPageSetup(string pName)
		{
			Hashtable htValues = new Hashtable();
			foreach (string sName in PersistantList)
				htValues[sName] = GetString(sName);
			m_htGlobals[pName] = htValues;
		}

		protected bool SaveGlobalPageSetups(ANativeDoc pNativeDoc)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(GlobalXMLPath));
				using (XmlTextWriter oXw = new XmlTextWriter(GlobalXMLPath, System.Text.Encoding.UTF8))
				{
					oXw.Formatting = Formatting.Indented;
					oXw.WriteStartElement("PageSetups");
					foreach (DictionaryEntry oSetup in m_htGlobals)
					{
						oXw.WriteStartElement("PageSetup");
						oXw.WriteAttributeString("Name", (string) oSetup.Key);
						foreach (DictionaryEntry oValue in (Hashtable) oSetup.Value)
						{
							oXw.WriteStartElement("Value");
							oXw.WriteAttributeString("Name", (string) oValue.Key);
							oXw.WriteString((string) oValue.Value ?? "");
							oXw.WriteEndElement();
						}
						oXw.WriteEndElement();
					}
					oXw.WriteEndElement();
				}
				return true;
			}
			catch (Exception pErr)
			{
				PushbuttonPub.log.Err("Mirilix.SDK.APageSetup.SaveGlobalPageSetups()", null, pErr);
				return false;
			}
		}
	}

	/// <summary>
	/// A document as the host sees it; data set with SetNativeData stays with it while it is open.
	/// </summary>
	public abstract class ANativeDoc
	{
		protected APlugin m_oPlugin;
		protected APageSetup m_oPageSetup;
		protected pbPageSetupTypeEnu m_SelectedPageSetupType;
		private Hashtable m_htNativeData = new Hashtable();

		protected ANativeDoc(APlugin pPlugin)
		{
			m_oPlugin = pPlugin;
		}

		public APageSetup PageSetup { get { return m_oPageSetup; } }

		public string[] GetNativeData(string pName)
		{
			return (string[]) m_htNativeData[pName];
		}

		public void SetNativeData(string pName, string[] pData)
		{
			m_htNativeData[pName] = pData;
		}

		public abstract bool CloseDoc(bool pSave);
		public abstract string CurrentPageType { get; }
		public abstract string CurrentSheetName { get; set; }
		public abstract bool ExeCmd(string pCmd, string pArgs);
		public abstract string FullName { get; }
		public abstract bool GetDoc(ref object pNativeApp, ref object pDoc);
		public abstract string GetSheetName(int pSheetNum);
		public abstract bool Initialize(object pDoc);
		public abstract bool IsActive { get; }
		public abstract string Name { get; }
		public abstract bool OpenDoc(ref object pNativeApp, string pFileName);
		public abstract AddToPubDocResultEnu PlotLayoutToPubDoc(PubDoc pubDoc, string[] pSheetNames, JobOpts pJobOptions, bool pSilent, bool pPlotByView, XmlTextWriter pXw, string pOutFile);
		public abstract bool Refresh();
		public abstract bool ReleaseDoc();
		public abstract int SheetCount { get; }
		public abstract bool TranslateCoordinates(double pXpos, double pYpos, out double pX, out double pY);
		public abstract PbWindowStateEnu WindowState { get; set; }
		public abstract ArrayList FilterSheets(string pSheetFilter);
		public abstract bool GetPoint(out double pXpos, out double pYpos, string sLayout);
		public abstract bool GetRectangle(out double pX1, out double pY1, out double pX2, out double pY2, string sLayout);
	}

	/// <summary>
	/// A plug-in as the host loads it; the host's notification points write what they are told to the log.
	/// </summary>
	public abstract class APlugin
	{
		protected AConversionSettings m_oGlobalConversionSettings;
		protected ArrayList m_oNativeDocs = new ArrayList();
		protected bool m_bIsBatchEnabled = true;

		protected APlugin(int[] pProductCodes)
		{
			ProductCodes = pProductCodes;
		}

		public int[] ProductCodes { get; private set; }
		public IntPtr Hwnd { get; set; }
		public AConversionSettings GlobalConversionSettings { get { return m_oGlobalConversionSettings; } }
		public ArrayList NativeDocList { get { return m_oNativeDocs; } }

		public ANativeDoc GetDocByName(string pName)
		{
			foreach (ANativeDoc oDoc in m_oNativeDocs)
			{
				if (oDoc.FullName == pName || (oDoc.FullName == "" && oDoc.Name == pName))
					return oDoc;
			}
			return null;
		}

		/// <summary>
		/// True while the host runs a batch.
		/// </summary>
		public bool GetInterfaceLocked(IntPtr pHwnd)
		{
			return !m_bIsBatchEnabled;
		}

		protected void OnDocOpenStub(string pFileName) { PushbuttonPub.log.Log("Host", "Document opened: " + pFileName); }
		protected void OnDocSaveStub(string pFileName) { PushbuttonPub.log.Log("Host", "Document saved: " + pFileName); }
		protected void OnSaveAsBeginStub(string pFileName) { PushbuttonPub.log.Log("Host", "Save as begins: " + pFileName); }
		protected void OnSaveAsNotifyStub(PubDoc pPubDoc) { PushbuttonPub.log.Log("Host", "Saving pages: " + pPubDoc.PageCount); }
		protected void OnSaveAsEndStub(string pFileName) { PushbuttonPub.log.Log("Host", "Save as ended: " + pFileName); }
		public void OnAddPageStub(PubDoc pPubDoc, string pSheetName, bool pSilent) { PushbuttonPub.log.Log("Host", "Page added: " + pSheetName); }

		public abstract bool ConvertToPDF(IntPtr pHwnd);
		public abstract bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, bool pPromtFileName);
		protected abstract ANativeDoc CreateNativeDoc();
		public abstract ANativeDoc GetActiveDoc();
		public abstract string GetHelpFile();
		public abstract bool Initialize(object pNativeApp);
		public abstract bool InitializeNoApp();
		public abstract void QuitApp();
		public abstract void ReleaseApp();
		public abstract bool ResetBatchEnabled();
		public abstract bool SetBatchEnabled();
		public abstract string Version();
		public abstract ArrayList BatchSupportedWhatToPlot { get; }
		public abstract string DefaultUnit();
		public abstract void OnTextFormat(object sender);
		public abstract string PageDescriptor { get; }
		public abstract ArrayList SupportedFileExtensions { get; }
		public abstract ArrayList SupportedFileTypes { get; }
		public abstract bool VisibleGetPoint { get; }
		public abstract string GetProductName();
		public abstract string[] GetPlotLayoutList(ANativeDoc pNativeDoc);
	}

	public static class PushbuttonPub
	{
		public static readonly Lager log = new Lager();
		public const string APP_NAME = "Pushbutton PDF";
		public static readonly NumberFormatInfo NFI = CultureInfo.InvariantCulture.NumberFormat;
		internal static double s_dPrinterWidth, s_dPrinterHeight;
		internal static int s_iDrawingColor;

		public static string GetVersion()
		{
			return typeof(PushbuttonPub).Assembly.GetName().Version.ToString();
		}

		public static string GetVersionNumber(int pProductCode)
		{
			return GetVersion();
		}

		/// <summary>
		/// Nothing is registered here.
		/// </summary>
		public static string GetSerialNumber(int[] pProductCodes)
		{
			return "";
		}

		/// <summary>
		/// The licence check: it always refuses.
		/// </summary>
		public static bool ShowRegister(IntPtr pHwnd, int[] pProductCodes, bool pSilent)
		{
			log.Log("PushbuttonPub.ShowRegister()", "Not registered: the licence check refuses");
			return false;
		}

		public static string GetPrinterName()
		{
			return "Pushbutton PDF";
		}

		public static ArrayList GetPrinterForms()
		{
			return new ArrayList
			{
				new Media("Letter", 8.5, 11), new Media("Legal", 8.5, 14), new Media("Tabloid", 11, 17),
				new Media("A3", 11.69, 16.54), new Media("A4", 8.27, 11.69), new Media("A5", 5.83, 8.27)
			};
		}

		public static void SetPrinterPageSizeEx(double pWidth, double pHeight, int pOrientation, int pResolution, int pColor)
		{
			s_dPrinterWidth = pWidth;
			s_dPrinterHeight = pHeight;
			s_iDrawingColor = pColor;
		}

		public static void SetDrawingColor(int pColor)
		{
			s_iDrawingColor = pColor;
		}

		public static void ResetPrinterPageSize()
		{
			s_dPrinterWidth = 0;
			s_dPrinterHeight = 0;
		}
	}
}

namespace Mirilix.Utilities
{
	/// <summary>
	/// The log: a file in the temp folder, its lines indented by Begin and End.
	/// </summary>
	public class Lager
	{
		private string m_sPath;
		private string m_sIndent = "";

		public string FileName { get { return m_sPath; } }

		public void Open(string pFileName, string pHeader, string pSerial)
		{
			m_sPath = Path.Combine(Path.GetTempPath(), pFileName);
			Write("==== " + DateTime.Now.ToString("s") + " " + pHeader + " " + pSerial);
		}

		public void Log(string pMessage) { Log(null, pMessage); }
		public void Log(string pWhere, string pMessage) { Write((pWhere ?? "") + (string.IsNullOrEmpty(pWhere) ? "" : ": ") + (pMessage ?? "")); }
		public void Debug(string pWhere, string pMessage) { Log(pWhere, "DEBUG " + pMessage); }

		public void Begin(string pWhere)
		{
			Write("Begin " + pWhere);
			m_sIndent += "  ";
		}

		public void End() { End(null); }

		public void End(string pResult)
		{
			m_sIndent = m_sIndent.Length >= 2 ? m_sIndent.Substring(2) : "";
			Write("End " + (pResult ?? ""));
		}

		public void Err(string pWhere, string pMessage, Exception pErr)
		{
			Log(pWhere, "ERROR " + (pMessage ?? "") + (pErr == null ? "" : " " + pErr));
		}

		public void Show(string pWhere)
		{
			try
			{
				Process.Start(m_sPath);
			}
			catch (Exception pErr)
			{
				Err(pWhere, "Could not show the log", pErr);
			}
		}

		private void Write(string pLine)
		{
			if (m_sPath == null)
				return;
			lock (this)
				File.AppendAllText(m_sPath, m_sIndent + pLine + Environment.NewLine);
		}
	}
}

namespace Mirilix.Utilities.Brand
{
	public static class BrandManager
	{
		public const string SubProductWord = "Pushbutton PDF for Word";
		public const string ErrorUnknown = "An unknown error occurred.";
	}
}

namespace Mirilix.Brewery
{
	public static class SystemPrinter
	{
		/// <summary>
		/// "A4" or "Letter", from the system's paper setting (/etc/papersize); Letter when unset.
		/// </summary>
		public static string GetDefaultPageSize()
		{
			string sPaper = File.Exists("/etc/papersize") ? File.ReadAllText("/etc/papersize").Trim().ToLowerInvariant() : "";
			return sPaper == "a4" ? "A4" : "Letter";
		}
	}
}
