using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Mirilix.SDK;
using Xunit;

/// <summary>
/// Page setups as the host's page setup dialog applies them, and their use behind the licence check.
/// </summary>
[Collection("Host")]
public class PageSetupTests : HostTest
{
	public PageSetupTests(Host pHost) : base(pHost)
	{
	}

	/// <summary>
	/// What the page setup dialog sets for an 11 x 17 in paper, portrait.
	/// </summary>
	private static void Tabloid(WordPageSetup pSetup, string pUsePageSetup, string pScaleType)
	{
		pSetup.Set("UsePageSetup", pUsePageSetup);
		// Sizes are in points, 72 to the inch: 11 in × 72 = 792 and 17 in × 72 = 1224. The margins
		// are 0.5 in = 36 and 0.75 in = 54.
		pSetup.Set("PaperWidth", "792");
		pSetup.Set("PaperHeight", "1224");
		pSetup.Set("PageOrientation", "0");
		pSetup.Set("PlotSizeType", "1");
		pSetup.Set("PaperScaleType", pScaleType);
		pSetup.Set("PaperMarginTop", "36");
		pSetup.Set("PaperMarginLeft", "54");
	}

	private static void AssertOwnPageSetup(WordNativeDoc pDoc)
	{
		PageSetup oFirst = pDoc.WordDocument.Sections[1].PageSetup;
		PageSetup oSecond = pDoc.WordDocument.Sections[2].PageSetup;
		// Section 1 stays Letter, 612 x 792, with a 1 in (72) top margin and a 1.25 in (90) left
		// margin. Section 2 stays landscape. This shows the document's own setup is back after
		// plotting.
		Assert.Equal(new float[] { 612, 792, 72, 90 }, new[] { oFirst.PageWidth, oFirst.PageHeight, oFirst.TopMargin, oFirst.LeftMargin });
		Assert.Equal(new float[] { 792, 612 }, new[] { oSecond.PageWidth, oSecond.PageHeight });
	}

	[Fact]
	public void CustomPageSetupKeptWithTheDocumentSizesThePdf()
	{
		WordNativeDoc oDoc = m_oHost.Open("report.xml");
		PageSetup oSecond = oDoc.WordDocument.Sections[2].PageSetup;
		// This is a property the page setup does not set. It is checked at the end to show the
		// restore keeps it.
		oSecond.GutterPos = WdGutterStyle.wdGutterPosTop;
		Tabloid((WordPageSetup) oDoc.PageSetup, "1", "0");
		Assert.True(oDoc.PageSetup.Apply(oDoc));

		WordPageSetup oNext = new WordPageSetup();
		Assert.True(oNext.Initialize(oDoc));
		Assert.Equal(pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM, oNext.PageSetupType);
		Assert.Equal(1224, oNext.GetDouble("PaperHeight"));

		// scaled into the paper, centred (the blank page printed with the landscape section): the link moves with the page
		string sText;
		// The last two PDF pages are landscape and get the paper turned, 1224 x 792.
		Assert.Equal(new[] { "792x1224", "792x1224", "792x1224", "1224x792", "1224x792" }, PdfTests.Plot(oDoc, m_sPdf, null, out sText));
		Match oRect = Regex.Match(sText, @"/Rect \[([\d.]+) ([\d.]+) [\d.]+ [\d.]+\]\s*/Border \[0 0 0\]\s*/A<</S/URI");
		// Letter width is scaled to Tabloid width: 792 / 612 ≈ 1.294. The link at x = 114 moves to
		// ≈ 147.5. The link at y = 708 moves to 708 × 1.294 + (1224 − 1024.9) / 2 ≈ 1015.8.
		// Precision 0 compares after rounding to whole points.
		double dScale = 792.0 / 612;
		Assert.Equal(114 * dScale, double.Parse(oRect.Groups[1].Value), 0);
		Assert.Equal(708 * dScale + (1224 - 792 * dScale) / 2, double.Parse(oRect.Groups[2].Value), 0);
		AssertOwnPageSetup(oDoc);
		Assert.Equal(WdGutterStyle.wdGutterPosTop, oSecond.GutterPos);

		// Word's own page set to the paper (the blank page keeps the size of its section, put back by then)
		oDoc.PageSetup.Set("PaperScaleType", "1");
		Assert.True(oDoc.PageSetup.Apply(oDoc));
		Assert.Equal(new[] { "792x1224", "792x1224", "792x1224", "612x792", "792x1224" }, PdfTests.Plot(oDoc, m_sPdf, null, out sText));
		AssertOwnPageSetup(oDoc);

		// a Letter paper: the Legal section is scaled into it though the first section is already Letter
		oSecond.PageWidth = 1008;
		oDoc.PageSetup.Set("PaperWidth", "612");
		oDoc.PageSetup.Set("PaperHeight", "792");
		oDoc.PageSetup.Set("PaperScaleType", "0");
		Assert.True(oDoc.PageSetup.Apply(oDoc));
		// Index 4 is the page of the Legal section.
		Assert.Equal("792x612", PdfTests.Plot(oDoc, m_sPdf, null, out sText)[4]);
	}

	[Fact]
	public void GlobalPageSetupIsSavedFoundAgainAndUsed()
	{
		WordNativeDoc oDoc = m_oHost.Open("report.xml");
		Assert.True(oDoc.PageSetup.InitalizeGlobal(oDoc, "Global"));
		Assert.Equal(612, oDoc.PageSetup.GetDouble("PaperWidth"));
		// The constructor deleted the globals file, so no setup named Tabloid can exist yet.
		Assert.False(oDoc.PageSetup.InitalizeGlobal(oDoc, "Tabloid"));

		Tabloid((WordPageSetup) oDoc.PageSetup, "2", "0");
		oDoc.PageSetup.Set("GlobalPageSetupSelected", "Tabloid");
		Assert.True(oDoc.PageSetup.Apply(oDoc));
		Assert.Contains("Tabloid", File.ReadAllText(Host.GlobalsFile));

		// The document is reopened so the setup has to be found again in the globals file, not in
		// memory.
		m_oHost.CloseAll();
		oDoc = m_oHost.Open("report.xml");
		Assert.True(oDoc.PageSetup.InitalizeGlobal(oDoc, "Tabloid"));
		Assert.True(oDoc.PageSetup.Apply(oDoc));
		WordPageSetup oNext = new WordPageSetup();
		Assert.True(oNext.Initialize(oDoc));
		Assert.Equal(pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL, oNext.PageSetupType);
		Assert.Equal(1224, oNext.GetDouble("PaperHeight"));
		string sText;
		Assert.Equal("792x1224", PdfTests.Plot(oDoc, m_sPdf, null, out sText)[0]);
		AssertOwnPageSetup(oDoc);
	}

	[Fact]
	public void OriginalPageSetupMatchesMediaAndTranslatesPoints()
	{
		WordNativeDoc oLetter = m_oHost.Open("report.xml");
		Assert.Equal(1, ((WordPageSetup) oLetter.PageSetup).FindMatchingMedia(oLetter));
		double dX, dY;
		Assert.True(oLetter.TranslateCoordinates(1, 1, out dX, out dY));
		Assert.Equal(new[] { 162.0, 648.0 }, new[] { dX, dY });

		WordNativeDoc oSmall = m_oHost.Open("sections.xml");
		Assert.Equal(-1, ((WordPageSetup) oSmall.PageSetup).FindMatchingMedia(oSmall));
	}
}
