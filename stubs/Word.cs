// Stand-in for Word's object model (Microsoft.Office.Interop.Word and Microsoft.Office.Core): only
// the types and members that the plug-in calls. Word can't run here; this is a plain document model
// read from the stand-in's own XML file (see README.md), laid out in one fixed-pitch font (Courier
// 10 pt: 6 pt a character, 12 pt a paragraph line) and printed to PostScript. Not a word processor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Core
{
	public enum MsoHyperlinkType { msoHyperlinkRange = 0, msoHyperlinkShape = 1, msoHyperlinkInlineShape = 2 }
}

namespace Microsoft.Office.Interop.Word
{
	#region Enumerations and event handlers

	public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsMessageBox = -2, wdAlertsAll = -1 }
	public enum WdBuiltInProperty { wdPropertyTitle = 1, wdPropertyAuthor = 3, wdPropertyPages = 14 }
	public enum WdCollapseDirection { wdCollapseStart = 1, wdCollapseEnd = 0 }
	public enum WdFieldType { wdFieldEmpty = -1, wdFieldPageRef = 37 }
	public enum WdGutterStyle { wdGutterPosLeft = 0, wdGutterPosTop = 1, wdGutterPosRight = 2 }
	public enum WdInformation { wdActiveEndAdjustedPageNumber = 1, wdActiveEndSectionNumber = 2, wdActiveEndPageNumber = 3, wdHorizontalPositionRelativeToPage = 5, wdVerticalPositionRelativeToPage = 6 }
	public enum WdMeasurementUnits { wdInches = 0, wdCentimeters = 1, wdMillimeters = 2, wdPoints = 3, wdPicas = 4 }
	public enum WdOrientation { wdOrientPortrait = 0, wdOrientLandscape = 1 }
	public enum WdPaperSize { wdPaperLetter = 2, wdPaperA4 = 7, wdPaperCustom = 41 }
	public enum WdPrintOutPages { wdPrintAllPages = 0, wdPrintOddPagesOnly = 1, wdPrintEvenPagesOnly = 2 }
	public enum WdPrintOutRange { wdPrintAllDocument = 0, wdPrintRangeOfPages = 4 }
	public enum WdProtectionType { wdNoProtection = -1, wdAllowOnlyRevisions = 0, wdAllowOnlyComments = 1, wdAllowOnlyFormFields = 2, wdAllowOnlyReading = 3 }
	public enum WdRevisionsBalloonWidthType { wdBalloonWidthPercent = 0, wdBalloonWidthPoints = 1 }
	public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1 }
	public enum WdSectionStart { wdSectionContinuous = 0, wdSectionNewColumn = 1, wdSectionNewPage = 2, wdSectionEvenPage = 3, wdSectionOddPage = 4 }
	public enum WdViewType { wdNormalView = 1, wdPrintView = 3 }
	public enum WdWordDialog { wdDialogFilePrintSetup = 97 }

	public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
	public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
	public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);

	#endregion

	#region Application

	public class _Application
	{
		internal List<Document> m_aDocuments = new List<Document>();
		internal Document m_oActive;
		internal Range m_oSelection;
		internal int m_iNewDocuments;
		private Options m_oOptions = new Options();
		private Dialogs m_oDialogs;

		public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
		public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

		public _Application()
		{
			ScreenUpdating = true;
			DisplayAlerts = WdAlertLevel.wdAlertsAll;
			ActivePrinter = "Default Printer";
			m_oDialogs = new Dialogs(this);
		}

		public Documents Documents { get { return new Documents((Application) this); } }
		public Document ActiveDocument { get { return m_oActive; } }
		public Selection Selection { get { return m_oSelection == null ? null : new Selection(m_oSelection); } }
		public bool ScreenUpdating { get; set; }
		public WdAlertLevel DisplayAlerts { get; set; }
		public Options Options { get { return m_oOptions; } }
		public string ActivePrinter { get; set; }
		public Dialogs Dialogs { get { return m_oDialogs; } }
		public string Version { get { return "12.0"; } }

		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			object oMissing = Type.Missing;
			while (m_aDocuments.Count > 0)
				m_aDocuments[0].Close(ref SaveChanges, ref oMissing, ref oMissing);
		}

		internal void RaiseNewDocument(Document pDoc)
		{
			if (NewDocument != null)
				NewDocument(pDoc);
		}

		internal void RaiseDocumentOpen(Document pDoc)
		{
			if (DocumentOpen != null)
				DocumentOpen(pDoc);
		}

		internal bool RaiseDocumentBeforeSave(Document pDoc)
		{
			bool bSaveAsUI = false;
			bool bCancel = false;
			if (DocumentBeforeSave != null)
				DocumentBeforeSave(pDoc, ref bSaveAsUI, ref bCancel);
			return !bCancel;
		}
	}

	public class Application : _Application
	{
	}

	public class Options
	{
		public Options()
		{
			MeasurementUnit = WdMeasurementUnits.wdInches;
			PrintBackground = true;
		}

		public WdMeasurementUnits MeasurementUnit { get; set; }
		public bool PrintBackground { get; set; }
		public bool MapPaperSize { get; set; }
	}

	public class Dialogs
	{
		private _Application m_oApp;
		internal Dialogs(_Application pApp) { m_oApp = pApp; }
		public Dialog this[WdWordDialog Index] { get { return new Dialog(m_oApp); } }
	}

	/// <summary>
	/// The print setup dialog, driven by reflection: Execute makes Printer the active printer.
	/// </summary>
	public class Dialog
	{
		private _Application m_oApp;
		internal Dialog(_Application pApp) { m_oApp = pApp; Printer = pApp.ActivePrinter; }
		public string Printer { get; set; }
		public bool DoNotSetAsSysDefault { get; set; }
		public void Execute() { m_oApp.ActivePrinter = Printer; }
	}

	public class Documents
	{
		private Application m_oApp;
		internal Documents(Application pApp) { m_oApp = pApp; }

		public int Count { get { return m_oApp.m_aDocuments.Count; } }

		public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
			ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
			ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
			ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
		{
			string sPath = Path.GetFullPath((string) FileName);
			Document oDoc = new Document(m_oApp, sPath, Path.GetFileName(sPath));
			XmlDocument oXml = new XmlDocument();
			oXml.Load(sPath);
			oDoc.Load(oXml.DocumentElement);
			Activate(oDoc);
			m_oApp.RaiseDocumentOpen(oDoc);
			return oDoc;
		}

		public Document Open2000(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
			ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
			ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible)
		{
			object oMissing = Type.Missing;
			return Open(ref FileName, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles, ref PasswordDocument,
				ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
				ref Encoding, ref Visible, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
		}

		/// <summary>
		/// A new empty document, named as Word names them until they are saved.
		/// </summary>
		public Document Add()
		{
			string sName = "Document" + (++m_oApp.m_iNewDocuments).ToString();
			Document oDoc = new Document(m_oApp, sName, sName);
			XmlDocument oXml = new XmlDocument();
			oXml.LoadXml("<document><section><p/></section></document>");
			oDoc.Load(oXml.DocumentElement);
			Activate(oDoc);
			m_oApp.RaiseNewDocument(oDoc);
			return oDoc;
		}

		private void Activate(Document pDoc)
		{
			m_oApp.m_aDocuments.Add(pDoc);
			m_oApp.m_oActive = pDoc;
			m_oApp.m_oSelection = pDoc.ActiveWindow.m_oSelection;
		}
	}

	#endregion

	#region Document

	/// <summary>
	/// A paragraph or a break: its characters end with "\r" (a paragraph) or are one "\f" (a break).
	/// </summary>
	internal class WordItem
	{
		internal string Text;
		internal string Style;
		internal string PageRef;
		internal int Section;
		internal int Start;
		internal int Page;
		internal int Line;
		internal bool IsBreak { get { return Style == null; } }
		internal int End { get { return Start + Text.Length; } }
	}

	/// <summary>
	/// A named span of one item: a bookmark, a hyperlink or a PAGEREF field.
	/// </summary>
	internal class WordSpan
	{
		internal WordItem Item;
		internal int Offset;
		internal int Length;
		internal string Name;
		internal string Address;
		internal string SubAddress;
		internal int Start { get { return Item.Start + Offset; } }
	}

	internal class WordPage
	{
		internal int Number;
		internal int Adjusted;
		internal List<int> Sections = new List<int>();
	}

	public class _Document
	{
		internal Application m_oApp;
		internal string m_sText = "";
		internal List<WordItem> m_aItems = new List<WordItem>();
		internal List<PageSetup> m_aSetups = new List<PageSetup>();
		internal List<bool> m_aRestarts = new List<bool>();
		internal List<WordPage> m_aPages = new List<WordPage>();
		internal List<WordSpan> m_aBookmarks = new List<WordSpan>();
		internal List<WordSpan> m_aLinks = new List<WordSpan>();
		internal List<WordSpan> m_aFields = new List<WordSpan>();
		internal List<int[]> m_aTocs = new List<int[]>();
		internal bool m_bShowHidden;
		private DocumentProperties m_oBuiltIn;
		private DocumentProperties m_oCustom;
		private Window m_oWindow;
		private bool m_bLoading;

		internal _Document(Application pApp, string pFullName, string pName)
		{
			m_oApp = pApp;
			FullName = pFullName;
			Name = pName;
			m_oWindow = new Window();
		}

		public Application Application { get { return m_oApp; } }
		public string FullName { get; private set; }
		public string Name { get; private set; }
		public WdProtectionType ProtectionType { get; private set; }
		public bool ShowRevisions { get; set; }
		public Items<object> Comments { get { return new Items<object>(); } }
		public Items<object> Revisions { get { return new Items<object>(); } }
		public Bookmarks Bookmarks { get { return new Bookmarks(this); } }
		public Hyperlinks Hyperlinks { get { return new Hyperlinks(this, 0, m_sText.Length); } }
		public Items<Paragraph> Paragraphs { get { return Range(0, m_sText.Length).Paragraphs; } }
		public Shapes Shapes { get { return new Shapes(); } }
		public Window ActiveWindow { get { return m_oWindow; } }
		public PageSetup PageSetup { get { return m_aSetups[0]; } }
		public object BuiltInDocumentProperties { get { return m_oBuiltIn; } }
		public object CustomDocumentProperties { get { return m_oCustom; } }

		public Items<TableOfContents> TablesOfContents
		{
			get
			{
				Items<TableOfContents> oTocs = new Items<TableOfContents>();
				foreach (int[] aToc in m_aTocs)
					oTocs.m_aList.Add(new TableOfContents(Range(aToc[0], aToc[1])));
				return oTocs;
			}
		}

		public Sections Sections
		{
			get
			{
				Sections oSections = new Sections();
				for (int i = 1; i <= m_aSetups.Count; i++)
					oSections.m_aList.Add(new Section(this, i));
				return oSections;
			}
		}

		public Range Range(ref object Start, ref object End)
		{
			return Range(Convert.ToInt32(Start), Convert.ToInt32(End));
		}

		internal Range Range(int pStart, int pEnd)
		{
			return new Range(this, pStart, pEnd);
		}

		public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			m_oApp.m_aDocuments.Remove((Document) this);
			if (m_oApp.m_oActive == this)
			{
				m_oApp.m_oActive = m_oApp.m_aDocuments.Count > 0 ? m_oApp.m_aDocuments[m_oApp.m_aDocuments.Count - 1] : null;
				m_oApp.m_oSelection = m_oApp.m_oActive == null ? null : m_oApp.m_oActive.ActiveWindow.m_oSelection;
			}
		}

		/// <summary>
		/// Raises DocumentBeforeSave; the stand-in keeps no edits, so there is nothing to write back.
		/// </summary>
		public void Save()
		{
			m_oApp.RaiseDocumentBeforeSave((Document) this);
		}

		public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName,
			ref object From, ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType,
			ref object PrintToFile, ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint,
			ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
		{
			if (!(PrintToFile is bool) || !(bool) PrintToFile || !(OutputFileName is string))
				return;
			List<WordPage> aPages = m_aPages;
			if (Range is WdPrintOutRange && (WdPrintOutRange) Range == WdPrintOutRange.wdPrintRangeOfPages)
				aPages = PagesNamed(Convert.ToString(Pages));
			if (aPages.Count == 0)
				return;
			double dZoomWidth = PrintZoomPaperWidth is double ? (double) PrintZoomPaperWidth / 20 : 0;
			double dZoomHeight = PrintZoomPaperHeight is double ? (double) PrintZoomPaperHeight / 20 : 0;
			WritePostScript((string) OutputFileName, aPages, dZoomWidth, dZoomHeight);
		}

		public void PrintOut2000(ref object Background, ref object Append, ref object Range, ref object OutputFileName,
			ref object From, ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType,
			ref object PrintToFile, ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint,
			ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
		{
			PrintOut(ref Background, ref Append, ref Range, ref OutputFileName, ref From, ref To, ref Item, ref Copies,
				ref Pages, ref PageType, ref PrintToFile, ref Collate, ref ActivePrinterMacGX, ref ManualDuplexPrint,
				ref PrintZoomColumn, ref PrintZoomRow, ref PrintZoomPaperWidth, ref PrintZoomPaperHeight);
		}

		#region Reading the document file

		internal void Load(XmlElement pRoot)
		{
			m_bLoading = true;
			string sProtection = Attr(pRoot, "protection", "none");
			ProtectionType = sProtection == "none" ? WdProtectionType.wdNoProtection
				: (WdProtectionType) Enum.Parse(typeof(WdProtectionType), "wdAllowOnly" + sProtection, true);
			m_oCustom = new DocumentProperties();
			foreach (XmlElement oProp in pRoot.SelectNodes("property"))
				m_oCustom.Add(oProp.GetAttribute("name"), oProp.GetAttribute("value"));

			XmlNodeList aSections = pRoot.SelectNodes("section");
			for (int i = 0; i < aSections.Count; i++)
			{
				XmlElement oSection = (XmlElement) aSections[i];
				PageSetup oSetup = new PageSetup(this);
				oSetup.SectionStart = (WdSectionStart) Enum.Parse(typeof(WdSectionStart), "wdSection" + Attr(oSection, "start", "newPage"), true);
				oSetup.PageWidth = Points(oSection, "width", 612);
				oSetup.PageHeight = Points(oSection, "height", 792);
				if (oSection.GetAttribute("orientation") != "")
					oSetup.Orientation = oSection.GetAttribute("orientation") == "landscape" ? WdOrientation.wdOrientLandscape : WdOrientation.wdOrientPortrait;
				oSetup.TopMargin = Points(oSection, "top", 72);
				oSetup.BottomMargin = Points(oSection, "bottom", 72);
				oSetup.LeftMargin = Points(oSection, "left", 90);
				oSetup.RightMargin = Points(oSection, "right", 90);
				oSetup.Gutter = Points(oSection, "gutter", 0);
				m_aSetups.Add(oSetup);
				m_aRestarts.Add(oSection.GetAttribute("restartNumbering") == "true");
				foreach (XmlNode oNode in oSection.ChildNodes)
				{
					if (oNode.Name == "p")
						AddParagraph((XmlElement) oNode, i + 1);
					else if (oNode.Name == "pageBreak")
						AddItem("\f", null, i + 1);
					else if (oNode.Name == "toc")
					{
						int[] aToc = new int[] { m_aItems.Count, 0 };
						foreach (XmlElement oP in oNode.SelectNodes("p"))
							AddParagraph(oP, i + 1);
						aToc[1] = m_aItems.Count;
						m_aTocs.Add(aToc);
					}
				}
				if (i < aSections.Count - 1)
					AddItem("\f", null, i + 1);
			}
			m_bLoading = false;
			Layout();

			// a table of contents shows each bookmark's page after a tab
			foreach (WordItem oItem in m_aItems)
			{
				WordSpan oMark = oItem.PageRef == null ? null : m_aBookmarks.Find(b => b.Name == oItem.PageRef);
				if (oMark == null)
					continue;
				string sPage = m_aPages[oMark.Item.Page - 1].Adjusted.ToString();
				m_aFields.Add(new WordSpan { Item = oItem, Offset = oItem.Text.Length, Length = sPage.Length, Name = oItem.PageRef });
				oItem.Text = oItem.Text.Substring(0, oItem.Text.Length - 1) + "\t" + sPage + "\r";
			}
			StringBuilder oText = new StringBuilder();
			foreach (WordItem oItem in m_aItems)
			{
				oItem.Start = oText.Length;
				oText.Append(oItem.Text);
			}
			m_sText = oText.ToString();
			for (int i = 0; i < m_aTocs.Count; i++)
				m_aTocs[i] = new int[] { m_aItems[m_aTocs[i][0]].Start, m_aItems[m_aTocs[i][1] - 1].End };

			m_oBuiltIn = new DocumentProperties();
			m_oBuiltIn.Add("Title", pRoot.GetAttribute("title"), WdBuiltInProperty.wdPropertyTitle);
			m_oBuiltIn.Add("Author", pRoot.GetAttribute("author"), WdBuiltInProperty.wdPropertyAuthor);
			m_oBuiltIn.Add("Number of Pages", new Func<object>(() => m_aPages.Count), WdBuiltInProperty.wdPropertyPages);
			m_oWindow.m_oSelection = Range(0, 0);
		}

		private static string Attr(XmlElement pElement, string pName, string pDefault)
		{
			string sValue = pElement.GetAttribute(pName);
			return sValue == "" ? pDefault : sValue;
		}

		private static float Points(XmlElement pElement, string pName, float pDefault)
		{
			return float.Parse(Attr(pElement, pName, pDefault.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		}

		private WordItem AddItem(string pText, string pStyle, int pSection)
		{
			WordItem oItem = new WordItem { Text = pText, Style = pStyle, Section = pSection };
			m_aItems.Add(oItem);
			return oItem;
		}

		private void AddParagraph(XmlElement pP, int pSection)
		{
			WordItem oItem = AddItem("", Attr(pP, "style", "Normal"), pSection);
			StringBuilder oText = new StringBuilder();
			foreach (XmlNode oNode in pP.ChildNodes)
			{
				if (oNode.Name == "link")
				{
					XmlElement oLink = (XmlElement) oNode;
					m_aLinks.Add(new WordSpan { Item = oItem, Offset = oText.Length, Length = oLink.InnerText.Length,
						Address = oLink.HasAttribute("address") ? oLink.GetAttribute("address") : null,
						SubAddress = oLink.HasAttribute("subAddress") ? oLink.GetAttribute("subAddress") : null });
				}
				oText.Append(oNode.InnerText);
			}
			oItem.Text = oText.ToString() + "\r";
			if (pP.HasAttribute("bookmark"))
				m_aBookmarks.Add(new WordSpan { Item = oItem, Offset = 0, Length = oText.Length, Name = pP.GetAttribute("bookmark") });
			if (pP.HasAttribute("pageRef"))
				oItem.PageRef = pP.GetAttribute("pageRef");
		}

		#endregion

		#region Layout and positions

		/// <summary>
		/// Puts every item on its page and line, after the page setup as it is now.
		/// </summary>
		internal void Layout()
		{
			if (m_bLoading)
				return;
			m_aPages.Clear();
			WordPage oPage = null;
			int iLine = 0;
			int iLines = 0;
			int iItem = 0;
			for (int s = 1; s <= m_aSetups.Count; s++)
			{
				PageSetup oSetup = m_aSetups[s - 1];
				iLines = Math.Max(1, (int) ((oSetup.PageHeight - oSetup.TopMargin - oSetup.BottomMargin) / 12));
				WdSectionStart eStart = oSetup.SectionStart;
				if (oPage == null || (eStart != WdSectionStart.wdSectionContinuous && eStart != WdSectionStart.wdSectionNewColumn))
				{
					int iNext = oPage == null ? 1 : oPage.Adjusted + 1;
					if ((eStart == WdSectionStart.wdSectionOddPage && iNext % 2 == 0) || (eStart == WdSectionStart.wdSectionEvenPage && iNext % 2 == 1))
						iNext = AddPage(s - 1, iNext).Adjusted + 1;
					oPage = AddPage(s, m_aRestarts[s - 1] ? 1 : iNext);
					iLine = 0;
				}
				else if (!oPage.Sections.Contains(s))
					oPage.Sections.Add(s);
				for (; iItem < m_aItems.Count && m_aItems[iItem].Section == s; iItem++)
				{
					WordItem oItem = m_aItems[iItem];
					if (!oItem.IsBreak && iLine >= iLines)
					{
						oPage = AddPage(s, oPage.Adjusted + 1);
						iLine = 0;
					}
					oItem.Page = oPage.Number;
					oItem.Line = iLine;
					if (!oItem.IsBreak)
						iLine++;
					else if (iItem + 1 < m_aItems.Count && m_aItems[iItem + 1].Section == s)
						iLine = iLines; // a page break, not the section's last item (its section break): the page is full
				}
			}
		}

		private WordPage AddPage(int pSection, int pAdjusted)
		{
			WordPage oPage = new WordPage { Number = m_aPages.Count + 1, Adjusted = pAdjusted };
			oPage.Sections.Add(pSection);
			m_aPages.Add(oPage);
			return oPage;
		}

		internal WordItem ItemAt(int pPos)
		{
			pPos = Math.Max(0, Math.Min(pPos, m_sText.Length - 1));
			foreach (WordItem oItem in m_aItems)
			{
				if (pPos < oItem.End)
					return oItem;
			}
			return m_aItems[m_aItems.Count - 1];
		}

		internal object Information(int pStart, int pEnd, WdInformation pType)
		{
			WordItem oEnd = ItemAt(pEnd > pStart ? pEnd - 1 : pStart);
			WordItem oStart = ItemAt(pStart);
			PageSetup oSetup = m_aSetups[oStart.Section - 1];
			switch (pType)
			{
				case WdInformation.wdActiveEndPageNumber:
					return oEnd.Page;
				case WdInformation.wdActiveEndAdjustedPageNumber:
					return m_aPages[oEnd.Page - 1].Adjusted;
				case WdInformation.wdActiveEndSectionNumber:
					return oEnd.Section;
				case WdInformation.wdHorizontalPositionRelativeToPage:
					return oSetup.LeftMargin + (oStart.IsBreak ? 0 : 6 * Math.Max(0, Math.Min(pStart, oStart.End - 1) - oStart.Start));
				default:
					return oSetup.TopMargin + 12f * oStart.Line;
			}
		}

		/// <summary>
		/// The pages that a Pages argument names: "pNsM" or "pNsM-pKsL" items, comma-separated.
		/// </summary>
		private List<WordPage> PagesNamed(string pPages)
		{
			List<WordPage> aPages = new List<WordPage>();
			foreach (string sItem in pPages.Split(','))
			{
				string[] aEnds = sItem.Split('-');
				int iFirst = PageNamed(aEnds[0]);
				int iLast = PageNamed(aEnds[aEnds.Length - 1]);
				for (int i = iFirst; i >= 0 && i <= iLast; i++)
					aPages.Add(m_aPages[i]);
			}
			return aPages;
		}

		private int PageNamed(string pName)
		{
			Match oMatch = Regex.Match(pName.Trim().ToLowerInvariant(), @"^p?(\d+)(?:s(\d+))?$");
			if (!oMatch.Success)
				return -1;
			int iPage = int.Parse(oMatch.Groups[1].Value);
			int iSection = oMatch.Groups[2].Success ? int.Parse(oMatch.Groups[2].Value) : 0;
			return m_aPages.FindIndex(p => p.Adjusted == iPage && (iSection == 0 || p.Sections.Contains(iSection)));
		}

		private void WritePostScript(string pPath, List<WordPage> pPages, double pZoomWidth, double pZoomHeight)
		{
			StringBuilder oPs = new StringBuilder();
			oPs.Append("%!PS-Adobe-3.0\n%%Creator: Word stand-in\n%%Pages: " + pPages.Count + "\n%%EndComments\n");
			int iCount = 0;
			foreach (WordPage oPage in pPages)
			{
				PageSetup oSetup = m_aSetups[oPage.Sections[0] - 1];
				double dWidth = oSetup.PageWidth, dHeight = oSetup.PageHeight;
				double dPaperWidth = pZoomWidth > 0 ? pZoomWidth : dWidth;
				double dPaperHeight = pZoomHeight > 0 ? pZoomHeight : dHeight;
				double dScale = Math.Min(dPaperWidth / dWidth, dPaperHeight / dHeight);
				iCount++;
				oPs.Append(Ps("%%Page: {0} {0}\n<< /PageSize [{1} {2}] >> setpagedevice\ngsave {3} {4} translate {5} {5} scale\n/Courier findfont 10 scalefont setfont\n",
					iCount, dPaperWidth, dPaperHeight, (dPaperWidth - dWidth * dScale) / 2, (dPaperHeight - dHeight * dScale) / 2, dScale));
				foreach (WordItem oItem in m_aItems)
				{
					if (oItem.Page != oPage.Number || oItem.IsBreak)
						continue;
					PageSetup oItemSetup = m_aSetups[oItem.Section - 1];
					string sText = oItem.Text.TrimEnd('\r').Replace('\t', ' ');
					sText = Regex.Replace(sText, @"[^\x20-\x7e]", "?").Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)");
					oPs.Append(Ps("{0} {1} moveto ({2}) show\n", oItemSetup.LeftMargin, dHeight - oItemSetup.TopMargin - 12 * oItem.Line - 10, sText));
				}
				oPs.Append("grestore showpage\n");
			}
			oPs.Append("%%EOF\n");
			File.WriteAllText(pPath, oPs.ToString(), Encoding.ASCII);
		}

		private static string Ps(string pFormat, params object[] pArgs)
		{
			return string.Format(CultureInfo.InvariantCulture, pFormat, pArgs);
		}

		#endregion
	}

	public class Document : _Document
	{
		internal Document(Application pApp, string pFullName, string pName) : base(pApp, pFullName, pName)
		{
		}
	}

	public class Window
	{
		internal Range m_oSelection;
		private View m_oView = new View();
		public Selection Selection { get { return new Selection(m_oSelection); } }
		public View View { get { return m_oView; } }
	}

	public class View
	{
		public View() { Type = WdViewType.wdPrintView; RevisionsBalloonWidth = 25; }
		public WdViewType Type { get; set; }
		public float RevisionsBalloonWidth { get; set; }
		public WdRevisionsBalloonWidthType RevisionsBalloonWidthType { get; set; }
	}

	/// <summary>
	/// The document's property collections, read by reflection: Count, and Item by 1-based index or by WdBuiltInProperty.
	/// </summary>
	public class DocumentProperties
	{
		private List<DocumentProperty> m_aList = new List<DocumentProperty>();

		internal void Add(string pName, object pValue, WdBuiltInProperty pId = 0)
		{
			m_aList.Add(new DocumentProperty(pName, pValue, pId));
		}

		public int Count { get { return m_aList.Count; } }

		public DocumentProperty this[object Index]
		{
			get
			{
				if (Index is WdBuiltInProperty)
					return m_aList.Find(p => p.m_eId == (WdBuiltInProperty) Index);
				return m_aList[Convert.ToInt32(Index) - 1];
			}
		}
	}

	public class DocumentProperty
	{
		internal WdBuiltInProperty m_eId;
		private object m_oValue;
		internal DocumentProperty(string pName, object pValue, WdBuiltInProperty pId) { Name = pName; m_oValue = pValue; m_eId = pId; }
		public string Name { get; private set; }
		public object Value { get { return m_oValue is Func<object> ? ((Func<object>) m_oValue)() : m_oValue; } }
	}

	#endregion

	#region Ranges and their parts

	public class Range
	{
		internal _Document m_oDoc;
		internal string m_sCode;
		private int m_iStart;
		private int m_iEnd;

		internal Range(_Document pDoc, int pStart, int pEnd)
		{
			m_oDoc = pDoc;
			Start = pStart;
			End = pEnd;
		}

		public int Start
		{
			get { return m_iStart; }
			set { m_iStart = Math.Max(0, Math.Min(value, m_oDoc.m_sText.Length)); }
		}

		public int End
		{
			get { return m_iEnd; }
			set { m_iEnd = Math.Max(m_iStart, Math.Min(value, m_oDoc.m_sText.Length)); }
		}

		public string Text { get { return m_sCode ?? m_oDoc.m_sText.Substring(Start, End - Start); } }
		public Font Font { get { return new Font(); } }
		public PageSetup PageSetup { get { return m_oDoc.m_aSetups[m_oDoc.ItemAt(Start).Section - 1]; } }
		public Hyperlinks Hyperlinks { get { return new Hyperlinks(m_oDoc, Start, End); } }
		public Items<InlineShape> InlineShapes { get { return new Items<InlineShape>(); } }

		public Items<Range> Characters
		{
			get
			{
				Items<Range> oChars = new Items<Range>();
				for (int i = Start; i < End; i++)
					oChars.m_aList.Add(new Range(m_oDoc, i, i + 1));
				return oChars;
			}
		}

		public Items<Paragraph> Paragraphs
		{
			get
			{
				Items<Paragraph> oParagraphs = new Items<Paragraph>();
				foreach (WordItem oItem in m_oDoc.m_aItems)
				{
					if (!oItem.IsBreak && oItem.End > Start && (oItem.Start < End || oItem.Start == Start))
						oParagraphs.m_aList.Add(new Paragraph(new Range(m_oDoc, oItem.Start, oItem.End), oItem.Style));
				}
				return oParagraphs;
			}
		}

		public Items<Field> Fields
		{
			get
			{
				Items<Field> oFields = new Items<Field>();
				foreach (WordSpan oSpan in m_oDoc.m_aFields)
				{
					if (oSpan.Start >= Start && oSpan.Start + oSpan.Length <= End)
						oFields.m_aList.Add(new Field(new Range(m_oDoc, oSpan.Start, oSpan.Start + oSpan.Length) { m_sCode = " PAGEREF " + oSpan.Name + " \\h " }));
				}
				return oFields;
			}
		}

		public void Collapse(ref object Direction)
		{
			if (Direction is WdCollapseDirection && (WdCollapseDirection) Direction == WdCollapseDirection.wdCollapseEnd)
				Start = End;
			else
				End = Start;
		}

		public void Select()
		{
			m_oDoc.ActiveWindow.m_oSelection = new Range(m_oDoc, Start, End);
			m_oDoc.m_oApp.m_oSelection = m_oDoc.ActiveWindow.m_oSelection;
		}

		public object get_Information(WdInformation Type)
		{
			return m_oDoc.Information(Start, End, Type);
		}
	}

	public class Selection
	{
		private Range m_oRange;
		internal Selection(Range pRange) { m_oRange = pRange; }
		public Range Range { get { return new Range(m_oRange.m_oDoc, m_oRange.Start, m_oRange.End); } }
		public object get_Information(WdInformation Type) { return m_oRange.get_Information(Type); }
	}

	public class Font
	{
		public float Size { get { return 10; } }
	}

	/// <summary>
	/// A collection as Word's are: indexed from 1 and enumerable with foreach.
	/// </summary>
	public class Items<T> : IEnumerable<T>
	{
		internal List<T> m_aList = new List<T>();
		public int Count { get { return m_aList.Count; } }
		public T this[int Index] { get { return m_aList[Index - 1]; } }
		public IEnumerator<T> GetEnumerator() { return m_aList.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_aList.GetEnumerator(); }
	}

	public class Sections : Items<Section>
	{
		public Section First { get { return this[1]; } }
	}

	public class Section
	{
		private _Document m_oDoc;
		internal Section(_Document pDoc, int pIndex) { m_oDoc = pDoc; Index = pIndex; }
		public int Index { get; private set; }
		public Application Application { get { return m_oDoc.m_oApp; } }
		public PageSetup PageSetup { get { return m_oDoc.m_aSetups[Index - 1]; } }

		public Range Range
		{
			get
			{
				List<WordItem> aItems = m_oDoc.m_aItems.FindAll(i => i.Section == Index);
				return new Range(m_oDoc, aItems[0].Start, aItems[aItems.Count - 1].End);
			}
		}
	}

	public class Paragraph
	{
		internal Paragraph(Range pRange, string pStyle) { Range = pRange; Style = new Style(pStyle); }
		public Range Range { get; private set; }
		public object Style { get; private set; }
	}

	public class Style
	{
		internal Style(string pName) { NameLocal = pName; }
		public string NameLocal { get; private set; }
	}

	public class Field
	{
		internal Field(Range pCode) { Code = pCode; }
		public WdFieldType Type { get { return WdFieldType.wdFieldPageRef; } }
		public Range Code { get; private set; }
	}

	public class TableOfContents
	{
		internal TableOfContents(Range pRange) { Range = pRange; }
		public Range Range { get; private set; }
	}

	/// <summary>
	/// The document's bookmarks; a name that begins with "_" is hidden unless ShowHidden is true.
	/// </summary>
	public class Bookmarks : Items<Bookmark>
	{
		private _Document m_oDoc;

		internal Bookmarks(_Document pDoc)
		{
			m_oDoc = pDoc;
			foreach (WordSpan oSpan in pDoc.m_aBookmarks)
			{
				if (pDoc.m_bShowHidden || !oSpan.Name.StartsWith("_"))
					m_aList.Add(new Bookmark(oSpan.Name, new Range(pDoc, oSpan.Start, oSpan.Start + oSpan.Length)));
			}
		}

		public bool ShowHidden
		{
			get { return m_oDoc.m_bShowHidden; }
			set { m_oDoc.m_bShowHidden = value; }
		}
	}

	public class Bookmark
	{
		internal Bookmark(string pName, Range pRange) { Name = pName; Range = pRange; }
		public string Name { get; private set; }
		public Range Range { get; private set; }
	}

	public class Hyperlinks : Items<Hyperlink>
	{
		internal Hyperlinks(_Document pDoc, int pStart, int pEnd)
		{
			foreach (WordSpan oSpan in pDoc.m_aLinks)
			{
				if (oSpan.Start >= pStart && oSpan.Start + oSpan.Length <= pEnd)
					m_aList.Add(new Hyperlink(oSpan, new Range(pDoc, oSpan.Start, oSpan.Start + oSpan.Length)));
			}
		}
	}

	public class Hyperlink
	{
		internal Hyperlink(WordSpan pSpan, Range pRange) { Address = pSpan.Address; SubAddress = pSpan.SubAddress; Range = pRange; }
		public string Address { get; private set; }
		public string SubAddress { get; private set; }
		public Range Range { get; private set; }
		public Microsoft.Office.Core.MsoHyperlinkType Type { get { return Microsoft.Office.Core.MsoHyperlinkType.msoHyperlinkRange; } }
		public Shape Shape { get { return null; } }
	}

	/// <summary>
	/// Shapes: the document file holds none, so the collections stay empty.
	/// </summary>
	public class Shapes : Items<Shape>
	{
		public ShapeRange Range(ref object Index) { throw new ArgumentException("No shape " + Index); }
	}

	public class Shape
	{
		public string Name { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public TextFrame TextFrame { get; set; }
	}

	public class TextFrame
	{
		public Range TextRange { get; set; }
	}

	public class ShapeRange
	{
		public float Left { get; set; }
		public float Top { get; set; }
	}

	public class InlineShape
	{
		public float Width { get; set; }
		public float Height { get; set; }
	}

	#endregion

	#region Page setup

	/// <summary>
	/// A section's page setup; every change lays the document out again. The orientation and the paper
	/// size follow the page's width and height: a size set by hand that is no paper's is wdPaperCustom.
	/// </summary>
	public class PageSetup
	{
		private _Document m_oDoc;
		private float m_fWidth, m_fHeight, m_fTop, m_fBottom, m_fLeft, m_fRight;
		private WdSectionStart m_eStart;

		internal PageSetup(_Document pDoc) { m_oDoc = pDoc; }

		public float PageWidth { get { return m_fWidth; } set { m_fWidth = value; m_oDoc.Layout(); } }
		public float PageHeight { get { return m_fHeight; } set { m_fHeight = value; m_oDoc.Layout(); } }
		public float TopMargin { get { return m_fTop; } set { m_fTop = value; m_oDoc.Layout(); } }
		public float BottomMargin { get { return m_fBottom; } set { m_fBottom = value; m_oDoc.Layout(); } }
		public float LeftMargin { get { return m_fLeft; } set { m_fLeft = value; m_oDoc.Layout(); } }
		public float RightMargin { get { return m_fRight; } set { m_fRight = value; m_oDoc.Layout(); } }
		public float Gutter { get; set; }
		public WdGutterStyle GutterPos { get; set; }
		public WdSectionStart SectionStart { get { return m_eStart; } set { m_eStart = value; m_oDoc.Layout(); } }

		public WdOrientation Orientation
		{
			get { return m_fWidth > m_fHeight ? WdOrientation.wdOrientLandscape : WdOrientation.wdOrientPortrait; }
			set
			{
				if (value != Orientation)
					SetSize(m_fHeight, m_fWidth);
			}
		}

		public WdPaperSize PaperSize
		{
			get
			{
				float fShort = Math.Min(m_fWidth, m_fHeight), fLong = Math.Max(m_fWidth, m_fHeight);
				if (Math.Abs(fShort - 612) < 1 && Math.Abs(fLong - 792) < 1)
					return WdPaperSize.wdPaperLetter;
				if (Math.Abs(fShort - 595.3f) < 1 && Math.Abs(fLong - 841.9f) < 1)
					return WdPaperSize.wdPaperA4;
				return WdPaperSize.wdPaperCustom;
			}
			set
			{
				if (value == WdPaperSize.wdPaperCustom)
					return;
				bool bLandscape = Orientation == WdOrientation.wdOrientLandscape;
				float fShort = value == WdPaperSize.wdPaperA4 ? 595.3f : 612, fLong = value == WdPaperSize.wdPaperA4 ? 841.9f : 792;
				SetSize(bLandscape ? fLong : fShort, bLandscape ? fShort : fLong);
			}
		}

		private void SetSize(float pWidth, float pHeight)
		{
			m_fWidth = pWidth;
			m_fHeight = pHeight;
			m_oDoc.Layout();
		}
	}

	#endregion
}
