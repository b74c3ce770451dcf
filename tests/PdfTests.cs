using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Mirilix.SDK;
using Mirilix.Utilities.GUI;
using Xunit;

/// <summary>
/// The jobs behind the licence check: each test calls what the code behind PushbuttonPub.ShowRegister calls.
/// </summary>
[Collection("Host")]
public class PdfTests : HostTest
{
	public PdfTests(Host pHost) : base(pHost)
	{
	}

	private AConversionSettings Settings { get { return m_oHost.Plugin.GlobalConversionSettings; } }

	/// <summary>
	/// The page sizes, as "WxH", and the objects of the PDF as text.
	/// </summary>
	internal static string[] Pages(string pPdf, out string pText)
	{
		// ISO-8859-1 maps each byte to one char, so binary streams survive and the PDF syntax can
		// be matched by regex.
		pText = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pPdf));
		// pdfinfo must be on the PATH. With -f 1 -l 99 it prints one size line per page, so pages
		// after 99 are not listed.
		ProcessStartInfo oStart = new ProcessStartInfo("pdfinfo", "-f 1 -l 99 \"" + pPdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
		using (Process oInfo = Process.Start(oStart))
		{
			MatchCollection aSizes = Regex.Matches(oInfo.StandardOutput.ReadToEnd(), @"size:\s+([\d.]+) x ([\d.]+) pts");
			string[] aPages = new string[aSizes.Count];
			for (int i = 0; i < aPages.Length; i++)
				aPages[i] = aSizes[i].Groups[1].Value + "x" + aSizes[i].Groups[2].Value;
			return aPages;
		}
	}

	/// <summary>
	/// The host's batch conversion of all pages of pDoc into pPdf.
	/// </summary>
	internal static string[] Plot(WordNativeDoc pDoc, string pPdf, XmlTextWriter pXw, out string pText)
	{
		AConversionSettings oSettings = pDoc.OwnerPlugin.GlobalConversionSettings;
		string[] aNames = (string[]) pDoc.FilterSheets("All Pages").ToArray(typeof(string));
		PubDoc oPub = new PubDoc();
		Assert.Equal(AddToPubDocResultEnu.Success, pDoc.PlotLayoutToPubDoc(oPub, aNames, oSettings.GetJobOptsCopy(), true, false, pXw, pPdf));
		Assert.Equal(pbSaveAsResultEnu.Success, oPub.SaveAs(IntPtr.Zero, pDoc.OwnerPlugin.ProductCodes, pPdf, oSettings.AppName));
		return Pages(pPdf, out pText);
	}

	/// <summary>
	/// The Convert button's plotting of pNames into a PDF, through the progress form.
	/// </summary>
	private string[] Convert(string[] pNames, out string pText)
	{
		WordPlugin oPlugin = m_oHost.Plugin;
		PubDoc oPub = new PubDoc();
		// GetField returns null for a missing name, so renaming these private fields makes
		// SetValue throw here.
		typeof(WordPlugin).GetField("m_oDocument", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oPlugin, oPub);
		typeof(WordPlugin).GetField("m_oOpts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oPlugin, Settings.GetJobOptsCopy());
		typeof(WordPlugin).GetField("m_sFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oPlugin, m_sPdf);
		FormProgress oProgress = FormProgress.ProgressShow(new WinWrapper(IntPtr.Zero), new WaitCallback(oPlugin.ProcessPlotSheets), "Converting");
		Assert.Equal(0, oProgress.Result);
		// The names are compared after the run, so they are the pages that were actually plotted.
		Assert.Equal(pNames, oPlugin.GetPlotLayoutList(oPlugin.GetActiveDoc()));
		Assert.Equal(pbSaveAsResultEnu.Success, oPub.SaveAs(IntPtr.Zero, oPlugin.ProductCodes, m_sPdf, Settings.AppName));
		return Pages(m_sPdf, out pText);
	}

	[Fact]
	public void BatchConversionMakesThePdfOfAllPages()
	{
		WordNativeDoc oDoc = new WordNativeDoc(m_oHost.Plugin);
		object oWord = m_oHost.Word;
		Assert.True(oDoc.OpenDoc(ref oWord, Host.Data("report.xml")));
		ArrayList aNames = oDoc.FilterSheets("All Pages");
		StringWriter oXml = new StringWriter();
		XmlTextWriter oXw = new XmlTextWriter(oXml);
		oXw.WriteStartElement("Drawings");
		string sText;

		// a section whose page setup can't be read fails the job instead of leaving its pages out
		Directory.CreateDirectory(Path.GetDirectoryName(Host.GlobalsFile));
		// The globals file is made unreadable and then deleted straight after, so the plot below
		// is not affected.
		File.WriteAllText(Host.GlobalsFile, "<damaged");
		Assert.Equal(AddToPubDocResultEnu.PageSetupFails, oDoc.PlotLayoutToPubDoc(new PubDoc(), (string[]) aNames.ToArray(typeof(string)), m_oHost.Plugin.GlobalConversionSettings.GetJobOptsCopy(), true, false, null, m_sPdf));
		File.Delete(Host.GlobalsFile);

		string[] aPages = Plot(oDoc, m_sPdf, oXw, out sText);
		oXw.WriteEndElement();
		Assert.True(oDoc.CloseDoc(false));
		m_oHost.Plugin.QuitApp();
		// Both the document close and the quit are needed before Word reports no documents.
		Assert.Equal(0, m_oHost.Word.Documents.Count);

		// pages in order at their sizes: the blank page 4 comes before the odd-page landscape section
		Assert.Equal(new[] { "612x792", "612x792", "612x792", "612x792", "792x612" }, aPages);
		Assert.Equal(new[] { "Page 1 Sec 1", "Page 2 Sec 1", "Page 3 Sec 1", "Page 1 Sec 2" }, aNames.ToArray());
		// There are five drawings, one per PDF page, although only four names are given. The blank
		// page 4 gets its own drawing.
		Assert.Equal(5, Regex.Matches(oXml.ToString(), "<DrawingInfo>").Count);
		// Spaces in the sheet name are written as '+'. The size in inches is 612 / 72 = 8.5 and
		// 792 / 72 = 11.
		Assert.Contains("<SheetName>Page+4+Sec+1</SheetName><SheetView /><Width>8.5</Width><Height>11.0</Height>", oXml.ToString());

		// the outline from the table of contents, nested by /Count
		Assert.Matches(@"/Title\(Introduction 2\)\s*/Dest \[9 0 R [^\]]*\]\s*/Count 1 ", sText);
		Assert.Matches(@"/Title\(Background 3\)\s*/Dest \[13 0 R", sText);
		Assert.Matches(@"/Title\(Results 1\)\s*/Dest \[20 0 R", sText);
		// Object numbers depend on the order in which objects are written. Any change in that
		// order breaks these matches.
		Assert.Contains("/Kids [\n4 0 R\n9 0 R\n13 0 R\n17 0 R\n20 0 R\n]", sText);

		// a link to an address and one to a bookmark, each over its text on page 2
		Assert.Matches(@"/Annots\[(\d+) 0 R\s+(\d+) 0 R\]/Contents 10 0 R", sText);
		// PageSetupTests scales this same rectangle.
		Assert.Matches(@"/Rect \[114 708 156 698\]\s*/Border \[0 0 0\]\s*/A<</S/URI\s*/URI\(http://example.com/\)>>", sText);
		Assert.Matches(@"/Rect \[186 708 246 698\]\s*/Border \[0 0 0\]\s*/Dest \[20 0 R", sText);

		// the properties, the number of pages among them
		Assert.Matches(@"/Creator\(Pushbutton PDF [\d.]+\)\s*/Title\(Quarterly report\)\s*/Author\(R. Lane\)\s*/Client\(Acme\)\s*/Number#20of#20Pages\(5\)", sText);
	}

	[Fact]
	public void ConvertButtonPlotsTheChosenPages()
	{
		WordNativeDoc oDoc = m_oHost.Open("report.xml");
		string sText = null;
		// File properties are off, so /Client must not appear.
		Settings.SetString("TransferFileProperties", "0");

		Settings.SetString("WhatToPlot", "0");
		oDoc.WordDocument.Paragraphs[5].Range.Select();
		string[] aPages = null;
		// fewer pages than all: no bookmarks, and a warning that says so
		Assert.Equal("Pushbutton PDF", Host.Answer(() => aPages = Convert(new[] { "Page 2 Sec 1" }, out sText)));
		Assert.Equal(new[] { "612x792" }, aPages);
		Assert.DoesNotContain("/Outlines", sText);
		Assert.DoesNotContain("/Client", sText);
		Assert.Contains("/URI(http://example.com/)", sText);

		Settings.SetString("WhatToPlot", "2");
		Settings.SetString("PlotPages", "3, p1s2");
		// The calls below are not wrapped in Answer, so a warning box would wait with nothing to
		// close it.
		WordConversionSettings.WriteRegistryValue("ProcessBookmarksWarning", "0");
		// Two names give three pages because the blank page goes with Page 1 Sec 2.
		Assert.Equal(new[] { "612x792", "612x792", "792x612" }, Convert(new[] { "Page 3 Sec 1", "Page 1 Sec 2" }, out sText));

		Settings.SetString("UseAbsolutePages", "1");
		Settings.SetString("PlotPages", "5");
		// Absolute page 5 is Page 1 Sec 2, and it is plotted together with the blank page before
		// it.
		Assert.Equal(new[] { "612x792", "792x612" }, Convert(new[] { "Page 1 Sec 2" }, out sText));

		Settings.SetString("WhatToPlot", "1");
		Settings.SetString("BookmarksType", "Headings");
		Settings.SetString("BookmarksHeading", "0");
		Assert.Equal(5, Convert(new[] { "Page 1 Sec 1", "Page 2 Sec 1", "Page 3 Sec 1", "Page 1 Sec 2" }, out sText).Length);
		Assert.Matches(@"/Outlines /Count 2 ", sText);
		Assert.Matches(@"/Title\(Introduction\)\s*/Dest \[9 0 R", sText);
		Assert.Matches(@"/Title\(Results\)\s*/Dest \[20 0 R", sText);
	}
}
