using System;
using System.Collections;
using Microsoft.Office.Interop.Word;
using Mirilix.SDK;
using System.Windows.Forms;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Manages information about the page names in the word document 
/// </summary>
class PageHandler
{
	/// <summary>
	/// Builds one SectionInfo per Word section and one PageEntry per physical page. It then turns
	/// page ranges into names of the form "Page N Sec M", and those names into per-section plot
	/// ranges. Page numbers are as numbered in the document, so they can repeat across sections.
	/// </summary>
	private WordNativeDoc _Owner;		//The parent object
	private ArrayList _Sections;	//All the sections in the document
	/// <summary>
	/// Each physical page appears here once, even when two sections share it; the shared PageEntry
	/// is only added to the second section.
	/// </summary>
	private ArrayList _Pages;		//All the pages in the document

    /// <summary>
    /// Number of pages
    /// </summary>
    public int PageCount
    {
        get { return this._Pages.Count; }
    }

    /// <summary>
    /// Default constructor for a PageHandler object
    /// </summary>
    /// <param name="pNativeDoc">The document the PageHandler is reading</param>
    public PageHandler(WordNativeDoc pNativeDoc)
	{
		_Owner = pNativeDoc;
		_Sections = new ArrayList();
		_Pages = new ArrayList();
	}


	/// <summary>
	/// Gets the names of all the pages in the word file
	/// </summary>
	/// <returns>The page names</returns>
	public string[] GetPageNames()
	{
		ArrayList names = new ArrayList();
		// Indexes are zero-based; the list stays empty until BuildSections has run.
		for (int x=0;x <PageCount;x++)
		{
			names.Add(PageName(x));
		}

		return (string[])names.ToArray(typeof(string));

	}


	/// <summary>
	/// Given a string in the form 1,3-5,9-12, return all the page names in the given 
	/// range.
	/// </summary>
	/// <returns>An array of strings containing each page name in the range</returns>
	/// <param name="pRange">A string representing the range of pages. Example: 1,3-4</param>
    /// <param name="pSectional">If this is a sectional page request, in which case we need to convert the string from absolute to local</param>
	public string[] ExpandRange(string pRange, bool pSectional)
	{
		// Any exception, from a null or empty range or a part that is not a number, is logged and
		// makes the whole result null, never a partial list.
		try
		{
            // Sections and pages are rebuilt from Word on every call, so the result follows the
            // document's current layout.
            BuildSections();
			//First, get the document range that they are asking for.
			ArrayList names = new ArrayList();
            // Lower-casing lets "P2S3" match the "p" and "s" searched for below.
            string[] sections = (pRange.ToLower()).Split(new char[] { ',' });
            foreach (string section in sections)
			{
				// A part with two or more hyphens gives three or more pieces and adds nothing.
				string[] thisPart = section.Split(new char[]{'-'});
				//If there's only one string, they want only one page
				if (thisPart.Length == 1)
				{
					string sheet = thisPart[0].Trim();
                    if (pSectional)
                    {
                        // Turns an absolute page such as "7" into "p#s#"; text that is not a plain
                        // number passes through unchanged.
                        sheet = AbsoluteToRelativePage(sheet);
                    }
                    //Now we really have a "p" and "s" designation
                    int pIndex = sheet.IndexOf("p");
                    int sIndex = sheet.IndexOf("s");
                    // "p" must come before "s"; "p2s3" means page 2 of section 3, and a section
                    // without that page adds nothing.
                    if (pIndex >= 0 && sIndex > pIndex)
                    {
                        //Get the page number
                        string page = sheet.Substring(pIndex + 1, sIndex - pIndex - 1);
                        //Get the section number
                        string sect = sheet.Substring(sIndex + 1);
                        int pageNum = int.Parse(page);
                        int secNum = int.Parse(sect);
                        //Look through the sections
                        foreach (SectionInfo mySection in _Sections)
                        {
                            if (mySection.Number == secNum && mySection.HasPage(pageNum))
                            {
                                names.Add("Page " + pageNum.ToString() + " Sec " + secNum.ToString());
                            }
                        }
                        // Skips the plain-number handling below, which would fail to parse "p2s3".
                        continue;
                    }
                    //Otherwise, they want to print all the pages that have this one page number
					int pageNumber = int.Parse(sheet);
					// A bare number matches that page number in every section, so "3" can name
					// both "Page 3 Sec 1" and "Page 3 Sec 2".
					foreach (SectionInfo pageSection in _Sections)
					{
						if (pageSection.HasPage(pageNumber))
						{
							names.Add("Page "+ pageNumber.ToString() + " Sec "+pageSection.Number.ToString());
						}
					}
				}
					//If they provided two strings, we'll add all the page names between them
				else if (thisPart.Length == 2)
				{
					string startstr = thisPart[0].Trim();
					string endstr=thisPart[1].Trim();

                    if (pSectional)
                    {
                        startstr = AbsoluteToRelativePage(startstr);
                        endstr = AbsoluteToRelativePage(endstr);
                    }

                    //Are they "p#s#"?
                    int pStart = startstr.IndexOf("p");
                    int sStart = startstr.IndexOf("s");
                    int pEnd = endstr.IndexOf("p");
                    int sEnd = endstr.IndexOf("s");
                    // Both ends must be in p#s# form; a mixed pair such as "p2s1-5" falls to the
                    // plain-number branch, where parsing throws.
                    if (pStart >= 0 && pEnd >= 0 && sStart > pStart && sEnd > pEnd)
                    {
                        //Get the page numbers
                        string startPage = startstr.Substring(pStart + 1, sStart - pStart - 1);
                        string startSect = startstr.Substring(sStart + 1);
                        int startPageNum = int.Parse(startPage);
                        int startSectNum = int.Parse(startSect);

                        string endPage = endstr.Substring(pEnd + 1, sEnd - pEnd - 1);
                        string endSect = endstr.Substring(sEnd + 1);
                        int endPageNum = int.Parse(endPage);
                        int endSectNum = int.Parse(endSect);

                        //Are the sections the same?
                        if (endSectNum == startSectNum)
                        {
                            //Iterate through the sections
                            foreach (SectionInfo mySection in _Sections)
                            {
                                if (mySection.Number == startSectNum)
                                {
                                    // Numbers in the range that the section lacks are skipped, not
                                    // treated as errors.
                                    for (int i = startPageNum; i <= endPageNum; i++)
                                    {
                                        if (mySection.HasPage(i))
                                        {
                                            names.Add("Page " + i.ToString() + " Sec " + startSectNum.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        //No, the sections are different
                        else if((endSectNum-startSectNum)>=1)
                        {
                            // The start section contributes from startPageNum up to its first
                            // missing page, and the end section its pages 1 to endPageNum. An end
                            // section before the start section adds nothing.
                            foreach (SectionInfo mySection in _Sections)
                            {
                                if (mySection.Number == startSectNum)
                                {

                                    // Stops at the first gap, so a section whose numbering skips a
                                    // page contributes only the pages before the gap.
                                    for (int i = startPageNum; mySection.HasPage(i); i++)
                                    {
                                        names.Add("Page " + i.ToString() + " Sec " + startSectNum.ToString());                                             
                                    }
                                }
                                if (mySection.Number == endSectNum)
                                {
                                    for (int i = 1; i <= endPageNum; i++)
                                    {
                                        if (mySection.HasPage(i))
                                        {
                                            names.Add("Page " + i.ToString() + " Sec " + endSectNum.ToString());
                                        }
                                    }
                                }
                            }
                              
                        }
                        //If there are sections in-between start and end, add those whole sections
                        if ((endSectNum - startSectNum) > 1)
                        {
                            // Whole middle sections are appended after the start and end pages, so
                            // "p2s1-p3s4" lists sections 1 and 4 before 2 and 3; the order is not
                            // page order.
                            for (int i = startSectNum + 1; i < endSectNum; i++)
                            {
                                foreach (SectionInfo mySection in _Sections)
                                {
                                    if (mySection.Number == i)
                                    {

                                        // Tries every number up to CurrentPage.PageNumber and
                                        // keeps those HasPage accepts.
                                        for (int j = 1; j <= mySection.CurrentPage.PageNumber; j++)
                                        {
                                            if (mySection.HasPage(j))
                                                names.Add("Page " + j.ToString() + " Sec " + i.ToString());
                                        }

                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        int startPageNum = int.Parse(startstr);
                        int endPageNum = int.Parse(endstr);
                        //Iterate through the sections
                        foreach (SectionInfo mySection in _Sections)
                        {
                            // A plain range such as "3-5" is applied to every section; the names
                            // come out grouped by section, then by page.
                            for (int i = startPageNum; i <= endPageNum; i++)
                            {
                                if (mySection.HasPage(i))
                                {
                                    names.Add("Page " + i.ToString() + " Sec " + mySection.Number.ToString());
                                }
                            }

                        }
                    }
                }
			}

			return (string[])names.ToArray(typeof(string));
		}
		catch (Exception e)
		{
			PushbuttonPub.log.Err("PbWord.PageHandler.GetSheetNames()", null, e);
			return null;
		}
	}


    /// <summary>
    /// Takes an absolute page number and returns it in the form p#s# (page number in section, section number).
    /// If the page can't be converted, it just returns the given string.
    /// </summary>
    /// <param name="pString">The string containing the number to convert to a relative page, if the file is sectional.</param>
    /// <returns>A string containing converted page</returns>
    private string AbsoluteToRelativePage(string pString)
    {
        int number;
        try
        {
            // A non-number, such as text already in p#s# form, is returned as given.
            number = int.Parse(pString);
        }
        catch (Exception)
        {
            return pString;
        }

        try
        {
            int relative;
            int sections = _Owner.WordDocument.Sections.Count;
            for (int x = 1; x <= sections; x++)
            {
                Microsoft.Office.Interop.Word.Section sect = _Owner.WordDocument.Sections[x];
                int absoluteEnd = this.GetEndOfSection(sect, false);
                // The first section whose absolute end reaches the page holds it. Counting back
                // from that section's numbered end gives the local number: absolute end 10,
                // numbered end 4 and page 8 give 4 - (10 - 8) = 2, so "p2s2".
                if (number <= absoluteEnd)
                {
                    int numberedEnd = this.GetEndOfSection(sect, true);
                    relative = numberedEnd - (absoluteEnd - number);
                    if (relative < 0)
                    {
                        PushbuttonPub.log.Debug("PbWord.PageHandler.AbsoluteToRelativePage()", "Problem with absolute page number " + number.ToString());
                        return pString;
                    }
                    return "p" + relative.ToString() + "s" + x.ToString();
                }
                 
            }
            // A page beyond the last section comes back unchanged and is later treated as a plain
            // page number.
            return pString;
        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("PbWord.PageHandler.AbsoluteToRelativePage()", null, e);
            return pString;
        }
    }

    /// <summary>
    /// Gets the name of a page in the word file
    /// </summary>
    /// <param name="pPageNum">Get the name of this page</param>
    /// <returns>The page name</returns>
    public string PageName(int pPageNum)
	{
		// Zero-based; an index out of range gives an empty string.
		if (pPageNum >= 0 && pPageNum < _Pages.Count)
		{
			return ((PageEntry)_Pages[pPageNum]).Describe;
		}
		return "";
	}

	/// <summary>
	/// Get the number of the pages in the word file 
	/// </summary>
	/// <returns>The count of the pages in the word file</returns>
	public int CountPages()
	{
		return _Pages.Count;
	}

	/// <summary>
	/// Get the number of the first section the page pPageNum belongs to
	/// </summary>
	/// <returns>The section number for the page pPageNum in the word file, or -1 on error</returns>
	/// <param name="pPageNum">Get the section number of this page, zero-based</param>
	public int GetPageSectionNumber(int pPageNum)
	{
		if (pPageNum >= 0 && pPageNum < _Pages.Count)
		{
			// A page shared with a continuous section belongs to two sections; this gives the
			// first.
			return ((PageEntry)_Pages[pPageNum]).GetFirstSectionNumber();
		}
		return -1;
	}

	/// <summary>
	/// Gets the section number for the page named pName
	/// </summary>
	/// <returns>The section number for the page with the name pName, or -1 on error</returns>
	/// <param name="pName">The name of the page to find.</param>
	public int FindSectionOfPage(string pName)
	{
		// Linear search; the first page with an equal name wins.
		for (int x=0;x<this.CountPages();x++)
		{
			if (pName == PageName(x))
			{
				return GetPageSectionNumber(x);
			}
		}
		return -1;
	}

	/// <summary>
	/// Check the pages in the word file against the names in pNames, and set any pages whose
	/// names appear in pNames to be plotted
	/// </summary>
	/// <returns>A Hashtable containing the page ranges to plot for each section</returns>
	/// <remarks>The hashtable returned should be interpretted: 
	/// Key: The section number
	/// Value: The page range of that section to plot
	/// </remarks>
	public Hashtable SetPagesToPlot(string[] pNames)
	{
		// Relies on the sections from the last BuildSections. With none, the section lookup below
		// throws and null is returned.
		try
		{
			//Create a new Hashtable to return
			Hashtable retDict = new Hashtable();
			//Iterate through the wanted names
			foreach (string name in pNames)
			{
                // "Page 3 Sec 2" splits into four words: page 3, section 2. Two words mean section
                // 1, and any other shape marks page 1 of section 1. Section numbers are one-based,
                // so section 2 is _Sections[1]; a number outside the list makes the whole call
                // return null.
                string[] thisPart = name.Split(new char[] { ' ' });
                int pNum = 1;
                int s = 1;
                if (thisPart.Length == 2)
                {
                    pNum = int.Parse(thisPart[1]);
                }
                else if (thisPart.Length == 4)
                {
                    pNum = int.Parse(thisPart[1]);
                    s = int.Parse(thisPart[3]);
                }
                //Get the section
                SectionInfo mySection = (SectionInfo)_Sections[s - 1];
                //Set the page to plot
                mySection.MarkPagePlotted(pNum);


            }
			//Go through all the sections, and if they have pages to plot, add them to the hashtable
			//that we're returning
			for (int x=0;x<_Sections.Count;x++)
			{
				SectionInfo mySection = (SectionInfo)_Sections[x];
				//If it's supposed to plot, add it to the list
				PageRangeResult pr = mySection.BuildRange();
				// Sections with nothing to plot give null and are left out of the table.
				if (pr != null)
				{
					retDict.Add(mySection.Number,pr);
				}
			}

			return retDict;
		}
		catch (Exception e)
		{
			PushbuttonPub.log.Err("PbWord.PageHandler.SetPagesToPlot()", null, e);
			return null;
		}
	}


	/// <summary>
	/// Setup all the sections in the word file. This determines what sections all the pages
	/// in the file are in.
	/// </summary>
	public void BuildSections()
	{
        // Walks Word's sections once. Each section is added one step late, when the next section
        // is reached, and the last one is added in its own iteration.
        bool origScreenUpdating = false;
        try
        {
            origScreenUpdating = _Owner.WordDocument.Application.ScreenUpdating;
            // Screen updating is switched off only if it was on, and the finally block turns it
            // back on only in that case, so the caller's setting survives a failed walk.
            if (origScreenUpdating)
            {
                _Owner.WordDocument.Application.ScreenUpdating = false;
            }
            //Get all the sections in the word file
            int numSections = _Owner.WordDocument.Sections.Count;
            //Create a section object for each section in the word file
            _Sections.Clear();
            // Both lists are emptied so repeated calls never add pages twice.
            _Pages.Clear();
            for (int i = 0; i < numSections; i++)
            {
                // SectionInfo numbers are one-based, matching Word's Sections collection.
                _Sections.Add(new SectionInfo(i + 1));
            }
            //The end page of the previous section
            int currPage = 1;
            //The start page of the current section
            int startSectPage = -1;
            //The end page of the current section
            int endSectPage = -1;
            //Whether we just added a section from single to single
            bool startsOnPreviousPage = false;
            // Numbered start of section 1; later new-page sections read their own start below.
            startSectPage = GetStartOfSection(_Owner.WordDocument.Sections[1], true);
            //Iterate through all the sections in the word file (one based)
            for (int secNum = 1; secNum <= numSections; secNum++)
            {
                //Do the events here
                System.Windows.Forms.Application.DoEvents();

                //Get the current section
                Microsoft.Office.Interop.Word.Section currentWordSection = _Owner.WordDocument.Sections[secNum];
                //Get the page index method of the previous section           
                Microsoft.Office.Interop.Word.WdSectionStart prevSectPageStart = WdSectionStart.wdSectionNewPage;
                if (secNum > 1)
                {
                    Microsoft.Office.Interop.Word.Section prevSect = _Owner.WordDocument.Sections[secNum - 1];
                    // This is the start type of section secNum - 1, the one about to be added, and
                    // becomes its StartType.
                    prevSectPageStart = prevSect.PageSetup.SectionStart;
                }
                //Get the end page number of the current section
                endSectPage = GetEndOfSection(currentWordSection, true);
                //Get the page index method of the current section
                Microsoft.Office.Interop.Word.WdSectionStart currSectPageStart = WdSectionStart.wdSectionNewPage;
                try
                {
                    // If Word cannot report the start type, the section is treated as starting on
                    // a new page.
                    currSectPageStart = currentWordSection.PageSetup.SectionStart;
                }
                catch { }
                switch (currSectPageStart)
                {
                    //Word calls for a continuous or new column section
                    case WdSectionStart.wdSectionContinuous:
                    case WdSectionStart.wdSectionNewColumn:
                        // Section 1 has nothing to close. The previous section is added before
                        // startSectPage and startsOnPreviousPage change, because they still
                        // describe it. The current section then starts on the previous one's last
                        // page and may share it.
                        if (secNum > 1)
                        {
                            AddSection(secNum - 1, startsOnPreviousPage, startSectPage, currPage, prevSectPageStart);
                            //The start page of the current section is the end page of the previous
                            startSectPage = currPage;
                            //The current section doesn't start on a new page
                            startsOnPreviousPage = true;
                        }
                        break;
                    //Word calls for a new page even, new page, or new page odd
                    case WdSectionStart.wdSectionEvenPage:
                    case WdSectionStart.wdSectionNewPage:
                    case WdSectionStart.wdSectionOddPage:
                        if (secNum > 1)
                        {
                            // Closes the previous section, then reads this section's own numbered
                            // start page from Word.
                            AddSection(secNum - 1, startsOnPreviousPage, startSectPage, currPage, prevSectPageStart);
                            startSectPage = GetStartOfSection(_Owner.WordDocument.Sections[secNum], true);
                        }
                        // A new-page section never shares its first page, and section 1 never does
                        // either.
                        startsOnPreviousPage = false;
                        break;
                }
                //Did we just get to the last section?
                if (secNum == numSections)
                {
                    // The last section has no successor to close it, so it is added here with its
                    // own end page.
                    AddSection(secNum, startsOnPreviousPage, startSectPage, endSectPage, currSectPageStart);
                }
                //The previous page is the current page
                currPage = endSectPage;

            }

        }

        catch (Exception e)
        {
            // Errors are only logged; the lists keep whatever was built before the failure.
            PushbuttonPub.log.Err("PbWord.PageHandler.BuildSections()", null, e);

        }
        finally
        {
            if (origScreenUpdating)
            {
                _Owner.WordDocument.Application.ScreenUpdating = true;
            }
        }
	}

    #region Helper methods

    /// <summary>
    /// Gets the page number at the end of the section.
    /// </summary>
    /// <param name="pSection">Section to get end of</param>
    /// <param name="pAsNumbered">Get the page number as numbered in the document (true) or the absolute page number (false)</param>
    /// <returns>The page number at the end of the section</returns>
    private int GetEndOfSection(Microsoft.Office.Interop.Word.Section pSection, bool pAsNumbered)
    {
        try
        {
            // If the version cannot be read or parsed, 9.0 is kept and the range for version 10.0
            // or lower is used.
            double winWordVersion = 9.0;
            try
            {
                object wordApplicationObject = pSection.Application;
                // Version is read late-bound by name as a string and parsed with
                // PushbuttonPub.NFI.
                string version = (string)wordApplicationObject.GetType().InvokeMember("Version",
                                                                        BindingFlags.GetProperty, null,
                                                                        wordApplicationObject, null);

                winWordVersion = double.Parse(version, PushbuttonPub.NFI);
            }
            catch (Exception) {}

            //Get the very end of the section.
            int rangeStart = pSection.Range.End;
            int rangeEnd = 0;
            if (rangeStart > 1)
            {
                // With Range.End at 120, characters 118 to 119 are probed on version 10.0 or lower
                // and 119 to 120 above it. The page at that range's end is taken as the section's
                // last page.
                if (winWordVersion <= 10.0)
                {
                    rangeEnd = rangeStart - 1;
                    rangeStart -= 2;
                }
                else
                {
                    rangeEnd = rangeStart;
                    rangeStart = rangeEnd - 1;
                }

            }
            else
            {
                // A section ending at or before position 1 is probed at 0 to 1.
                rangeStart = 0;
                rangeEnd = rangeStart + 1;
            }


            object startObj = rangeStart;
            object endObj = rangeEnd;
            int currentPage = 1;
            if (pAsNumbered)
            {
                // The adjusted number follows restarted page numbering; the plain one counts pages
                // from the start of the document.
                currentPage = Convert.ToInt32(_Owner.WordDocument.Range(ref startObj, ref endObj).get_Information(WdInformation.wdActiveEndAdjustedPageNumber));
            }
            else
            {
                currentPage = Convert.ToInt32(_Owner.WordDocument.Range(ref startObj, ref endObj).get_Information(WdInformation.wdActiveEndPageNumber));
            }
            return currentPage;

        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("PbWord.PageHandler.GetEndOfSection()", "Section: " + pSection.Index.ToString(), e);
            // On error 1 is returned, and callers use it as a page number.
            return 1;
        }
    }

    /// <summary>
    /// Gets the page number at the start of the section.
    /// </summary>
    /// <param name="pSection">Get the start of the section</param>
    /// <param name="pAsNumbered">Get the page number as numbered in the document (true) or the absolute page number (false)</param>
    /// <returns>The page number at the start of the section</returns>
    private int GetStartOfSection(Microsoft.Office.Interop.Word.Section pSection, bool pAsNumbered)
    {
        try
        {
            int start = pSection.Range.Start;
            int end = start + 1;

            object startObj = start;
            object endObj = end;
            int currentPage = 1;
            Microsoft.Office.Interop.Word.Range rng = _Owner.WordDocument.Range(ref startObj, ref endObj);
            // Moves the one-character probe forward until Word gives text for it.
            while (rng.Text == null)
            {
                start++;
                end++;
                startObj = start;
                endObj = end;
                rng = _Owner.WordDocument.Range(ref startObj, ref endObj);
            }
            if (pAsNumbered)
            {
                currentPage = Convert.ToInt32(rng.get_Information(WdInformation.wdActiveEndAdjustedPageNumber));
            }
            else
            {
                currentPage = Convert.ToInt32(rng.get_Information(WdInformation.wdActiveEndPageNumber));
            }
            return currentPage;

        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("PbWord.PageHandler.GetStartOfSection()", "Section: " + pSection.Index.ToString(), e);
            return 1;
        }
    }

    /// <summary>
    /// Gets the length of the given section, in Page numbers.
    /// </summary>
    /// <param name="pSection">Section to get the length of</param>
    /// <returns>Number of pages in the section</returns>
    private int GetSectionLength(Microsoft.Office.Interop.Word.Section pSection)
    {
        int lEnd = GetEndOfSection(pSection, false);
        int lStart = GetStartOfSection(pSection, false);
        // End minus start, so a section on pages 4 to 6 gives 2 and a one-page section gives 0.
        return lEnd - lStart;
    }

    /// <summary>
    /// Add the pages of a section.
    /// </summary>
    /// <param name="pSectNum">The number of the section to add</param>
    /// <param name="pStartsOnPreviousPage">Whether this section may start on the same page as the previous section</param>
    /// <param name="pStart">The start page of the section</param>
    /// <param name="pEnd">The end page of the section</param>
    /// <param name="pSectionStart">How the section starts</param>
    private void AddSection(int pSectNum, bool pStartsOnPreviousPage, int pStart, int pEnd, Microsoft.Office.Interop.Word.WdSectionStart pSectionStart)
    {
        // A continuous section that restarts numbering can end below its start. If the previous
        // section ends on 5 and this one is numbered 1 to 2, pStart is 5 and pEnd is 2, so the
        // start is read again from Word.
        try
        {
            //If the End is actually smaller than the start
            if (pEnd < pStart)
            {
                //then we need to take the GetStartOfSection instead
                pStart = GetStartOfSection(_Owner.WordDocument.Sections[pSectNum], true);
            }
            // Page numbers are as numbered, with both ends included. If pEnd is still below
            // pStart, no page is added and StartType and PageOffset stay unset.
            for (int i = pStart; i <= pEnd; i++)
            {
                //The first page of this section is the last page of the previous section, so share it
                if (pStartsOnPreviousPage
                    && i == pStart  // only applies if we are at the first page
                    && GetStartOfSection(_Owner.WordDocument.Sections[pSectNum], false) == GetEndOfSection(_Owner.WordDocument.Sections[pSectNum - 1], false))
                {
                    // Index pSectNum - 2 is the previous section in the zero-based list. The
                    // shared PageEntry is not added to _Pages again, so each physical page is
                    // counted once. The absolute-page comparison confirms that both sections lie
                    // on that page.
                    PageEntry currPage = ((SectionInfo)_Sections[pSectNum - 2]).CurrentPage;
                    ((SectionInfo)_Sections[pSectNum - 1]).AddPage(currPage);
                    ((SectionInfo)_Sections[pSectNum - 1]).RestartsNumbering = true;
                }
                else
                {
                    PageEntry myP = new PageEntry(i);
                    ((SectionInfo)_Sections[pSectNum - 1]).AddPage(myP);
                    _Pages.Add(myP);
                }
                ((SectionInfo)_Sections[pSectNum - 1]).StartType = pSectionStart;
                // Section 1 has no predecessor, so its PageOffset is never set here.
                if (pSectNum > 1)
                {
                    ((SectionInfo)_Sections[pSectNum - 1]).PageOffset = ((SectionInfo)_Sections[pSectNum - 2]).CurrentPage.PageNumber;
                }
            }
        }
        catch (Exception e)
        {
            // Only logged; pages added before the error stay.
            PushbuttonPub.log.Err("PbWord.PageHandler.AddSection()", null, e);
        }
    }

    #endregion
}
