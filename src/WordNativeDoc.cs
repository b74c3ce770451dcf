/*
 * Wraps one open Word document so the plugin can open, close and plot it into a PubDoc. OpenDoc
 * loads the file through the interop call that matches the running Word version, then calls
 * Initialize, which binds mdDocument and a WordPageSetup; most other members need that binding
 * first. PlotSheets groups the requested pages into keyed ranges through PageHandler and calls
 * PlotSection once per group to switch printer and page setup, print to a temporary PostScript
 * file and restore. It then copies bookmarks, document properties, hyperlinks and page stubs,
 * selecting ranges in the document to read their page positions. Hyperlink rectangles go through
 * TranslateCoordinates, which maps Word page points onto the scaled output page; its public
 * overload reads iCurrentDocSection, which PlotSheets sets for each page before adding its stub.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Web;

using office = Microsoft.Office.Core;
using Mirilix.SDK;
using Mirilix.Brewery;
using Mirilix.Utilities;
using Mirilix.Utilities.GUI;
using Microsoft.Office.Interop.Word;
using Mirilix.MireVia.Properties;

public class WordNativeDoc : ANativeDoc
{
	#region Private Members

	/// <summary>
	/// The document being wrapped; null until Initialize binds it, and nearly every member
	/// dereferences it, so Initialize or OpenDoc must run before them.
	/// </summary>
	private Microsoft.Office.Interop.Word._Document mdDocument = null;
	/// <summary>
	/// The same plugin given to the base constructor, kept with its concrete type; here it is used
	/// only to show messages.
	/// </summary>
	private WordPlugin App = null;
	/// <summary>
	/// Points at this instance only while OpenDoc runs; the finally block there sets it back to
	/// null.
	/// </summary>
	public static WordNativeDoc activeInstance = null;
	/// <summary>
	/// Version string read by late binding in OpenDoc, where it chooses which Open overload is
	/// called.
	/// </summary>
	private string mWordVersion = null;
	/// <summary>
	/// Set when Initialize succeeds; OpenDoc initializes and registers the instance in the plugin's
	/// document list only while this is false.
	/// </summary>
	private bool bInitalized = false;
	/// <summary>
	/// BookmarkEntry values built by TransferBookmarks and read back by PlotSheets; cleared at the
	/// start of each bookmark pass.
	/// </summary>
	private ArrayList _Bookmarks;
	// #452
	private int iCurrentDocSection;

	#endregion

	#region Constructors

	/// <summary>
	/// Leaves the document unbound; iCurrentDocSection of -1 makes TranslateCoordinates fall back
	/// to the document's page setup until PlotSheets picks a section.
	/// </summary>
	public WordNativeDoc(WordPlugin pPlugin) : base(pPlugin)
	{
		PushbuttonPub.log.Debug("Mirilix.MireVia.WordNativeDoc.WordNativeDoc()", null);
		
		bInitalized = false;
		
		App = pPlugin;
		
		m_SelectedPageSetupType = pbPageSetupTypeEnu.Model;
		
		mdDocument = null;
		
		_Bookmarks = new ArrayList();

		iCurrentDocSection = -1;
	}

	#endregion

	#region Helpers

	/// <summary>
	/// The base plugin reference cast to WordPlugin, used for GlobalConversionSettings and the
	/// bookmark warning.
	/// </summary>
	internal WordPlugin OwnerPlugin
	{
		get
		{
			return (WordPlugin) m_oPlugin;
		}
	}

	/// <summary>
	/// Returns the full path, falls back to the bare name when FullName is empty, and gives an
	/// empty string for a null document.
	/// </summary>
	public static string GetDocumentLabel(Microsoft.Office.Interop.Word._Document pWordDocument)
	{
		string sFilename = "";
		if (pWordDocument !=null)
		{
			sFilename = pWordDocument.FullName;
			if (sFilename.Length ==0)
				sFilename = pWordDocument.Name;
		}
		return sFilename;
	}
	
	#endregion

	#region ANativeDoc Interface

	/// <summary>
	/// Closes the bound document, saving when pSave is true, with the remaining Close arguments
	/// left as Missing so Word applies its defaults. Returns false only when Close throws; with no
	/// bound document it does nothing and returns true.
	/// </summary>
	public override bool CloseDoc(bool pSave)
	{
		bool bSuccess = true;
		try
		{
			PushbuttonPub.log.Begin("Mirilix.MireVia.WordNativeDoc.CloseDoc()");

			if (mdDocument != null)
			{
				// The interop Close takes ref object arguments, so the flag is boxed into a local
				// first.
				object olSA = pSave;
				object objAlways = System.Reflection.Missing.Value;
				object olPrompt = System.Reflection.Missing.Value;

				mdDocument.Close(ref olSA, ref objAlways, ref olPrompt);
			}
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err(null, null, pErr);
			return bSuccess = false;
		}
		finally
		{
			PushbuttonPub.log.End(bSuccess.ToString());
		}

		return true;
	}

	public override String CurrentPageType
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Builds a label such as "Page 3 Sec 2" from the end of the current selection; the setter
	/// ignores its value.
	/// </summary>
	public override String CurrentSheetName
	{
		get
		{
			// #452
			bool bScreenUpdating = mdDocument.Application.ScreenUpdating;
			// Screen updating is turned off around the two Information queries and turned back on
			// only if it was on before, so a caller that already disabled it keeps that state.
			if (bScreenUpdating)
				mdDocument.Application.ScreenUpdating = false;

			int iSection = Convert.ToInt32(mdDocument.ActiveWindow.Selection.get_Information(WdInformation.wdActiveEndSectionNumber));
			// The adjusted page number follows the document's page numbering settings rather than
			// the physical page count.
			int iPage = Convert.ToInt32(mdDocument.ActiveWindow.Selection.get_Information(WdInformation.wdActiveEndAdjustedPageNumber));
			
			if (bScreenUpdating)
				mdDocument.Application.ScreenUpdating = true;
			
			return "Page " + iPage.ToString() + " Sec " + iSection.ToString();
		}
		set
		{
		}
	}

	public override bool Equals(object obj)
	{
		return base.Equals (obj);
	}

	/// <summary>
	/// No commands are handled; every call reports false.
	/// </summary>
	public override bool ExeCmd(String pCmd, String pArgs)
	{
		return false;
	}

	public override string FullName
	{
		get
		{
			return mdDocument.FullName;
		}
	}

	public override bool GetDoc(ref object pNativeApp, ref object pDoc)
	{
		return false;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode ();
	}

	/// <summary>
	/// Builds a fresh PageHandler and its section map on each call instead of keeping one.
	/// </summary>
	public override String GetSheetName(Int32 pSheetNum)
	{
		PageHandler oSheets = new PageHandler(this);
		oSheets.BuildSections();
		
		return oSheets.PageName(pSheetNum);
	}

	/// <summary>
	/// Binds the given object as the interop document and initializes the page setup against this
	/// instance. A WordPageSetup is created on the first call only and reinitialized on later
	/// calls, which Refresh relies on. Any exception, including a failed cast, is logged and
	/// returns false without setting bInitalized.
	/// </summary>
	public override bool Initialize(Object pWordDoc)
	{
		bool bSuccess = true;
		try
		{
			PushbuttonPub.log.Begin("Mirilix.MireVia.WordNativeDoc.Initialize()");
			
			if (mdDocument != pWordDoc)
				mdDocument = (Microsoft.Office.Interop.Word._Document) pWordDoc;
			
			if (m_oPageSetup == null)
				m_oPageSetup = new WordPageSetup();
			m_oPageSetup.Initialize(this);
			
			bInitalized = true;
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err(null, null, pErr);
			return bSuccess = false;
		}
		finally
		{
			PushbuttonPub.log.End(bSuccess.ToString());
		}
		
		return bSuccess;
	}

	public override bool IsActive
	{
		get
		{
			return false;
		}
	}

	public override String Name
	{
		get
		{
			return mdDocument.Name;
		}
	}

	/// <summary>
	/// Opens pFileName in the Word application passed as pNativeApp. Version "9.0" uses Open2000
	/// with 12 arguments, "10.0" and "11.0" call Open by late binding with 15, and any other
	/// version uses the 16-argument Open. Only the first successful open initializes this instance
	/// and inserts it at the front of the plugin's document list. Exceptions are logged and give
	/// false.
	/// </summary>
	public override bool OpenDoc(ref object pNativeApp, String pFileName)
	{
		bool bSuccess = false;
		try
		{
			PushbuttonPub.log.Begin("Mirilix.MireVia.WordNativeDoc.OpenDoc()");
			PushbuttonPub.log.Log(null, "FileName = " + pFileName);
			Microsoft.Office.Interop.Word.Application WordApp = (Microsoft.Office.Interop.Word.Application) pNativeApp;
			activeInstance = this;
			
			object missing = System.Reflection.Missing.Value;
			// Version is fetched through InvokeMember rather than the typed property.
			mWordVersion = (string) WordApp.GetType().InvokeMember("Version",BindingFlags.GetProperty,null,WordApp,null);
			
			Microsoft.Office.Interop.Word._Document newWordDoc = null;
			object FileName = pFileName;

			// trying to be generic
			if (mWordVersion == "9.0") //word 2000
				newWordDoc = WordApp.Documents.Open2000(ref FileName, 
					ref missing, ref missing, ref missing, ref missing, ref missing,
					ref missing, ref missing, ref missing, ref missing, ref missing,
					ref missing);
			else if (mWordVersion == "10.0" || mWordVersion == "11.0")
			{
				// Passing the arguments through InvokeMember leaves their count to the COM object
				// rather than to the compiled interop signature: the file name followed by 14
				// Missing values.
				object[] oaInvokeArgsXp = 
					{
						 FileName, 
						 missing, missing, missing, missing, missing,
						 missing, missing, missing, missing, missing,
						 missing, missing, missing, missing};
				
				Microsoft.Office.Interop.Word.Documents oDocsXp = WordApp.Documents;
				newWordDoc = (Microsoft.Office.Interop.Word._Document) oDocsXp.GetType().
					InvokeMember("Open",
						BindingFlags.InvokeMethod,
						null,
						oDocsXp,
						oaInvokeArgsXp);
			}
			// Word 2007
			else
				newWordDoc=WordApp.Documents.Open(ref FileName, 
					ref missing, ref missing, ref missing, ref missing, ref missing,
					ref missing, ref missing, ref missing, ref missing, ref missing,
					ref missing, ref missing, ref missing, ref missing,
					ref missing);

			// open the document
			if (!bInitalized && newWordDoc!=null)
			{
				// need this to fill in all the ANativeDoc stuff
				bSuccess = Initialize(newWordDoc);
				((ArrayList) m_oPlugin.NativeDocList).Insert(0, this);
			}
		
			// Success needs both a returned document and an initialized instance; an instance
			// initialized earlier keeps its existing binding.
			bSuccess = newWordDoc != null && bInitalized;
	    }
	    catch(Exception Ex)
	    {
		    Mirilix.SDK.PushbuttonPub.log.Err(null, "Error Opening Document", Ex);
	    }
		finally
		{
			activeInstance = null;
			PushbuttonPub.log.End(bSuccess.ToString());
		}
		
		return bSuccess;
	}

	/// <summary>
	/// Same as PlotSheets without a progress callback, so no progress text is shown and no abort is
	/// checked.
	/// </summary>
	public override AddToPubDocResultEnu PlotLayoutToPubDoc(PubDoc pubDoc, 
		string[] pSheetNames,
		JobOpts pJobOptions, 
		bool pSilent, 
		bool pPlotByView, 
		XmlTextWriter pXw, 
		string pOutFile)
	{
		return PlotSheets(pubDoc, 
			pSheetNames,
			pJobOptions, 
			pSilent, 
			pPlotByView, 
			pXw, 
			pOutFile, 
			null);
	}

	/// <summary>
	/// Plots the named pages one range group at a time, then copies bookmarks, properties,
	/// hyperlinks and page stubs into pubDoc. Returns the first non-success result from
	/// PlotSection, Aborted when the callback asks for it, PlotFails on any exception, and Success
	/// otherwise. Screen updating and the revisions display are put back in the finally block only
	/// if this method changed them.
	/// </summary>
	internal AddToPubDocResultEnu PlotSheets(PubDoc pubDoc, 
		string[] pSheetNames,
		JobOpts pJobOptions, 
		bool pSilent, 
		bool pPlotByView, 
		XmlTextWriter pXw, 
		string pOutFile, 
		IProgressCallback pCallback)
	{
		bool bScreenUpdating = false;
		bool bRestoreShowRevisions = false;

		try
		{
			PushbuttonPub.ResetPrinterPageSize();
			
			PageHandler oSheets = new PageHandler(this);
			oSheets.BuildSections();
			
			// page ranges grouped by printer page size
			Hashtable htRanges = oSheets.SetPagesToPlot(pSheetNames);
			ArrayList alSortedKeys = new ArrayList(htRanges.Keys);
			alSortedKeys.Sort();
			
			// The 80 progress units are split over the groups plus one, in integer steps: 3 groups
			// give 80 / 4 = 20 each, and 80 or more groups give a step of 0.
			int iInc = 80 / (alSortedKeys.Count + 1);
			
			// PrintMarkup forces revisions on or off only when it differs from the system setting.
			// bRestoreShowRevisions records that exactly one flip was made, so the finally block
			// can undo it by inverting the flag.
			if (OwnerPlugin.GlobalConversionSettings.GetInt("PrintMarkup") != (int) PrintMarkupEnu.SystemSetting)
			{
				if (OwnerPlugin.GlobalConversionSettings.GetInt("PrintMarkup") == (int) PrintMarkupEnu.Print)
				{
					if (mdDocument.ShowRevisions == false)
					{
						mdDocument.ShowRevisions = true;
						bRestoreShowRevisions = true;
					}
				}
				else if (OwnerPlugin.GlobalConversionSettings.GetInt("PrintMarkup") == (int) PrintMarkupEnu.DontPrint)
				{
					if (mdDocument.ShowRevisions == true)
					{
						mdDocument.ShowRevisions = false;
						bRestoreShowRevisions = true;
					}
				}
			}
			
			// The keys were sorted ascending, so groups are plotted and appended in key order
			// whatever the hash table order is.
			foreach (int iSection in alSortedKeys)
			{
				PageRangeResult oRanges = (PageRangeResult) htRanges[iSection];
				
				if (pCallback != null)
				{
					pCallback.SetText(Resources.ProgressPlottingRangeMessage+oRanges.ToString());
					pCallback.Increment(iInc);
					if (pCallback.IsAborting)
						return AddToPubDocResultEnu.Aborted;
				}
				
				// Each group gets its own copy of the job options, because PlotSection saves page
				// setup into the options it receives.
				AddToPubDocResultEnu eResult = PlotSection(pubDoc, iSection, oRanges, pJobOptions.Copy(), pSilent, pPlotByView, pXw);
				if (eResult != AddToPubDocResultEnu.Success)
					return eResult;
				
				// One DrawingInfo element is written per page name; every page in a group shares
				// the output file name and the group size that PlotSection stored.
				if (pXw != null)
				{
					foreach (string sSheetName in oRanges.PageNames)
					{
						// #397 - special characters in sheet name break Revu parser
						pXw.WriteStartElement("DrawingInfo");
						pXw.WriteStartElement("FileName");
						pXw.WriteString(System.Web.HttpUtility.UrlEncode(System.IO.Path.GetFileName(pOutFile)));
						pXw.WriteEndElement();
						pXw.WriteStartElement("SheetName");
						pXw.WriteString(System.Web.HttpUtility.UrlEncode(sSheetName));
						pXw.WriteEndElement();
						pXw.WriteStartElement("SheetView");
						pXw.WriteString(System.Web.HttpUtility.UrlEncode(""));
						pXw.WriteEndElement();
						pXw.WriteStartElement("Width");
						// Sizes are held in points and written in inches with one decimal, so 612
						// points becomes "8.5".
						double dWidth = oRanges.PageWidth / 72.0;
						pXw.WriteString(dWidth.ToString("0.0",PushbuttonPub.NFI));
						pXw.WriteEndElement();
						pXw.WriteStartElement("Height");
						double dHeight = oRanges.PageHeight / 72.0;
						pXw.WriteString(dHeight.ToString("0.0",PushbuttonPub.NFI));
						pXw.WriteEndElement();
						pXw.WriteEndElement();
					}
				}
			}
			
			// Screen updating goes off only after plotting, for the selection-heavy transfer steps
			// that follow.
			bScreenUpdating = mdDocument.Application.ScreenUpdating;
			if (bScreenUpdating)
				mdDocument.Application.ScreenUpdating = false;
			
			_Bookmarks.Clear();
			
			// Bookmarks are built only when WhatToPlot is All. Otherwise the user is warned unless
			// silent, and answering No writes a registry value, so later runs find it non-empty
			// and skip the prompt.
			if (OwnerPlugin.GlobalConversionSettings.GetBool("TransferBookmarks"))
			{
				if (OwnerPlugin.GlobalConversionSettings.GetInt("WhatToPlot") == (int) WhatToPlotEnu.All)
				{
					TransferBookmarks(pubDoc);
					
					for (int i = 0; i < _Bookmarks.Count; i++)
					{
						// #280
						BookmarkEntry oB = (BookmarkEntry) _Bookmarks[i];
						// The page offset is the bookmark's page minus the number of sheets; with
						// 3 sheets, a bookmark on page 2 gets -1. Count carries the value from the
						// backward pass in TransferBookmarks.
						pubDoc.PageOffset = -pSheetNames.Length + oB.Page;
						pubDoc.AddJumpToPageBookmark(oB.Text, oB.Count, 0, 0, 0);
					}
				}
				else
				{
					if (WordConversionSettings.ReadRegistryValue("ProcessBookmarksWarning", "") == "" && 
						!pSilent && 
						OwnerPlugin.ShowMessage("MSG_WARN_NOT_PROCESS_BOOKMARKS")==DialogResult.No)
						WordConversionSettings.WriteRegistryValue("ProcessBookmarksWarning", "0");
				}
			}
			
			// transfer document properties
			pubDoc.PageOffset = 0;
			// Properties and hyperlinks are added with a zero offset; the hyperlinks pass absolute
			// Word page numbers.
			TransferFileProperties(pubDoc);
			
			// transfer intra-document hyperlinks
			if (OwnerPlugin.GlobalConversionSettings.GetBool("TransferHyperlinks"))
				TransferHyperlinks(pubDoc);
			
			// page stubs are expected on the outfile indices
			pubDoc.PageOffset = -pSheetNames.Length + 1;
			// The offset starts at 1 minus the sheet count and rises by one per sheet, so 3 sheets
			// give offsets -2, -1 and 0. iCurrentDocSection is set first, so any call to the
			// public TranslateCoordinates made while the stub is added reads that page's section.
			foreach (string sSheetName in pSheetNames)
			{
				// #452
				iCurrentDocSection = oSheets.FindSectionOfPage(sSheetName);
				m_oPlugin.OnAddPageStub(pubDoc, sSheetName, pSilent);
				pubDoc.PageOffset += 1;
			}
			
			pubDoc.PageOffset = 0;
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err("Mirilix.MireVia.WordNativeDoc.PlotLayoutToPubDoc()", null, pErr);
			return AddToPubDocResultEnu.PlotFails;
		}
		finally
		{
			if (bScreenUpdating)
				mdDocument.Application.ScreenUpdating = true;
			
			if (bRestoreShowRevisions)
				mdDocument.ShowRevisions = !mdDocument.ShowRevisions;
		}
		
		// yay we are done!
		return AddToPubDocResultEnu.Success;
	}

	/// <summary>
	/// Prints one group of pages to a temporary PostScript file, then adds that file to the PubDoc.
	/// A new setup of the Model type is initialized for the same section key. The revised setup
	/// from PageSetup is used instead only when it is initialized and UsePageSetup is true. The
	/// printer is switched through the Print Setup dialog and switched back in a finally block.
	/// Afterwards the model setup is restored and written back, and DisplayAlerts returns to its
	/// saved level. Failures return PageSetupFails, PlotFails or AddPageFails.
	/// </summary>
	internal AddToPubDocResultEnu PlotSection(PubDoc pPubDoc,
										Int32 pPageRangeHashKey,
										PageRangeResult pPageRanges,
                          JobOpts pJobOptions,
                          Boolean pSilent,
										Boolean bPlotByView,
										XmlTextWriter pXw)
	{
		AddToPubDocResultEnu iRetCode = AddToPubDocResultEnu.Success;
		WdAlertLevel eAlerts;

		try
		{
			PushbuttonPub.log.Begin("Mirilix.MireVia.WordNativeDoc.PlotLayoutToPubDocWord()");
			PushbuttonPub.log.Log(null, "Section: " + pPageRangeHashKey.ToString());
			PushbuttonPub.log.Log(null, "Range: " + pPageRanges.ToString());
			
			eAlerts = mdDocument.Application.DisplayAlerts;
			// Alerts are silenced so Word dialogs cannot stop the automated print; the outer
			// finally puts the saved level back.
			mdDocument.Application.DisplayAlerts = WdAlertLevel.wdAlertsNone;
			mdDocument.Application.Options.PrintBackground = false;
			
			try
			{
				// Print view is forced before page setup and printing; an error while switching
				// views is ignored.
				if (mdDocument.ActiveWindow.View.Type != WdViewType.wdPrintView)
					mdDocument.ActiveWindow.View.Type = WdViewType.wdPrintView;
			}
			catch {}
			
			WordPageSetup oRevisedPageSetup =(WordPageSetup) PageSetup;
			WordPageSetup oModelPageSetup = new WordPageSetup();
			
			// Both setups are pointed at the same section key before they are initialized.
			oRevisedPageSetup.WriteCurrentSection(pPageRangeHashKey);
			oModelPageSetup.WriteCurrentSection(pPageRangeHashKey);
			try
			{
			
				// A failed model initialization shows an error unless silent, but plotting stops
				// only when the model setup is still not initialized.
				if (!oModelPageSetup.Initialize(this, pbPageSetupTypeEnu.Model))
				{
					if (pSilent == false)
						App.ShowMessage("MSG_ERR_MODEL_PAGE_SETUP");
					
					if (oModelPageSetup.IsInitiallized ==false)
						return iRetCode =AddToPubDocResultEnu.PageSetupFails;					
				}
				
				// start page setup
				PushbuttonPub.log.Log(null, "PageSetupType: " + oRevisedPageSetup.PageSetupType.ToString());
				if (oRevisedPageSetup.IsInitiallized == false || oRevisedPageSetup.GetBool("UsePageSetup") == false)
					oRevisedPageSetup = oModelPageSetup;
				
				string sPrinterName = mdDocument.Application.ActivePrinter;
				// Setting Printer with DoNotSetAsSysDefault on the Print Setup dialog and
				// executing it changes Word's active printer without touching the system default.
				// The previous ActivePrinter is kept in sPrinterName so it can be switched back.
				Object oPageSetup = mdDocument.Application.Dialogs[WdWordDialog.wdDialogFilePrintSetup];

				oPageSetup.GetType().InvokeMember("Printer", BindingFlags.SetProperty,
													 null, oPageSetup, new Object[] {PushbuttonPub.GetPrinterName()});
				oPageSetup.GetType().InvokeMember("DoNotSetAsSysDefault", BindingFlags.SetProperty,
													 null, oPageSetup, new Object[] {true});
				oPageSetup.GetType().InvokeMember("Execute", BindingFlags.InvokeMethod,
														 null, oPageSetup, null);
				
				PushbuttonPub.log.Log(null, "Printer: " + PushbuttonPub.GetPrinterName());
				
				// Writes the chosen setup into the document section and saves the job options
				// before anything is printed.
				oRevisedPageSetup.SaveNativePageSetup(this, pPageRangeHashKey, pSilent, 0, pJobOptions);
				pJobOptions.Save();

				double dPageWidth = 0;
				double dPageHeight = 0;
				// The oriented paper size, in points, is stored on the range group for the
				// DrawingInfo output in PlotSheets.
				oRevisedPageSetup.GetOrientedPaperSize(this, pPageRangeHashKey, out dPageWidth, out dPageHeight);
				pPageRanges.PageWidth = dPageWidth;
				pPageRanges.PageHeight = dPageHeight;

				PushbuttonPub.log.Debug(null, "Page Width: " + dPageWidth.ToString());
				PushbuttonPub.log.Debug(null, "Page Height: " + dPageHeight.ToString());
				
				string sTemp = pPubDoc.GetTempPsFileName() + ".ps";
				PushbuttonPub.log.Log(null, "Temp File Name: " + Path.GetFileName(sTemp));
			
				try
				{
					// all printer settings should be in effect at this point
					// Word prints the page range to a "ps" file
					object objFalse = false;
					object objMissing = System.Type.Missing;
					object objFileName = sTemp;
					object objFrom = System.Type.Missing;
					object objTo = System.Type.Missing;
					object objItem = System.Type.Missing;
					object objCopies = System.Type.Missing;
					object objPageType = WdPrintOutPages.wdPrintAllPages;
					object objPrintToFile = true;
					object objCollate = System.Type.Missing;
					object objActivePrinterMacGX = System.Type.Missing;
					object objManualDuplexPrint = System.Type.Missing;
					object objPrintZoomColumn = System.Type.Missing;
					object objPrintZoomRow = System.Type.Missing;
					object objPrintZoomPaperWidth = System.Type.Missing;
					object objPrintZoomPaperHeight = System.Type.Missing;

					// The paper zoom applies only when the setup changes the section's page size
					// and does not use the native size. The zoom values are the point sizes times
					// 20, so 612 by 792 becomes 12240 by 15840.
					if (oRevisedPageSetup.IsPageSizeChanged(this, pPageRangeHashKey)
						&& oRevisedPageSetup.UsesNativePageSize() == false)
					{
						PushbuttonPub.log.Log(null, "PAPER ZOOM: True");
						
						// not scaled on the user's printer
						// this is a virtual user page height and width
						// so route to a postscript file and set inches				
						double dNewPageWidth = 612; // 8.5in
						double dNewPageHeight = 792; // 11in
						
						// This call overwrites the 612 and 792 starting values.
						oRevisedPageSetup.GetOrientedPaperSize(this, pPageRangeHashKey, out dNewPageWidth, out dNewPageHeight);

						// thankfully, this factor of 20 works out for other Word sizes
						objPrintZoomPaperWidth = dNewPageWidth*20;
						objPrintZoomPaperHeight = dNewPageHeight*20;
					}
					else 
					{
						PushbuttonPub.log.Log(null, "PAPER ZOOM: False");
						
						// scaled on the user's printer
						// use the their virtual printer settings
						objPrintZoomPaperWidth = System.Type.Missing;
						objPrintZoomPaperHeight = System.Type.Missing;
					}

					Object objOutputPrintRange = System.Type.Missing;

					Object objRange = System.Type.Missing;
				
					// print page range
					objOutputPrintRange = WdPrintOutRange.wdPrintRangeOfPages;
					// The group's range string goes in as the Pages argument, together with
					// wdPrintRangeOfPages.
					objRange = pPageRanges.ToString();
				
					PushbuttonPub.log.Debug(null, "Printing...");
					
					// DoEvents lets pending window messages run before and after each print call.
					System.Windows.Forms.Application.DoEvents();
					
					// Version 10.0 and later use PrintOut, and earlier versions use PrintOut2000,
					// both with the same 18 arguments. Background is false, so the call does not
					// hand printing off to run in the background.
					if (double.Parse(mdDocument.Application.Version, PushbuttonPub.NFI) >= 10.0)
					{
						mdDocument.PrintOut(
							ref objFalse,
							ref objMissing,
							ref objOutputPrintRange,
							ref objFileName,
							ref objFrom,
							ref objTo,
							ref objItem,
							ref objCopies,
							ref objRange,
							ref objPageType,
							ref objPrintToFile,
							ref objCollate,
							ref objActivePrinterMacGX,
							ref objManualDuplexPrint,
							ref objPrintZoomColumn,
							ref objPrintZoomRow,
							ref objPrintZoomPaperWidth,
							ref objPrintZoomPaperHeight
							);
					}
					else
					{
						// Printout - Word 2000
						mdDocument.PrintOut2000(
							ref objFalse,
							ref objMissing,
							ref objOutputPrintRange,
							ref objFileName,
							ref objFrom,
							ref objTo,
							ref objItem,
							ref objCopies,
							ref objRange,
							ref objPageType,
							ref objPrintToFile,
							ref objCollate,
							ref objActivePrinterMacGX,
							ref objManualDuplexPrint,
							ref objPrintZoomColumn,
							ref objPrintZoomRow,
							ref objPrintZoomPaperWidth,
							ref objPrintZoomPaperHeight
							);
					}
					
					System.Windows.Forms.Application.DoEvents();	
					
					// A second PrintOut follows with pages "0", print-to-file off and no file
					// name, reusing the same zoom values.
					objRange = "0";
					objPrintToFile = false;
					objFileName = System.Type.Missing;
					
					if (double.Parse(mdDocument.Application.Version, PushbuttonPub.NFI) >= 10.0)
					{
						mdDocument.PrintOut(
							ref objFalse,
							ref objMissing,
							ref objOutputPrintRange,
							ref objFileName,
							ref objFrom,
							ref objTo,
							ref objItem,
							ref objCopies,
							ref objRange,
							ref objPageType,
							ref objPrintToFile,
							ref objCollate,
							ref objActivePrinterMacGX,
							ref objManualDuplexPrint,
							ref objPrintZoomColumn,
							ref objPrintZoomRow,
							ref objPrintZoomPaperWidth,
							ref objPrintZoomPaperHeight
							);
					}
					else
					{
						mdDocument.PrintOut2000(
							ref objFalse,
							ref objMissing,
							ref objOutputPrintRange,
							ref objFileName,
							ref objFrom,
							ref objTo,
							ref objItem,
							ref objCopies,
							ref objRange,
							ref objPageType,
							ref objPrintToFile,
							ref objCollate,
							ref objActivePrinterMacGX,
							ref objManualDuplexPrint,
							ref objPrintZoomColumn,
							ref objPrintZoomRow,
							ref objPrintZoomPaperWidth,
							ref objPrintZoomPaperHeight
							);
					}
					
					System.Windows.Forms.Application.DoEvents();	
					
					// ok, done with Word... lets add our new PS file to our pub doc
					Int32 iRet = 0;

					PushbuttonPub.log.Debug(null, "Adding Page...");
					// The temp file is added with the group's page count; any result other than
					// Success is logged and becomes AddPageFails.
					iRet = pPubDoc.AddPage(sTemp, pPageRanges.PageCount, pJobOptions, 0);
					
					if (iRet != (int)AddToPubDocResultEnu.Success)
					{
						PushbuttonPub.log.Err(null, "FAILED TO ADD PS TO PUB DOC = " + iRet, null);
						return iRetCode =AddToPubDocResultEnu.AddPageFails;
					}						
				}
				catch (Exception pErr)
				{
					PushbuttonPub.log.Err(null, null, pErr);
					return iRetCode = AddToPubDocResultEnu.PlotFails;
				}
				finally
				{
					// #178 - reset the printer after Word has done its work
					oPageSetup = mdDocument.Application.Dialogs[WdWordDialog.wdDialogFilePrintSetup];
					// Switching back uses the printer name captured before the switch, and it runs
					// even when printing failed.
					oPageSetup.GetType().InvokeMember("Printer", BindingFlags.SetProperty,
															 null, oPageSetup, new Object[] {sPrinterName});
					oPageSetup.GetType().InvokeMember("DoNotSetAsSysDefault", BindingFlags.SetProperty,
															 null, oPageSetup, new Object[] {true});
					oPageSetup.GetType().InvokeMember("Execute", BindingFlags.InvokeMethod,
															 null, oPageSetup, null);
				}
			}
			catch (Exception pErr)
			{
				PushbuttonPub.log.Err(null, null, pErr);
				return iRetCode = AddToPubDocResultEnu.PlotFails;
			}
			finally
			{
				// Only an initialized model setup is restored. It is written back into the section
				// with a fresh copy of the job options and the native setup is then restored, so
				// the options passed in are not saved into here.
				if (oModelPageSetup.IsInitiallized)
				{
					oModelPageSetup.Restore();
					oModelPageSetup.SaveNativePageSetup(this, pPageRangeHashKey, pSilent, 0, pJobOptions.Copy());
					oModelPageSetup.RestoreNativePageSetup(this, pPageRangeHashKey);
				}
				// eAlerts is read before any inner return, so alerts are restored on every early
				// exit as well.
				mdDocument.Application.DisplayAlerts = eAlerts;
			}
		}
		finally 
		{
			// The logged code is the last value assigned to iRetCode; each early return assigns it
			// before leaving.
			PushbuttonPub.log.End(((int)iRetCode).ToString() + " : " + iRetCode.ToString());
			PushbuttonPub.log.Log("", "");
		}
		
		return AddToPubDocResultEnu.Success;
	}

	/// <summary>
	/// Rebuilds _Bookmarks either from heading-styled paragraphs or from the PAGEREF fields in
	/// tables of contents, as chosen by BookmarksType, then sets each entry's Count. Hidden
	/// bookmarks are made visible during the scan and the previous setting is put back afterwards.
	/// Exceptions are logged.
	/// </summary>
	private void TransferBookmarks(PubDoc pubDoc)
	{
		try
		{
			_Bookmarks = new ArrayList();
			
			bool bHidden = mdDocument.Bookmarks.ShowHidden;
			mdDocument.Bookmarks.ShowHidden = true;
			
			if (OwnerPlugin.GlobalConversionSettings.GetString("BookmarksType") == "Headings")
			{
				// BookmarksHeading + 1 is the deepest level kept; a setting of 2 keeps levels 1 to
				// 3.
				int iMaxHeading = OwnerPlugin.GlobalConversionSettings.GetInt("BookmarksHeading") + 1;
				
				foreach (Microsoft.Office.Interop.Word.Paragraph oP in mdDocument.Paragraphs)
				{
					Microsoft.Office.Interop.Word.Style oStyle = (Microsoft.Office.Interop.Word.Style) oP.Style;
					string sStyle = oStyle.NameLocal;
					
					// Style names must be longer than 8 characters and start with "Heading", and
					// the ninth character is the level. "Heading 2" gives 2, while "Heading 10" is
					// read as 1.
					if (sStyle !=null && sStyle.Length > 8 && sStyle.Substring(0,7)=="Heading")
					{
						int iIndent;
						if (int.TryParse(sStyle.Substring(8,1), out iIndent) && iIndent <= iMaxHeading)
						{
							// The page is taken from the end of the paragraph's range.
							int iPage = Convert.ToInt32(oP.Range.get_Information(WdInformation.wdActiveEndPageNumber));
							// Line breaks are removed and tabs become spaces, so each bookmark
							// title is a single line.
							string sText = oP.Range.Text.Replace("\r", "").Replace("\n", "").Replace("\t", " ");
							// don't add a bookmark for empty paragraphs or paragraphs that start with a page break
							if (sText.Length >= 1 && sText[0] != Convert.ToChar(12))                          // #260, #698 (ascii code for page break = 12)
							{
								BookmarkEntry oB = new BookmarkEntry(iIndent, 0, iPage, sText);
								_Bookmarks.Add(oB);
							}
						}
					}
				}
			}
			
			else  // use the TOC fields as the basis of the document bookmarks
			{
				foreach (Microsoft.Office.Interop.Word.TableOfContents oTOC in mdDocument.TablesOfContents)
				{
					foreach (Microsoft.Office.Interop.Word.Paragraph oP in oTOC.Range.Paragraphs)
					{
						Microsoft.Office.Interop.Word.Style oStyle = (Microsoft.Office.Interop.Word.Style) oP.Style;
						string sStyle = oStyle.NameLocal;
						// Only TOC-styled paragraphs count, and only their first PAGEREF field
						// whose code has more than two space-separated parts. A code text such as
						// " PAGEREF _Toc1 \h " splits into "", "PAGEREF", "_Toc1" and the rest, so
						// index 2 holds the target bookmark name.
						if (sStyle !=null && sStyle.Length > 3 && sStyle.Substring(0,3)=="TOC")
						{
							foreach (Microsoft.Office.Interop.Word.Field oF in oP.Range.Fields)
							{
								if (oF.Type == WdFieldType.wdFieldPageRef)
								{
									string [] sFieldParts = oF.Code.Text.Split(new char[] { ' ' });
									if (sFieldParts != null && sFieldParts.Length>2)
									{
										// Upper-cased because MakeBookmark compares it against
										// upper-cased bookmark names.
										string sBookmarkName = sFieldParts[2].ToUpper(); // get and convert field to upper case
										MakeBookmark(sBookmarkName, sStyle, oP);
										break; // go to next TOC paragraph
									}
								}
							}
						}
					}
				}
			}
			
			mdDocument.Bookmarks.ShowHidden = bHidden;  // Set back to previous state
			
			int iMasterOffset = 0;
			int iLastLevel = -1;
			// Walks from the end so each entry's Count can come from the entries after it. A run
			// of same-level entries raises iMasterOffset, and the next shallower entry before that
			// run takes the run length as its Count. For levels 1, 2, 2, 1 the first entry gets
			// Count 2 and the others 0; moving to a deeper level resets the run.
			for (int i = _Bookmarks.Count - 1; i >= 0; i--)
			{
				BookmarkEntry oB = (BookmarkEntry) _Bookmarks[i];  // copy out, edit and store back the bookmark struct
				if (iLastLevel == -1)  // first entry
				{
					oB.Count = 0;
					iLastLevel = oB.Indent;
				}
				else if (oB.Indent == iLastLevel)  // same level
				{
					oB.Count = 0;
					iMasterOffset = iMasterOffset + 1;
				}
				else if (oB.Indent < iLastLevel) // Moved out a level
				{
					oB.Count = iMasterOffset + 1;
					iMasterOffset =0;
					iLastLevel = oB.Indent;
				}
				else if (oB.Indent > iLastLevel) //moved back in a level
				{
					oB.Count = 0;
					iMasterOffset = 0;
					iLastLevel = oB.Indent;
				}
				// BookmarkEntry is a struct boxed in the ArrayList, so the edited copy must be
				// written back or the Count change is lost.
				_Bookmarks[i] = oB;
			}
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err("Mirilix.MireVia.WordNativeDoc.TransferBookmarks()", null, pErr);
		}
	}

	/// <summary>
	/// Adds an entry for every document bookmark whose upper-cased name equals pBookmarkName, using
	/// that bookmark's page and the TOC paragraph's text. If selecting the bookmark or reading its
	/// page throws, the method returns and no further matches are added.
	/// </summary>
	private void MakeBookmark(string pBookmarkName, string sStyle, Microsoft.Office.Interop.Word.Paragraph pParagraph)
	{
		if (pBookmarkName != null)
		{
			foreach (Microsoft.Office.Interop.Word.Bookmark oBook in mdDocument.Bookmarks)
			{
				if (oBook.Name.ToUpper() == pBookmarkName)
				{
					int iPage;
					try
					{
						oBook.Range.Select();
						iPage = Convert.ToInt32(oBook.Range.get_Information(WdInformation.wdActiveEndPageNumber));
					}
					catch
					{
						return;
					}
					int iIndent;
					try
					{
						// The level comes from the two characters after "TOC", so "TOC 2" gives "
						// 2" and then 2. If that fails, for example "TOC2" is too short for
						// Substring(3, 2), the first digit 1 to 9 anywhere in the name is used,
						// and 1 if there is no such digit.
						iIndent = int.Parse(sStyle.Substring(3,2).Trim());
					}
					catch
					{
						char[] oNumChars = new char[] {'1', '2', '3', '4', '5', '6', '7', '8', '9'};
						try
						{
							iIndent = int.Parse(sStyle.Substring(sStyle.IndexOfAny(oNumChars), 1));
						}
						catch
						{
							iIndent = 1;
						}
					}
					string sText = pParagraph.Range.Text.Replace("\r", "").Replace("\n", "").Replace("\t", " ");
					// don't add a bookmark for empty paragraphs or paragraphs that start with a page break
					if (sText.Length >= 1 && sText[0] != Convert.ToChar(12))
					{
						BookmarkEntry oB = new BookmarkEntry(iIndent, 0, iPage, sText);
						_Bookmarks.Add(oB);
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies hyperlinks from shape text frames first and then the document's own. Measuring
	/// selects ranges, so the user's selection is saved first and selected again at the end. Errors
	/// on a single shape are ignored; other errors are logged.
	/// </summary>
	private void TransferHyperlinks(PubDoc pubDoc)
	{
		try
		{
			PushbuttonPub.log.Begin("Mirilix.MireVia.WordNativeDoc.TransferHyperlinks()");

			Microsoft.Office.Interop.Word.Hyperlinks oDocHlinks = mdDocument.Hyperlinks;
			Microsoft.Office.Interop.Word.Range oRg = mdDocument.ActiveWindow.Selection.Range;

			// This seems like overkill, but the performance implications are negligable, and from
			// user's perspective they may expect a hyperlink to be associated with the textbox they
			// selected the link as well as the text in the textbox

			// since hyperlinks are 'anchored' to text, use shape range if hyperlink is associated with a textbox
			foreach (Microsoft.Office.Interop.Word.Shape oShape in mdDocument.Shapes)
			{
				try
				{
					Microsoft.Office.Interop.Word.Hyperlinks oHyperlinks = oShape.TextFrame.TextRange.Hyperlinks;
					if (oHyperlinks.Count > 0)
						TransferHyperlinks(pubDoc, oHyperlinks);
				}
				catch {} // this spews alot of errors and doesn't seem worth the effort
			}

			// do document level hyperlinks
			TransferHyperlinks(pubDoc, oDocHlinks);
			oRg.Select();
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err(null, null, pErr);
		}
		finally
		{
			PushbuttonPub.log.End();
		}
	}

	/// <summary>
	/// Adds one or more link rectangles per hyperlink, in inches translated onto the output page.
	/// Links with an address are always taken, links without one only when WhatToPlot is All, and
	/// shape-typed links are skipped. Positions come from the selection's Information, so each
	/// measured range is selected first. The first error stops the loop and is logged.
	/// </summary>
	private void TransferHyperlinks(PubDoc pubDoc, Microsoft.Office.Interop.Word.Hyperlinks pHyperlinks)
	{
		int iX = 0, iMaxX = 0, iMinX = 0, iY = 0, iMaxY = 0, iMinY = 0, iHeight = 0, iPageRangeIndex = 0, iPageCnt = 0;

		try
		{
			foreach (Microsoft.Office.Interop.Word.Hyperlink oHlink in pHyperlinks)
			{
				if (oHlink.Address != null || OwnerPlugin.GlobalConversionSettings.GetInt("WhatToPlot") == (int) WhatToPlotEnu.All)
				{
					if (oHlink.Type != Microsoft.Office.Core.MsoHyperlinkType.msoHyperlinkShape)
					{
						// at least for versions of Word before 2007, you need to select the RNG for PS query to work
						Microsoft.Office.Interop.Word.Range oRng = oHlink.Range;
						iPageCnt = 1;
						oRng.Select();
						// iPageRangeIndex is the link's page number; iMinX and iMinY are the
						// selection's position on the page, in points.
						iPageRangeIndex = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdActiveEndPageNumber));
						iMinY = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
						iMinX = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdHorizontalPositionRelativeToPage));
						float fPageWidth = 0, fPageHeight = 0, fRightMargin = 0, fLeftMargin = 0;
						try
						{
							fPageWidth = oRng.PageSetup.PageWidth;
							fPageHeight = oRng.PageSetup.PageHeight;
							fRightMargin = oRng.PageSetup.RightMargin;
							fLeftMargin = oRng.PageSetup.LeftMargin;
						}
						catch
						{
							fPageWidth = mdDocument.Sections.First.PageSetup.PageWidth;
							fPageHeight = mdDocument.Sections.First.PageSetup.PageHeight;
							fRightMargin = mdDocument.Sections.First.PageSetup.RightMargin;
							fLeftMargin = mdDocument.Sections.First.PageSetup.LeftMargin;
						}
						switch (oHlink.Type)
						{
							case Microsoft.Office.Core.MsoHyperlinkType.msoHyperlinkRange:
								// make the range one character smaller so user must select a 
								// character or contiguous set of characters to trigger
								// hotlink
								oRng.End = oRng.End - 1;
								// collapse to the end of the trigger range
								object oCollapseToEnd = WdCollapseDirection.wdCollapseEnd;
								oRng.Collapse(ref oCollapseToEnd);
								oRng.Select();
								// After the one-character trim and collapse, these give the
								// position at the link's end; the font size stands in for the line
								// height.
								iMaxY = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
								iMaxX = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdHorizontalPositionRelativeToPage));
								iHeight = Convert.ToInt32(oRng.Font.Size);
								// A vertical gap larger than a third of the font size means the
								// link wraps; for 12 pt text the limit is 4 points.
								if (iMaxY - iMinY > (iHeight / 3))
								{
									oRng = oHlink.Range;
									Microsoft.Office.Interop.Word.Range oStartChar = null;
									Microsoft.Office.Interop.Word.Range oParRng = null;
									Microsoft.Office.Interop.Word.Range oEndChar = null;
									int iStart = 0, iEnd = 0, iTemp = 0;
									// Walks forward while characters stay on the first line,
									// leaving oParRng on the last character found there and
									// oEndChar on the one before it.
									for (int i = 1; i <= oRng.Characters.Count; i++)
									{
										oStartChar = oRng.Characters[i];
										oStartChar.End = oStartChar.End - 1;
										oStartChar.Collapse(ref oCollapseToEnd);
										oStartChar.Select();
										iTemp = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
										// as soon as we reach a different line, stop looking
										if (iTemp != iMinY)
											break;
										oEndChar = oParRng;
										oParRng = oStartChar;
									}
									if (oParRng != null)
									{
										oParRng.Select();
										iStart = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdHorizontalPositionRelativeToPage));
										if (oEndChar != null)
										{
											oEndChar.Select();
											iTemp = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdHorizontalPositionRelativeToPage));
											// The first line's right edge is extended by one
											// character width: a last character at 300 with the
											// one before it at 294 gives 306. If no character was
											// found, the right text edge (page width minus right
											// margin) is used.
											iStart = iStart + (iStart - iTemp);
										}
									}
									else
										iStart = (int)fPageWidth - (int)fRightMargin;
									// Walks backward while characters stay on the last line; the X
									// of the last character reached is where the last line starts,
									// or the left margin when there is none.
									for (int i = oRng.Characters.Count - 1; i > 0; i--)
									{
										oStartChar = oRng.Characters[i];
										oStartChar.Collapse(ref oCollapseToEnd);
										oStartChar.Select();
										iTemp = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
										if (iTemp != iMaxY)
											break;
										oParRng = oStartChar;
									}
									if (oParRng != null)
									{
										oParRng.Select();
										iEnd = Convert.ToInt32(mdDocument.Application.Selection.get_Information(WdInformation.wdHorizontalPositionRelativeToPage));
									}
									else
										iEnd = (int)fLeftMargin;
									// iX becomes the first line's width, and iY is reused as the
									// last line's width, not as a Y coordinate.
									iX = iStart - iMinX;
									iY = iMaxX - iEnd;
									// The rectangle count is one plus the lines spanned, with a
									// third-of-a-line allowance: 12 pt text with a gap of 14 gives
									// 1 + (4 + 14) / 12 = 2, and a gap of 28 gives 1 + 32 / 12 =
									// 3.
									iPageCnt = 1 + ((iHeight / 3) + iMaxY - iMinY) / iHeight;
								}
								else
									iX = Math.Abs(iMaxX - iMinX);
								break;
							case Microsoft.Office.Core.MsoHyperlinkType.msoHyperlinkInlineShape:
								// hyperlink is associated with a shape that has been anchored within
								// a hyperlink range (e.g., an image)
								Microsoft.Office.Interop.Word.InlineShape oShape = oRng.InlineShapes[1];
								// Inline-shape links use the first inline shape's width and height
								// as the rectangle size.
								iX = (int) oShape.Width;
								iHeight = (int) oShape.Height;
								break;
							case Microsoft.Office.Core.MsoHyperlinkType.msoHyperlinkShape:
								// hyperlink is associated with a shape that is not anchored
								// to text
								Microsoft.Office.Interop.Word.Shape oSpe = oHlink.Shape;
								object oSpeName = oSpe.Name;
								Microsoft.Office.Interop.Word.ShapeRange oSpeRange = mdDocument.Shapes.Range(ref oSpeName);
								iMinX = iMinX + (int) oSpeRange.Left;
								iMinY = iMinY + (int) oSpeRange.Top;
								iX = (int) oSpe.Width;
								iHeight = (int) oSpe.Height;
								break;
						} // end switch on hyperlink type
						// flip things for PDF's happy coordinate system.
						iMinY = (int)fPageHeight-iMinY;
						iMaxY = (int)fPageHeight-iMaxY;
						// The first rectangle starts at the link start and spans iX. The last ends
						// at iMaxX and reaches back iY, but never left of the left margin. Middle
						// rectangles start like the last one, run to the right text edge, and get
						// tops spread evenly between the first and last lines: with 3 rectangles,
						// 692 and 668, the middle top is 692 − 24 × 1/2 = 680. Each y2 lies one
						// font size below y1, and dividing by 72 gives inches.
						for (int pageIdx = 0; pageIdx < iPageCnt; pageIdx++)
						{
							double x1, y1, x2, y2;
							if (pageIdx == 0)
							{
								x1 = iMinX / 72.0;
								y1 = iMinY / 72.0;
								x2 = (iMinX + iX) / 72.0;
								y2 = (iMinY - iHeight) / 72.0;
							}
							else if (pageIdx == iPageCnt -1)
							{
								x1 = Math.Max(fLeftMargin, iMaxX - iY) / 72.0;
								y1 = iMaxY / 72.0;
								x2 = iMaxX / 72.0;
								y2 = (iMaxY - iHeight) / 72.0;
							}
							else
							{
								x1 = Math.Max(fLeftMargin, iMaxX - iY) / 72.0;
								y1 = (iMinY - (iMinY - iMaxY) * ((double)pageIdx / (iPageCnt -1)))/ 72.0;
								x2 = (fPageWidth - fRightMargin)/72.0;
								y2 = y1 - iHeight/72.0;
							}
							double pX1 = 0,
								   pY1 = 0,
								   pX2 = 0,
								   pY2 = 0;
							// The link's range is passed so translation uses that range's own page
							// setup, with pLowerY false.
							this.TranslateCoordinates(oRng, x1, y1, out pX1, out pY1);
							this.TranslateCoordinates(oRng, x2, y2, out pX2, out pY2);
							// Hidden bookmarks are shown for the SubAddress lookup, and the
							// earlier setting is put back for each rectangle.
							bool origShowBookmarks = mdDocument.Bookmarks.ShowHidden;
							mdDocument.Bookmarks.ShowHidden = true;
							if (oHlink.Address != null)
							{
								PushbuttonPub.log.Debug(null, "Transferring Hyperlink: " +  oHlink.Address);
								pubDoc.AddHyperLink(iPageRangeIndex, pX1, pY1, pX2, pY2, oHlink.Address);
							}
							// #288 - Adding support for intra-document links
							else if (oHlink.SubAddress != null)
							{
								PushbuttonPub.log.Debug(null, "Found Intra-Document Link: " + oHlink.SubAddress);
								// SubAddress is matched to a bookmark name ignoring case and outer
								// whitespace; the first match links to the page at that bookmark's
								// end.
								foreach (Microsoft.Office.Interop.Word.Bookmark oB in mdDocument.Bookmarks)
								{
									string sBMName = oB.Name.ToLower().Trim();
									string sSAdd = oHlink.SubAddress.ToLower().Trim();
									if (sBMName == sSAdd)
									{
										oB.Range.Select();
										int iRefPage = Convert.ToInt32(oB.Range.get_Information(WdInformation.wdActiveEndPageNumber));
										PushbuttonPub.log.Debug(null, "Transferring Intra-Document Link: "  + iRefPage.ToString());
										pubDoc.AddHyperlink(iPageRangeIndex, pX1, pY1, pX2, pY2, iRefPage);
										break;
									}
								}
							}
							mdDocument.Bookmarks.ShowHidden = origShowBookmarks;
						}
					}
				}
			}
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err(null, null, pErr);
		}
	}

	/// <summary>
	/// Sets the title and author first. Custom properties are copied only when
	/// TransferFileProperties is on, while built-in properties are always copied; errors are
	/// logged.
	/// </summary>
	private void TransferFileProperties(PubDoc pubDoc)
	{
		try
		{
			SetFileProperties(pubDoc);
			
			// transfer custom doc properties
			if (OwnerPlugin.GlobalConversionSettings.GetBool("TransferFileProperties")) 
				TransferCustomProps(mdDocument.CustomDocumentProperties, pubDoc);
			
			// transfer built-in document properties 
			TransferCustomProps(mdDocument.BuiltInDocumentProperties, pubDoc);
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err("Mirilix.MireVia.WordNativeDoc.TransferFileProperties()", null, pErr);
		}
	}

	/// <summary>
	/// Reads a property collection by late binding; Item is 1-based, hence i + 1. Each value is
	/// converted to text and added only when both name and value are non-empty, and a property that
	/// throws is skipped while the loop goes on.
	/// </summary>
	private void TransferCustomProps(Object pDocumentProperties, PubDoc pubDoc)
	{
		Type oType = pDocumentProperties.GetType();
		int iCount = (int) oType.InvokeMember("Count", BindingFlags.GetProperty, null, pDocumentProperties, null);
		for (int i = 0; i < iCount; i++)
		{
			try
			{
				object oCustProp = oType.InvokeMember("Item", BindingFlags.GetProperty, null, pDocumentProperties, new Object[] {(i+1)});
				Type oPropType = oCustProp.GetType();
				string sValue = Convert.ToString(oPropType.InvokeMember("Value", BindingFlags.GetProperty, null, oCustProp, null)); 
				string sName = (string)oPropType.InvokeMember("Name", BindingFlags.GetProperty, null, oCustProp, null);
				if ((sName != null) && (sName != "") && (sValue != null) && (sValue != ""))
				{
					pubDoc.AddCustomInfo(sName, sValue);
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// The title falls back to FullName when empty, and both date arguments get the current time. A
	/// "Creator" entry is built from the app name and the version of the first product code.
	/// </summary>
	private void SetFileProperties(PubDoc pubDoc)
	{
		try
		{
			object objProperties = mdDocument.BuiltInDocumentProperties;
			Type objPropertiesType = objProperties.GetType();
			object objProperty = objPropertiesType.InvokeMember("Item", BindingFlags.GetProperty, null, objProperties, new Object[]{WdBuiltInProperty.wdPropertyAuthor});
			Type objPropertyType = objProperty.GetType();
			string sAuthor = (string)objPropertyType.InvokeMember("Value", BindingFlags.GetProperty, null, objProperty, null);
			
			objProperty = objPropertiesType.InvokeMember("Item", BindingFlags.GetProperty, null, objProperties, new Object[]{WdBuiltInProperty.wdPropertyTitle});
			objPropertyType = objProperty.GetType();
			string sTitle = (string)objPropertyType.InvokeMember("Value", BindingFlags.GetProperty, null, objProperty, null);
			if (sTitle == null || sTitle.Length == 0)
				sTitle = FullName;
			
			pubDoc.SetDocInfo(sTitle, sAuthor, DateTime.Now, DateTime.Now);
			pubDoc.AddCustomInfo("Creator", PushbuttonPub.APP_NAME + " " + PushbuttonPub.GetVersionNumber(m_oPlugin.ProductCodes[0]));
		}
		catch (Exception pErr)
		{
			PushbuttonPub.log.Err(null, "Error Setting Properties!", pErr);
		}
	}

	/// <summary>
	/// Re-runs Initialize on the document already bound, which reinitializes its page setup.
	/// </summary>
	public override bool Refresh()
	{
		return Initialize(mdDocument);
	}

	public override bool ReleaseDoc()
	{
		return false;
	}

	/// <summary>
	/// The page count is read from the built-in Pages property by late binding and converted from
	/// its text form.
	/// </summary>
	public override int SheetCount
	{
		get
		{
			object objProperties = mdDocument.BuiltInDocumentProperties;
			Type objPropertiesType = objProperties.GetType();
			object objProperty = objPropertiesType.InvokeMember("Item", BindingFlags.GetProperty, null, objProperties, new Object[]{WdBuiltInProperty.wdPropertyPages});
			Type objPropertyType = objProperty.GetType();
			string sPagecount = objPropertyType.InvokeMember("Value", BindingFlags.GetProperty, null, objProperty, new object[]{}).ToString();
			int iPagecount = Convert.ToInt32(sPagecount);
			return iPagecount;
		}
	}

	/// <summary>
	/// Public entry point with pLowerY true: the input is treated as offsets from the top-left
	/// margin corner, and the page setup comes from iCurrentDocSection.
	/// </summary>
	public override bool TranslateCoordinates(double pXpos,double pYpos, out double pX, out double pY)
	{
		return TranslateCoordinates(null, pXpos, pYpos, out pX, out pY, true);
	}

	private bool TranslateCoordinates(Microsoft.Office.Interop.Word.Range pRange, double pXpos,double pYpos, out double pX, out double pY)
	{
		return TranslateCoordinates(pRange, pXpos, pYpos, out pX, out pY, false);
	}

	/// <summary>
	/// Converts inches to points and adjusts for Word's paper-size mapping and the comment balloon
	/// area. When pLowerY is set, Y is turned into a bottom-up page coordinate. When PaperScaleType
	/// is 0, the result is scaled and centred onto the configured paper. Every path that completes
	/// returns true.
	/// </summary>
	private bool TranslateCoordinates(Microsoft.Office.Interop.Word.Range pRange, double pXpos,double pYpos, out double pX, out double pY, bool pLowerY)
	{
		// #297 - word coordinate system is in lower left, convert for pdf coords
		pXpos = pXpos * 72.0;
		pYpos = pYpos * 72.0;
		
		WordPageSetup oWordPageSetup =(WordPageSetup) PageSetup;
		Microsoft.Office.Interop.Word.PageSetup oPageSetup = null;
		
		// The page setup comes from the given range, else from the section in iCurrentDocSection
		// when it is not negative, else from the document. If reading PageWidth throws, the first
		// section is used instead.
		if (pRange !=null)
			oPageSetup = pRange.PageSetup;
		else if (this.iCurrentDocSection < 0)
			oPageSetup = mdDocument.PageSetup;
		else
			oPageSetup = mdDocument.Sections[this.iCurrentDocSection].PageSetup;

		double dPageWidth;
		try
		{
			dPageWidth = oPageSetup.PageWidth;
		}
		catch
		{
			oPageSetup = mdDocument.Sections.First.PageSetup;
			dPageWidth = oPageSetup.PageWidth;
		}
		double dPageHeight = oPageSetup.PageHeight;
		
		// #460
		bool bComments = mdDocument.ShowRevisions && (mdDocument.Comments.Count > 0 || mdDocument.Revisions.Count > 0);
		
		// #260
		int iPointFudge = 0;
		// When Word maps paper sizes and the document and default printer page sizes differ
		// between A4 and Letter, the page takes the fixed dimensions set here. iPointFudge records
		// the direction: +1 for an A4 document with a Letter default, -1 for a Letter document
		// with an A4 default.
		if (mdDocument.Application.Options.MapPaperSize)
		{
			string sPageSize = SystemPrinter.GetDefaultPageSize();
			if (oPageSetup.PaperSize == WdPaperSize.wdPaperA4 && sPageSize == "Letter")
			{
				dPageWidth = 612;
				dPageHeight = 792;
				iPointFudge = 1;
			}
			else if (oPageSetup.PaperSize == WdPaperSize.wdPaperLetter && sPageSize == "A4")
			{
				dPageWidth = 595.44;
				dPageHeight = 841.68;
				iPointFudge = -1;
			}
		}
		if (iPointFudge != 0)
		{
			double dTextAreaWidth = dPageWidth - oPageSetup.RightMargin - oPageSetup.LeftMargin;
			double dTextAreaHeight = dPageHeight - oPageSetup.TopMargin - oPageSetup.BottomMargin;
			double dMarginFactorX = 1.2;
			double dMarginFactorY = 2.5;
			
			// X is shifted unless comments are shown in the +1 case outside the public overload,
			// while Y is always shifted. Both shifts depend on the point's distance from the
			// centre of the text area.
			if (!bComments || pLowerY || iPointFudge == -1)
			{
				pXpos = pXpos + iPointFudge * 16.56 * (dMarginFactorX + (dTextAreaWidth/2 - pXpos)/dTextAreaWidth);
			}
			pYpos = pYpos - iPointFudge * 49.68 * (1 - (dTextAreaHeight/2 - pYpos)/(dTextAreaHeight * dMarginFactorY));
		}
		
		// SPECIAL CASE: if the Use Page Setup option is disabled use standard 1" borders
		if (pLowerY)
		{
			double dLeftMargin = 0.0;
			double dTopMargin = 0.0;
			// Word's own margins are used when UsePageSetup is 0 or UseStandardMargins is set, and
			// the configured PaperMarginLeft and PaperMarginTop otherwise. Y is then flipped: on a
			// 792-point page with a 72 top margin, a Y of 72 becomes 648.
			if (oWordPageSetup.GetInt("UsePageSetup") == 0 || oWordPageSetup.GetBool("UseStandardMargins"))
			{
				dLeftMargin = oPageSetup.LeftMargin;
				dTopMargin = oPageSetup.TopMargin;
			}
			else
			{
				dLeftMargin = oWordPageSetup.GetDouble("PaperMarginLeft");
				dTopMargin = oWordPageSetup.GetDouble("PaperMarginTop");
			}
			pXpos = pXpos + dLeftMargin;
			pYpos = dPageHeight - dTopMargin - pYpos;
		}
		// comments will widen page and translation approach changes
		else if (bComments)
		{
			// A balloon width in percent is converted to points, so 30 on a 612 page gives 183.6.
			// The mapped cases reduce that width by a fixed amount and add a top offset and an
			// extra X scale. With a 72 right margin, dFactor is 612 / (612 + 183.6 + 9 − 72) ≈
			// 0.835; X is scaled by it and Y is scaled toward the page bottom.
			double dCommentsWidth = mdDocument.ActiveWindow.View.RevisionsBalloonWidth;
			if (mdDocument.ActiveWindow.View.RevisionsBalloonWidthType == WdRevisionsBalloonWidthType.wdBalloonWidthPercent)
				dCommentsWidth = dCommentsWidth * dPageWidth/100;
                           // #683 - Exception added to this routine for Paper Size above was not updated.  
			double dTopOffset = 0.0;
			double dScale = 1.0;
			if (iPointFudge == 1)
			{
				dCommentsWidth -= 52.0;
				dTopOffset = dCommentsWidth * 0.412;
				dScale = .975;
			}
			else if (iPointFudge == -1)
			{
				dCommentsWidth -= 7.0;
				dTopOffset = dCommentsWidth * 0.375;
				dScale = .98;
			}
			
			// #220 - "Width size is not added to ruler even though the document is set to a non default 
			//			width"  without document conversion the numbers are off a bit
			double dDocWidthTranslate = 9.0;
			
			double dFactor = dPageWidth / (dPageWidth + dCommentsWidth + dDocWidthTranslate - oPageSetup.RightMargin);
			
			pXpos = pXpos * (dFactor * dScale);
			pYpos = dPageHeight - dFactor * (dPageHeight - pYpos) - dTopOffset;
		}
		
		// #256, #258 printer works with full size pages, scale in the translate
		double dScaledWidth = oWordPageSetup.GetDouble("PaperWidth");
		double dScaledHeight = oWordPageSetup.GetDouble("PaperHeight");
		int iOrientation = oWordPageSetup.GetInt("PageOrientation");
		if (iOrientation == (int) WdOrientation.wdOrientLandscape)  // Landscape vs. Portrait
		{
			double dT = dScaledWidth;
			dScaledWidth = dScaledHeight;
			dScaledHeight = dT;
		}
		int iScale = oWordPageSetup.GetInt("PaperScaleType");
		// If the paper is exactly the page turned sideways it is turned back. The smaller of the
		// width and height ratios then scales both axes and the page is centred: a 612×792 page on
		// 792×1224 paper scales by about 1.294 to 792×1025, so Y gains about 99.5 and X gains 0.
		// Other scale types pass the points through unscaled.
		if (iScale == 0)
		{
			// figure out how much scaled the pdf page is and adjust the translations
			double dScale;
			if (dScaledWidth == dPageHeight && dScaledHeight == dPageWidth)
			{
				double dTemp = dScaledWidth;
				dScaledWidth = dScaledHeight;
				dScaledHeight = dTemp;
			}
			double dWidthFactor = dScaledWidth/dPageWidth;
			double dHeightFactor = dScaledHeight/dPageHeight;
			if (dWidthFactor <= dHeightFactor)
				dScale = dWidthFactor;
			else
				dScale = dHeightFactor;
			dPageWidth *= dScale;
			dPageHeight *= dScale;
			pX = pXpos * dScale + (dScaledWidth - dPageWidth)/2;
			pY = pYpos * dScale + (dScaledHeight - dPageHeight)/2;
		}
		else
		{
			pX = pXpos;
			pY = pYpos;
		}
		return true;
	}

	/// <summary>
	/// Indent is the heading or TOC level, Count is set by the backward pass in TransferBookmarks,
	/// Page is the Word page at the entry's end, and Text is the single-line title.
	/// </summary>
	private struct BookmarkEntry
	{
		public int Indent;
		public int Count;
		public int Page;
		public string Text;
		public BookmarkEntry(int pIndent, int pCount, int pPage, string pText)
		{
			Indent = pIndent;
			Count = pCount;
			Page = pPage;
			Text = pText;
		}
	}

	public override PbWindowStateEnu WindowState
	{
		get
		{
			return PbWindowStateEnu.Normal;
		}
		set
		{}
	}

	/// <summary>
	/// Direct access to the bound document; null before Initialize.
	/// </summary>
	public Microsoft.Office.Interop.Word._Document WordDocument
	{
		get
		{
			return mdDocument;
		}
	}

	/// <summary>
	/// Support sheet filtering.  sheet name or sheet number
	/// </summary>
	public override ArrayList FilterSheets(String pSheetFilter)
	{
		// Null, empty and the two all-pages labels list every page name; "*Current*" gives the
		// current selection's label; any other filter is returned as the only name, with no check
		// that such a page exists.
		ArrayList alSheets = new ArrayList();

		// Build list of Sheets
		switch (pSheetFilter)
		{
			case null :
			case "" :
			case "All Pages by Name" :
			case "All Pages" :
				PageHandler oSheets = new PageHandler(this);
				oSheets.BuildSections();
				String[] sSheetNames = oSheets.GetPageNames();
				alSheets.AddRange(sSheetNames);
				break;
    
			case "*Current*" :
				alSheets.Add(this.CurrentSheetName);
				break;

			default :
				alSheets.Add(pSheetFilter);
				break;
		} // end switch

		return alSheets;
	}

	/// <summary>
	/// No point or rectangle is picked from the document; the outputs are zero and the result is
	/// false.
	/// </summary>
	public override bool GetPoint(out double pXpos, out double pYpos, string sLayout)
	{
		pXpos = 0;
		pYpos = 0;
		return false;
	}

	public override bool GetRectangle(out double pX1, out double pY1, out double pX2, out double pY2, string sLayout)
	{
		pX1 = 0;
		pY1 = 0;
		pX2 = 0;
		pY2 = 0;
		return false;
	}
	#endregion
}
