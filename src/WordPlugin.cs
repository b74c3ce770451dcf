/*
 * Exports the active Word document to PDF for a host plugin framework. ConvertToPDF checks the
 * interface lock, the document's protection and registration, then picks an output path from the
 * settings or a Save As prompt. It then opens a progress form whose worker, ProcessPlotSheets,
 * uses RunPlotOnUiThread to run DoProcessPlotSheets on the form's thread. That method plots the
 * pages chosen by GetPlotLayoutList into a PubDoc, which ConvertToPDF then saves. The worker
 * delegate takes no arguments, so per-job state passes through instance fields that are set before
 * the form opens and cleared in ConvertToPDF's finally block. Initialize must run first, since it
 * stores the Word application that GetActiveDoc reads.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using Mirilix.MireVia.Properties;
using Mirilix.SDK;
using Mirilix.Utilities;
using Mirilix.Utilities.Brand;
using Mirilix.Utilities.GUI;

public class WordPlugin : APlugin
{
	/// <summary>
	/// Set only by Initialize. While it is null, GetActiveDoc catches the resulting exception and
	/// returns null.
	/// </summary>
	private Microsoft.Office.Interop.Word.Application m_oApp;
	/// <summary>
	/// Per-job state for the worker: ConvertToPDF sets these four fields before plotting and nulls
	/// them in its outer finally block.
	/// </summary>
	private PubDoc m_oDocument;
	private XmlTextWriter m_oXw;
	private JobOpts m_oOpts;
	private string m_sFilePath;
	/// <summary>
	/// Page numbers indexed by section position, which GetSectionPageNumber reads 1-based.
	/// </summary>
	private ArrayList page_position;
	/// <summary>
	/// Static, so every instance shares the box built by the most recent constructor.
	/// </summary>
	private static BBMsgBox s_oBbMsgBox;
	/// <summary>
	/// Hand-off between RunPlotOnUiThread and DoProcessPlotSheets, because MethodInvoker passes no
	/// arguments and returns nothing.
	/// </summary>
	private IProgressCallback m_oPCB;
	private int m_iPlotResult;

	public WordPlugin(int[] pProductCodes) : base(pProductCodes)
	{
		// The log is opened first because the message box below is given the same log.
		PushbuttonPub.log.Open("PbPlusWord.log", BrandManager.SubProductWord + " v" + PushbuttonPub.GetVersion() + " dll:" + this.Version(), PushbuttonPub.GetSerialNumber(this.ProductCodes));
		s_oBbMsgBox = new BBMsgBox("Mirilix.MireVia.Properties.Resources", Assembly.GetExecutingAssembly(), this.GetHelpFile(), PushbuttonPub.APP_NAME, PushbuttonPub.log);
		this.page_position = new ArrayList();
		this.m_oGlobalConversionSettings = new WordConversionSettings();
    }
    public DialogResult ShowMessage(string sRes)
    {
        return s_oBbMsgBox.MsgBox(new WinWrapper(this.Hwnd), sRes, new string[] { "" });
    }

    public DialogResult ShowMessage(string sRes, string strfile)
    {
        return s_oBbMsgBox.MsgBox(new WinWrapper(this.Hwnd), sRes, new string[] { strfile });
    }

	/// <summary>
	/// pPos is 1-based. With three entries, pPos 3 reads index 2, while 0, negative values or 4
	/// give -1.
	/// </summary>
	internal int GetSectionPageNumber(int pPos)
	{
		int iPageNumber;
		if (pPos > 0 && pPos <= this.page_position.Count)
		{
			iPageNumber = (int) this.page_position[pPos - 1];
		}
		else
		{
			iPageNumber = -1;
		}
		return iPageNumber;
	}

	/// <summary>
	/// Uses no XML writer and no forced folder, and prompts only if the PromptForFileName setting
	/// is on.
	/// </summary>
	public override bool ConvertToPDF(IntPtr pHwnd)
	{
		bool bPromptForFileName = m_oGlobalConversionSettings.GetBool("PromptForFileName");
		return this.ConvertToPDF(pHwnd, null, null, bPromptForFileName);
	}

	public override bool ConvertToPDF(IntPtr pHwnd, XmlTextWriter pXw, string pOutputPath, bool pPromtFileName)
	{
		try
		{
			try
			{
				PushbuttonPub.log.Log("", "");
				PushbuttonPub.log.Begin("BbWordPdf.WordPlugin.ConvertToPDF()");
				if (this.GetInterfaceLocked(pHwnd))
				{
					return false;
				}
				WordNativeDoc document = (WordNativeDoc) this.GetActiveDoc();
				if (document == null)
				{
					return false;
				}
				// Only unprotected documents and documents that allow only tracked revisions go
				// on; any other protection type shows an error and stops.
				if ((document.WordDocument.ProtectionType != WdProtectionType.wdAllowOnlyRevisions) && (document.WordDocument.ProtectionType != WdProtectionType.wdNoProtection))
				{
					this.ShowMessage("MSG_ERR_PROTECTED_DOCUMENT");
					return false;
				}
				// If registration fails, control falls through to the return false after this
				// block.
				if (PushbuttonPub.ShowRegister(pHwnd, this.ProductCodes, false))
				{
					if (document != null)
					{
						_Document oWordDocument = document.WordDocument;
						// The current view is saved so the finally block can restore it after the
						// switch to print view, even on an early return or an exception.
						WdViewType type = oWordDocument.ActiveWindow.View.Type;
						try
						{
							m_oDocument = new PubDoc();
							// A copy, so changes made during the job do not alter the global
							// options.
							m_oOpts = this.m_oGlobalConversionSettings.GetJobOptsCopy();
							m_oXw = pXw;
							WordPageSetup pageSetup = (WordPageSetup) document.PageSetup;
							// The warning appears only while the registry value is empty and the
							// page size matches no known media. Answering No writes "0", which
							// stops later warnings.
							if (((WordConversionSettings.ReadRegistryValue("ShowPapersizeWarning", "") == "") && (pageSetup.FindMatchingMedia(document) == -1)) && (this.ShowMessage("MSG_WARN_CUSTOM_PAGESIZE") == DialogResult.No))
							{
								WordConversionSettings.WriteRegistryValue("ShowPapersizeWarning", "0");
							}
							string outputPath = "";
							string fullName = document.FullName;
							string sBaseName = document.Name;
							sBaseName = Path.GetFileNameWithoutExtension(sBaseName);
							// Default path is the document's folder plus its base name, for
							// example C:\Docs\Report.docx becomes C:\Docs\Report.pdf.
							outputPath = Path.GetDirectoryName(fullName) + @"\" + sBaseName + ".pdf";
							// A caller-given folder wins. Otherwise UseLastFolder "1" uses
							// LastFolder and "2" uses ProjectsFolder. Any other value, or an empty
							// folder setting, keeps the document's own folder.
							if ((pOutputPath != null) && (pOutputPath.Length > 0))
							{
								outputPath = pOutputPath + @"\" + sBaseName + ".pdf";
							}
							else
							{
								string sUseLastFolder = this.m_oGlobalConversionSettings.GetString("UseLastFolder");
								if (sUseLastFolder != null)
								{
									if (!(sUseLastFolder == "1"))
									{
										if (sUseLastFolder == "2")
										{
											string sProjectsFolder = this.m_oGlobalConversionSettings.GetString("ProjectsFolder");
											if (sProjectsFolder.Length > 0)
											{
												outputPath = sProjectsFolder + @"\" + sBaseName + ".pdf";
											}
										}
									}
									else
									{
										string path = this.m_oGlobalConversionSettings.GetString("LastFolder");
										if (path.Length > 0)
										{
											outputPath = path + @"\" + sBaseName + ".pdf";
										}
									}
								}
							}
							// A document whose FullName has no folder part, as with a name alone,
							// forces the Save As prompt below.
							if (fullName == "")
							{
								return false;
							}
							if (pPromtFileName || (Path.GetDirectoryName(fullName).Length == 0))
							{
								outputPath = this.m_oDocument.ShowSaveAs(pHwnd, outputPath, this.m_oGlobalConversionSettings.AppName, this.m_oOpts);
								this.m_oGlobalConversionSettings.Reload();
							}
							else
							{
								// Probes for write access by creating and then deleting the file,
								// so any existing file at that path is truncated and removed. On
								// failure the user can retry, which loops again, or cancel.
								while (true)
								{
									try
									{
										FileInfo info = new FileInfo(outputPath);
										FileStream stream = info.Create();
										stream.Close();
										File.Delete(outputPath);
										break;
									}
									catch (Exception)
									{
										if (this.ShowMessage("MSG_ERR_FILE_ACCESS_ERROR", outputPath) == DialogResult.Cancel)
										{
											return false;
										}
										continue;
									}
								}
							}
							// An empty path, such as an empty result from ShowSaveAs, ends the job
							// here.
							if (outputPath == "")
							{
								PushbuttonPub.log.Err(null, "Could not get a valid Output Filename", null);
								return false;
							}
							else
							{
								this.m_sFilePath = outputPath;
								base.OnSaveAsBeginStub(outputPath);
								PushbuttonPub.log.Log(null, "PLUGIN STARTING OUTPUT FILE: " + outputPath);
								oWordDocument.ActiveWindow.View.Type = WdViewType.wdPrintView;
								// ProgressShow runs ProcessPlotSheets as the worker. A negative
								// Result means failure, Aborted means the user cancelled, and
								// anything else moves on to saving.
								FormProgress progress = FormProgress.ProgressShow(new WinWrapper(pHwnd), new WaitCallback(this.ProcessPlotSheets), Resources.ProgressPlotMessage);
								if (progress.Result < 0)
								{
									PushbuttonPub.log.Err(null, "PlotLayoutToPubDoc Failure Code: " + progress.Result.ToString(), null);
									return false;
								}
								else if (progress.Result == (int) AddToPubDocResultEnu.Aborted)
								{
									PushbuttonPub.log.Log("", "User Cancelled");
									return false;
								}
								else
								{
									base.OnSaveAsNotifyStub(this.m_oDocument);
									// UserCancelled and ReaderNotInstalled are only logged or
									// reported, and other negative results show the error dialog.
									// All three fall through to return false. Success stores
									// LastFolder, which UseLastFolder "1" reads next time.
									pbSaveAsResultEnu eResult = this.m_oDocument.SaveAs(pHwnd, this.ProductCodes, outputPath, this.m_oGlobalConversionSettings.AppName);
									if (eResult == pbSaveAsResultEnu.UserCancelled)
									{
										PushbuttonPub.log.Log("", "User Cancelled");
									}
									else if (eResult == pbSaveAsResultEnu.ReaderNotInstalled)
									{
										PushbuttonPub.log.Err(null, "Reader Not Installed", null);
										this.ShowMessage("MSG_ERR_READER_NOT_INSTALLED", Path.GetExtension(outputPath));
									}
									else if ((int) eResult < 0)
									{
										PushbuttonPub.log.Err(null, "ERROR SAVING OUTPUT FILE: " + ((int) eResult).ToString() + " : " + eResult.ToString() + ", " + this.m_oDocument.ConverterErrorDescription, null);
										if (this.ShowMessage("MSG_ERR_UNKNOWN_ERROR", BrandManager.ErrorUnknown) == DialogResult.Yes)
										{
											PushbuttonPub.log.Show("");
										}
									}
									else
									{
										base.OnSaveAsEndStub(outputPath);
										PushbuttonPub.log.Log(null, "OUTPUT FILE SAVED");
										this.m_oGlobalConversionSettings.SetString("LastFolder", Path.GetDirectoryName(outputPath));
										this.m_oGlobalConversionSettings.Update();
										return true;
									}
								}
							}
						}
						finally
						{
							oWordDocument.ActiveWindow.View.Type = type;
						}
					}
					else
					{
						PushbuttonPub.log.Err(null, "Could Not Validate Active Document", null);
						return false;
					}
				}
				return false;
			}
			catch (Exception exception)
			{
				// Any exception from the steps above offers to show the log, logs the exception
				// and returns false.
				if (this.ShowMessage("MSG_ERR_UNKNOWN_ERROR", BrandManager.ErrorUnknown) == DialogResult.Yes)
				{
					PushbuttonPub.log.Show("");
				}
				PushbuttonPub.log.Err(null, null, exception);
			}
			return false;
		}
		finally
		{
			// Runs on every exit path. It resets the printer page size and clears the per-job
			// fields so a later call cannot see stale state.
			PushbuttonPub.ResetPrinterPageSize();
			this.m_oOpts = null;
			this.m_oDocument = null;
			this.m_oXw = null;
			this.m_sFilePath = null;
			PushbuttonPub.log.Log(null, "-------------------------------");
			PushbuttonPub.log.Log(null, "-   End Creation\t\t\t   -");
			PushbuttonPub.log.Log(null, "-------------------------------");
			PushbuttonPub.log.End();
			PushbuttonPub.log.Log("", "");
		}
    }

	protected override ANativeDoc CreateNativeDoc()
	{
		return new WordNativeDoc(this);
    }
    
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    /// <summary>
    /// Looks up a cached wrapper by the document's label. If none is found, it creates and
    /// initializes one and inserts it at the front of m_oNativeDocs. Exceptions are logged and
    /// whatever was found so far, possibly null, is returned.
    /// </summary>
    public override ANativeDoc GetActiveDoc()
	{
		ANativeDoc docByName = null;
		try
		{
			_Document activeDocument = m_oApp.ActiveDocument;
			if (activeDocument != null)
			{
				string sLabel = WordNativeDoc.GetDocumentLabel(activeDocument);
				docByName = base.GetDocByName(sLabel);
				if (docByName == null)
				{
					docByName = this.CreateNativeDoc();
					docByName.Initialize(activeDocument);
					base.m_oNativeDocs.Insert(0, docByName);
				}
			}
			return docByName;
		}
		catch (Exception exception)
		{
			PushbuttonPub.log.Err(null, null, exception);
			return docByName;
		}
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Reads HelpFile from a LocalMachine key and returns an empty string when the key is missing.
    /// </summary>
    public override string GetHelpFile()
	{
		string sHelpFile = "";
		RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Mirilix Software\Pushbutton PDF\Office");
		if (key != null)
		{
			sHelpFile = (string) key.GetValue("HelpFile");
			key.Close();
		}
		return sHelpFile;
	}

	public override bool InitializeNoApp()
	{
		return false;
	}

	/// <summary>
	/// Hooks new, open and before-save events. Each handler forwards the document's FullName to a
	/// base-class stub.
	/// </summary>
	public override bool Initialize(object pNativeApp)
	{
		this.m_oApp = (Microsoft.Office.Interop.Word.Application) pNativeApp;
		this.m_oApp.NewDocument += new ApplicationEvents4_NewDocumentEventHandler(this.HandleDocNew);
		this.m_oApp.DocumentOpen += new ApplicationEvents4_DocumentOpenEventHandler(this.HandleDocOpen);
		this.m_oApp.DocumentBeforeSave += new ApplicationEvents4_DocumentBeforeSaveEventHandler(this.HandleDocSave);
		return true;
	}

	/// <summary>
	/// Quits Word without saving changes and then releases the COM reference. Errors are logged and
	/// not rethrown.
	/// </summary>
	public override void QuitApp()
	{
		try
		{
			try
			{
				PushbuttonPub.log.Begin("BbWordPdf.WordPlugin.QuitApp()");
				if (this.m_oApp != null)
				{
					object oMissing1 = Type.Missing;
					object oMissing2 = Type.Missing;
					object oSaveOpt = WdSaveOptions.wdDoNotSaveChanges;
					((_Application) this.m_oApp).Quit(ref oSaveOpt, ref oMissing1, ref oMissing2);
					ReleaseCom(m_oApp);
				}
			}
			catch (Exception exception)
			{
				PushbuttonPub.log.Err("", "", exception);
			}
		}
		finally
		{
			PushbuttonPub.log.End();
		}
	}

    /// <summary>
    /// Any failure to release is swallowed.
    /// </summary>
    internal void ReleaseCom(object obj)
    {
        try
        {
            Marshal.ReleaseComObject(obj);
        }
        catch (Exception)
        {
        }
        finally
        {
            obj = null;
        }
    }

    public override void ReleaseApp()
	{
	}

	public override bool ResetBatchEnabled()
	{
		this.m_bIsBatchEnabled = true;
		return this.m_bIsBatchEnabled;
	}

	public override bool SetBatchEnabled()
	{
		this.m_bIsBatchEnabled = false;
		return true;
	}

	public override string ToString()
	{
		return base.ToString();
	}

	/// <summary>
	/// Falls back to the resource message if the assembly version cannot be read.
	/// </summary>
	public override string Version()
	{
		string sVersion = Resources.NoVersionMessage;
		try
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			sVersion = executingAssembly.GetName().Version.ToString();
		}
		catch (Exception)
		{
		}
		return sVersion;
	}

	public override ArrayList BatchSupportedWhatToPlot
	{
		get
		{
			ArrayList list = new ArrayList();
			list.Add("*Current*");
			list.Add("All Pages");
			list.Add("All Pages by Name");
			return list;
		}
	}

	public override string DefaultUnit()
	{
		return "";
	}

	/// <summary>
	/// A PushbuttonTextBox is normalized through a parse and reformat, so "1.50" becomes "1.5" with
	/// Data 1.5, and unparsable text becomes "0" with Data 0.0. A plain TextBox is only checked and
	/// is reset to "0" on failure. Parsing uses the current culture.
	/// </summary>
	public override void OnTextFormat(object sender)
	{
		if (sender is PushbuttonTextBox)
		{
			PushbuttonTextBox box = (PushbuttonTextBox) sender;
			try
			{
				double dValue = double.Parse(box.Text);
				box.Text = dValue.ToString();
				box.Data = dValue;
				return;
			}
			catch (Exception)
			{
				box.Text = "0";
				box.Data = 0.0;
				return;
			}
		}
		if (sender is TextBox)
		{
			TextBox box2 = (TextBox) sender;
			try
			{
				double.Parse(box2.Text);
				return;
			}
			catch (Exception)
			{
				box2.Text = "0";
				return;
			}
		}
	}

	public override string PageDescriptor
	{
		get
		{
			return "Page";
		}
	}

	public override ArrayList SupportedFileExtensions
	{
		get
		{
			ArrayList list = new ArrayList();
			list.Add(".doc");
			return list;
		}
	}

	public override ArrayList SupportedFileTypes
	{
		get
		{
			ArrayList list = new ArrayList();
			list.Add("Word Document (*.doc)|*.doc");
			list.Add("All Files (*.*)|*.*");
			return list;
		}
	}

	internal void HandleDocNew(Microsoft.Office.Interop.Word.Document Doc)
	{
		try
		{
			base.OnDocOpenStub(Doc.FullName);
		}
		catch (Exception exception)
		{
			PushbuttonPub.log.Err("BbWordPdf.WordPlugin.OnDocNewX", null, exception);
		}
	}

	internal void HandleDocOpen(Microsoft.Office.Interop.Word.Document Doc)
	{
		try
		{
			base.OnDocOpenStub(Doc.FullName);
		}
		catch (Exception exception)
		{
			PushbuttonPub.log.Err("BbWordPdf.WordPlugin.OnDocOpenX", null, exception);
		}
	}

	/// <summary>
	/// Leaves SaveAsUI and Cancel unchanged, so Word's save goes ahead.
	/// </summary>
	internal void HandleDocSave(Microsoft.Office.Interop.Word.Document Doc, ref bool SaveAsUI, ref bool Cancel)
	{
		base.OnDocSaveStub(Doc.FullName);
	}

	public override bool VisibleGetPoint
	{
		get
		{
			return false;
		}
	}

	public override string GetProductName()
	{
		return "Word";
	}

	public bool AllowsPlotting()
	{
		return true;
	}

	/// <summary>
	/// Runs as the progress form's worker and reports on a 0 to 100 scale. Any exception sets
	/// Result to Aborted, which ConvertToPDF treats as a user cancel.
	/// </summary>
	internal void ProcessPlotSheets(object pState)
	{
		IProgressCallback pcb = pState as IProgressCallback;
		try
		{
			if (pcb != null)
			{
				pcb.Begin(0, 100);
			}
			pcb.Result = this.RunPlotOnUiThread(pcb);
			Thread.Sleep(100);
		}
		catch (Exception exception)
		{
			pcb.Result = (int) AddToPubDocResultEnu.Aborted;
			PushbuttonPub.log.Err("BbWordPdf.WordPlugin.DoProcessPlotSheets", null, exception);
		}
		finally
		{
			if (pcb != null)
			{
				pcb.End();
			}
		}
	}

	/// <summary>
	/// Builds the sections, then picks pages by WhatToPlot. Current gives the current sheet name,
	/// All gives every page name and Range expands the PlotPages setting. Any other value, or a
	/// document that is not a Word document, gives null.
	/// </summary>
	public override string[] GetPlotLayoutList(ANativeDoc pNativeDoc)
	{
		if (pNativeDoc is WordNativeDoc)
		{
			WordNativeDoc document = (WordNativeDoc) pNativeDoc;
			PageHandler pages = new PageHandler(document);
			pages.BuildSections();
			string[] asPageNames = null;
			int iWhat = this.GlobalConversionSettings.GetInt("WhatToPlot");
			switch (iWhat)
			{
				case (int) WhatToPlotEnu.Current:
					asPageNames = new string[] { document.CurrentSheetName };
					break;

				case (int) WhatToPlotEnu.All:
					asPageNames = pages.GetPageNames();
					break;

				case (int) WhatToPlotEnu.Range:
					{
						string sPlotPages = this.GlobalConversionSettings.GetString("PlotPages");
						bool bUseAbsolutePages = this.GlobalConversionSettings.GetBool("UseAbsolutePages");
						asPageNames = pages.ExpandRange(sPlotPages, bUseAbsolutePages);
						break;
					}
			}
			return asPageNames;
		}
		return null;
	}

	/// <summary>
	/// Reads the job fields set by ConvertToPDF and RunPlotOnUiThread, and stores the plot result
	/// for RunPlotOnUiThread to return.
	/// </summary>
	private void DoProcessPlotSheets()
	{
		WordNativeDoc activeDoc = (WordNativeDoc) this.GetActiveDoc();

		string[] plotLayoutList = GetPlotLayoutList(activeDoc);
		this.m_iPlotResult = (int) activeDoc.PlotSheets(m_oDocument, plotLayoutList, m_oOpts.Copy(), false, false, m_oXw, m_sFilePath, m_oPCB);
	}

	/// <summary>
	/// The callback must be a Form. Otherwise the cast throws and ProcessPlotSheets records
	/// Aborted. Invoke blocks until DoProcessPlotSheets finishes on the form's thread, so
	/// m_iPlotResult is set before it is returned.
	/// </summary>
	internal int RunPlotOnUiThread(IProgressCallback pcb)
	{
		this.m_oPCB = pcb;
		((Form) this.m_oPCB).Invoke(new MethodInvoker(this.DoProcessPlotSheets));
		return this.m_iPlotResult;
	}
}
