/*
 * Reopens sections.xml in the Word instance shared by the Host fixture, builds a PageHandler over
 * it and checks how page names, plot ranges, range expansion and the current sheet follow the
 * section breaks.
 */
using System.Collections;
using Xunit;

[Collection("Host")]
public class PageTests
{
	private readonly Host m_oHost;

	public PageTests(Host pHost)
	{
		m_oHost = pHost;
	}

	/// <summary>
	/// Closes every document first, as the fixture's Word is shared by the whole collection and
	/// Open hands back whatever document is active.
	/// </summary>
	private PageHandler Pages(out WordNativeDoc pDoc)
	{
		m_oHost.CloseAll();
		pDoc = m_oHost.Open("sections.xml");
		PageHandler oPages = new PageHandler(pDoc);
		oPages.BuildSections();
		return oPages;
	}

	[Fact]
	public void PageNamesFollowTheSections()
	{
		WordNativeDoc oDoc;
		PageHandler oPages = Pages(out oDoc);
		// section 2 is continuous (it shares page 2), section 3 starts on an odd page (blank page 4 before it),
		// section 4 restarts its numbering
		string[] aNames = oPages.GetPageNames();
		Assert.Equal(new[] { "Page 1 Sec 1", "Page 2 Sec 1", "Page 3 Sec 2", "Page 5 Sec 3", "Page 1 Sec 4" }, aNames);
		// Six sheets against five names: blank page 4 is a sheet with no name of its own.
		Assert.Equal(6, oDoc.SheetCount);

		// Ranges are keyed by section number; section 3's range starts at the blank page yet
		// counts one page.
		Hashtable htRanges = oPages.SetPagesToPlot(aNames);
		Assert.Equal("p1s1-p2s1", htRanges[1].ToString());
		Assert.Equal("p3s2-p3s2", htRanges[2].ToString());
		Assert.Equal("p4s2-p5s3", htRanges[3].ToString());
		Assert.Equal(new[] { "Page 4 Sec 2", "Page 5 Sec 3" }, ((PageRangeResult) htRanges[3]).PageNames.ToArray());
		Assert.Equal(1, ((PageRangeResult) htRanges[3]).PageCount);
		Assert.Equal("p1s4-p1s4", htRanges[4].ToString());
	}

	[Fact]
	public void ExpandRangeReadsPagesSectionsAndAbsolutePages()
	{
		WordNativeDoc oDoc;
		PageHandler oPages = Pages(out oDoc);
		Assert.Equal(new[] { "Page 1 Sec 1", "Page 2 Sec 1", "Page 2 Sec 2", "Page 1 Sec 4" }, oPages.ExpandRange("1-2", false));
		Assert.Equal(new[] { "Page 5 Sec 3" }, oPages.ExpandRange("p5s3", false));
		Assert.Equal(new[] { "Page 2 Sec 1", "Page 5 Sec 3", "Page 2 Sec 2", "Page 3 Sec 2" }, oPages.ExpandRange("p2s1-p5s3", false));
		Assert.Equal(new[] { "Page 3 Sec 2", "Page 5 Sec 3", "Page 1 Sec 4" }, oPages.ExpandRange("3-5, 6", true));
		// Text that is not a range gives null, not an empty array.
		Assert.Null(oPages.ExpandRange("x-", false));
	}

	[Fact]
	public void CurrentSheetNameIsThePageOfTheSelection()
	{
		WordNativeDoc oDoc;
		Pages(out oDoc);
		Assert.Equal("Page 1 Sec 1", oDoc.CurrentSheetName);
		oDoc.WordDocument.Paragraphs[16].Range.Select();
		Assert.Equal("Page 5 Sec 3", oDoc.CurrentSheetName);
		oDoc.WordDocument.Paragraphs[17].Range.Select();
		Assert.Equal("Page 1 Sec 4", oDoc.CurrentSheetName);
	}
}
