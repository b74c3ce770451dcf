using System.Collections;
using System.Text;

/// <summary>
/// An object to encapsulate the page names to plot in a section of a word file
/// </summary>
class PageRangeResult
{
	private string _Name;					//The name of the page name range
	private int _Count;						//The number of pages in the page range
	private double _PageWidth;				//The width of the physical page
	private double _PageHeight;				//The height of the physical page
    private ArrayList _PageNames;			//All page names in this range

	/// <summary>
	/// Default constructor for a PageRangeResult object
	/// </summary>
	/// <param name="pRangeString">The selected page name range as a string</param>
	/// <param name="pPageCount">The number of pages in the page name range</param>
	///<param name="pPageNames">All page names in this range</param>
	public PageRangeResult(string pRangeString, int pPageCount, ArrayList pPageNames)
	{
		_Name = pRangeString;
		_Count = pPageCount;
		// Default page size until the PageWidth and PageHeight setters change it.
		_PageWidth = 612.0;
		_PageHeight = 792.0;
		// The caller's list is stored, not copied, so later changes to it show through PageNames.
		_PageNames = pPageNames;

	}

	/// <summary>
	/// Gets the number of pages of this object
	/// </summary>
	public int PageCount
	{
		get { return _Count; }
	}

	/// <summary>
	/// Converts the page ranges to a string
	/// </summary>
	/// <returns>The page range, as a string</returns>
	public override string ToString()
	{
		return _Name;
	}

	/// <summary>
	/// Gets or sets the width of the page for this range
	/// </summary>
	public double PageWidth
	{
		get { return _PageWidth; }
		set { _PageWidth = value; }
	}

	/// <summary>
	/// Gets or sets the height of the page for this range
	/// </summary>
	public double PageHeight
	{
		get { return _PageHeight; }
		set { _PageHeight = value; }
	}

	/// <summary>
	/// Gets the names of the pages for this range
	/// </summary>
	public ArrayList PageNames
	{
		get { return _PageNames; }
	}
}

/// <summary>
/// A class to encapsulate a page in a word doc
/// </summary>
class PageEntry
{
	private ArrayList _Sections;			//All sections this page belongs to
	private int _PageNumber;				//The page number of this page
	private bool _PrintThis;				//Whether or not this page should be printed

    /// <summary>
    /// Default constructor for a word page
    /// </summary>
    /// <param name="pNumber">The page number for this page</param>
    public PageEntry(int pNumber)
	{
		_PageNumber = pNumber;
		_Sections = new ArrayList();
		_PrintThis = false;
    }

	/// <summary>
	/// Adds a section that this page belongs to
	/// </summary>
	/// <param name="pSection">The section to add</param>
	public void AddSection(SectionInfo pSection)
	{
		_Sections.Add(pSection);
	}

	/// <summary>
	/// Gets the number of the first section this page belongs to
	/// </summary>
	/// <returns>The section number, or -1 if the page belongs to no section</returns>
	public int GetFirstSectionNumber()
	{
		if (_Sections.Count > 0)
		{
			// The first section added wins, so a shared page reports the earlier section.
			return ((SectionInfo)_Sections[0]).Number;
		}
		return -1;
	}

	/// <summary>
	/// Gets the name of this page
	/// </summary>
	public string Describe
	{
		get
		{
			StringBuilder name = new StringBuilder();
			name.Append("Page ");
			name.Append(_PageNumber.ToString());
			name.Append(" Sec ");
			// Falls back to section 1 when the page has no section, unlike GetFirstSectionNumber,
			// which returns -1.
			int section = 1;
			if (_Sections.Count > 0)
			{
				section = ((SectionInfo)_Sections[0]).Number;
			}
			name.Append(section.ToString());
			return name.ToString();
		}
	}

    /// <summary>
    /// Whether this page is plotting or not
    /// </summary>
    public bool IsPlotted
    {
        get { return _PrintThis; }
        set { _PrintThis = value; }
    }

	/// <summary>
	/// Gets the page number of this page
	/// </summary>
	public int PageNumber
	{
		get { return _PageNumber; }
	}
}

/// <summary>
/// A class to encapsulate a section in a word doc
/// </summary>
class SectionInfo
{
	private ArrayList _Pages;				//All pages in this section
	private PageEntry _CurrentPage;			//The last page added to this section
	private int _Number;					//The number of this section
	private bool _RestartsNumbering;		//Whether the first page is shared with the previous section
	private Microsoft.Office.Interop.Word.WdSectionStart _StartType;	//How this section starts
	private int _PageOffset;				//The page number of the last page of the previous section

	/// <summary>
	/// Default constructor for a word section
	/// </summary>
	/// <param name="pIndex">The number of this section</param>
	public SectionInfo(int pIndex)
	{
		_Number = pIndex;
		_Pages = new ArrayList();
		_CurrentPage = null;
		_RestartsNumbering = false;
		_StartType = Microsoft.Office.Interop.Word.WdSectionStart.wdSectionNewPage; //Default is page
		_PageOffset = 0;
	}

	/// <summary>
	/// Adds a page to this section
	/// </summary>
	/// <param name="pPage">The page to add</param>
	public void AddPage(PageEntry pPage)
	{
		// Also registers this section on the page, so a page shared by two sections lists both in
		// the order they were added.
		_CurrentPage = pPage;
		pPage.AddSection(this);
		_Pages.Add(pPage);
	}

	/// <summary>
	/// Sets the pages with the page number pPageNum to plot
	/// </summary>
	/// <param name="pPageNum">The page number to plot</param>
	public void MarkPagePlotted(int pPageNum)
	{
		// Every page with this number is marked, not only the first match.
		foreach (PageEntry page in _Pages)
		{
			if (page.PageNumber == pPageNum)
			{
				page.IsPlotted = true;
			}
		}
	}

    /// <summary>
    /// Checks to see if this section contains a page number pNumber
    /// </summary>
    /// <param name="pNumber">Number to check</param>
    /// <returns>Whether or not this section contains pNumber</returns>
	public bool HasPage(int pNumber)
	{
		foreach (PageEntry page in _Pages)
		{
			if (page.PageNumber == pNumber)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Get the ranges of pages in this section that should plot
	/// </summary>
	/// <returns>The page range of this section, if any page should be plotting, null otherwise</returns>
	public PageRangeResult BuildRange()
	{
		ArrayList ranges = new ArrayList();
		ArrayList names = new ArrayList();
		int count = 0;
		int first = 0;
		// A shared first page belongs to the previous section, so it is skipped here and never
		// plotted twice.
		if (_RestartsNumbering)
		{
			first = 1;
		}
		int rangeStart = -1;
		int rangeEnd = -1;
		bool startsInPrevious = false;
		for (int i = first; i < _Pages.Count; i++)
		{
			PageEntry page = (PageEntry)_Pages[i];
			if (page.IsPlotted)
			{
				if (rangeStart == -1)
				{
					// Only the section's first counted page can reach back into the previous
					// section. Later ranges always start at their own page.
					if (i == first)
					{
						switch (_StartType)
						{
							case Microsoft.Office.Interop.Word.WdSectionStart.wdSectionEvenPage:
								// Even-start section after an even last page: the next page is
								// odd, so the range is widened back to page _PageOffset + 1 and
								// labelled with the previous section. Example: offset 4 gives a
								// range starting "p5s" followed by Number - 1.
								if (_PageOffset % 2 == 0)
								{
									rangeStart = _PageOffset + 1;
									startsInPrevious = true;
								}
								else
								{
									rangeStart = page.PageNumber;
									startsInPrevious = false;
								}
								break;
							case Microsoft.Office.Interop.Word.WdSectionStart.wdSectionOddPage:
								// Odd-start mirror of the even case. Example: offset 7 widens the
								// range back to page 8 in the previous section.
								if (_PageOffset % 2 == 1)
								{
									rangeStart = _PageOffset + 1;
									startsInPrevious = true;
								}
								else
								{
									rangeStart = page.PageNumber;
									startsInPrevious = false;
								}
								break;
							default:
								rangeStart = page.PageNumber;
								startsInPrevious = false;
								break;
						}
					}
					else
					{
						rangeStart = page.PageNumber;
						startsInPrevious = false;
					}
				}
				count++;
				names.Add("Page " + page.PageNumber.ToString() + " Sec " + _Number.ToString());
			}
			else if (rangeStart != -1)
			{
				// i - 1 is never below first here, because an open range was started at an earlier
				// index.
				PageEntry previousPage = (PageEntry)_Pages[i - 1];
				rangeEnd = previousPage.PageNumber;
				int startSection = _Number;
				if (startsInPrevious)
				{
					startSection = _Number - 1;
					// Only the first range can borrow a page, so inserting at 0 keeps the borrowed
					// page ahead of this section's own names. It is not added to count.
					names.Insert(0, "Page " + rangeStart.ToString() + " Sec " + startSection.ToString());
				}
				// Example: "p3s2-p5s2", or "p5s1-p8s2" when the range starts in the previous
				// section.
				string range = "p" + rangeStart.ToString() + "s" + startSection.ToString() + "-p" + rangeEnd.ToString() + "s" + _Number.ToString();
				ranges.Add(range);
				rangeStart = -1;
				startsInPrevious = false;
			}
		}
		// A range still open after the loop runs to the last page. CurrentPage is always the last
		// entry in _Pages because AddPage updates both.
		if (rangeStart != -1)
		{
			rangeEnd = this.CurrentPage.PageNumber;
			int startSection = _Number;
			if (startsInPrevious)
			{
				startSection = _Number - 1;
				names.Insert(0, "Page " + rangeStart.ToString() + " Sec " + startSection.ToString());
			}
			string range = "p" + rangeStart.ToString() + "s" + startSection.ToString() + "-p" + rangeEnd.ToString() + "s" + _Number.ToString();
			ranges.Add(range);
		}
		// Ranges are joined with commas, e.g. "p3s2-p4s2,p7s2-p9s2". Null means no page in this
		// section is plotted.
		if (ranges.Count > 0)
		{
			StringBuilder rangeString = new StringBuilder();
			for (int i = 0; i < ranges.Count; i++)
			{
				rangeString.Append((string)ranges[i]);
				if (i != ranges.Count - 1)
				{
					rangeString.Append(",");
				}
			}
			return new PageRangeResult(rangeString.ToString(), count, names);
		}
		return null;
	}

	/// <summary>
	/// Gets the number of this section
	/// </summary>
	public int Number
	{
		get { return _Number; }
	}

	/// <summary>
	/// Gets the last page added to this section
	/// </summary>
	public PageEntry CurrentPage
	{
		get { return _CurrentPage; }
	}

	/// <summary>
	/// Whether the first page of this section is shared with the previous section
	/// </summary>
	public bool RestartsNumbering
	{
		get { return _RestartsNumbering; }
		set { _RestartsNumbering = value; }
	}

	/// <summary>
	/// How this section starts
	/// </summary>
	public Microsoft.Office.Interop.Word.WdSectionStart StartType
	{
		get { return _StartType; }
		set { _StartType = value; }
	}

	/// <summary>
	/// The page number of the last page of the previous section
	/// </summary>
	public int PageOffset
	{
		get { return _PageOffset; }
		set { _PageOffset = value; }
	}
}
