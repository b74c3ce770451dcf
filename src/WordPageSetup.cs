/*
 * Connects a Word document's page layout with the plugin's page settings, which are kept through
 * the inherited Set/Get calls. Initialize chooses one of three sources for those settings: the
 * section's own Word layout, custom values saved in the document under "Plots", or a named global
 * setup. The document's "PltSel" entry selects the source unless a caller passes the type. Update
 * writes the selection back and saves the custom or global values. Before output,
 * SaveNativePageSetup pushes size, margins and gutter into a section and the printer.
 * RestoreNativePageSetup returns size and orientation to what ReadNativePageSetup last recorded.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Mirilix.SDK;
using Word = Microsoft.Office.Interop.Word;

public class WordPageSetup : Mirilix.SDK.APageSetup
{
    /// <summary>
    /// Printer forms loaded by Initialize. FindMatchingMedia and SaveNativePageSetup iterate this
    /// list, so they need Initialize to have run first; before that it is null and the foreach
    /// throws.
    /// </summary>
    private ArrayList mMedias;
    /// <summary>
    /// Opened or created in LoadDefaultGlobalPageSetup and closed at the end of that method.
    /// LoadValue and SaveValue read and write through it.
    /// </summary>
    private RegistryKey m_oPlotSettingsKey;
    /// <summary>
    /// Set by the two-argument Initialize. While true, the selection stored in the document is not
    /// read, so the caller's type is not overridden.
    /// </summary>
    private bool m_bPageSetupTypeGiven;
    /// <summary>
    /// The next four fields hold the values last read by ReadNativePageSetup.
    /// RestoreNativePageSetup writes them back; before any read they are 0.
    /// </summary>
    private int m_iNativeOrientation;
    private int m_iNativePaperSize;
    private float m_fNativePageWidth;
    private float m_fNativePageHeight;
    /// <summary>
    /// One-based section index. It only selects a per-section PageSetup when it is in range and the
    /// document has more than one section. Otherwise the document-wide PageSetup is used.
    /// </summary>
    private int m_iCurrentSection;

    /// <summary>
    /// Constructor
    /// </summary>
    public WordPageSetup()
    {
        m_bPageSetupTypeGiven = false;
        m_oPlotSettingsKey = null;
        m_fNativePageHeight = 0;
        m_fNativePageWidth = 0;
        m_iCurrentSection = 1;
        mMedias = null;
    }

    #region Properties

    internal int ReadCurrentSection()
    {
        return m_iCurrentSection;
    }

    internal void WriteCurrentSection(int pSection)
    {
        m_iCurrentSection = pSection;
    }

    public override string NativePageSetupName
    {
        get { return "Native (Word)"; }
    }

    /// <summary>
    /// Global XML file name
    /// </summary>
    public override string GlobalXMLFileName
    {
        get { return "Word.plugin.xml"; }
    }

    /// <summary>
    /// A new list is built on each get. It holds the same fifteen keys, in the same order, as slots
    /// 1 to 15 of the "Plots" array and the defaults in LoadDefaultGlobalPageSetup.
    /// </summary>
    protected override ArrayList PersistantList
    {
        get 
        {
            ArrayList list = new ArrayList();

            list.Add("PaperMarginTop");
            list.Add("PaperMarginBottom");
            list.Add("PaperMarginLeft");
            list.Add("PaperMarginRight");
            list.Add("UseStandardMargins");
            list.Add("PaperGutter");
            list.Add("PaterGutterPosition");
            list.Add("PageOrientation");
            list.Add("PlotSizeType");
            list.Add("MediaName");
            list.Add("PaperWidth");
            list.Add("PaperHeight");
            list.Add("Units");
            list.Add("PaperScaleType");
            list.Add("DrawingColor");

            return list;
        }
    }

    #endregion

    #region Functions

    /// <summary>
    /// This will load all printer page settings natively!
    /// </summary>
    public override bool Initialize(ANativeDoc pNativeDoc)
    {
        WordNativeDoc wordDoc;
        Word.WdMeasurementUnits measurementUnit;
        string currentPBP;
        bool bResult;

        try
        {
            // Cleared first so that any exception or failed branch leaves the plugin marked as not
            // initialized.
            m_bIsInitialed = false;
            // Global setups must be loaded before the GLOBAL branch below, because that branch
            // looks names up with ContainsGlobalPageSetup and GetGlobalPageSetup.
            LoadGlobalPageSetups(pNativeDoc);
            // A document that is not a WordNativeDoc throws here, and the catch turns that into
            // false.
            wordDoc = (WordNativeDoc)pNativeDoc;
            if (!m_bPageSetupTypeGiven)
            {
                // Sets m_epbPageSetupType from the document's "PltSel" entry, which decides the
                // branch taken in the switch below.
                LoadCurrentPageSetup(wordDoc);
            }

            // Store the list of available media
            mMedias = PushbuttonPub.GetPrinterForms();
            Set("Medias", mMedias);

            // Word's measurement unit is mapped to a numeric "NativeUnit" code; for example,
            // centimeters store 4. A unit not listed leaves "NativeUnit" as it was.
            measurementUnit = wordDoc.WordDocument.Application.Options.MeasurementUnit;

            switch (measurementUnit)
            {
                case Word.WdMeasurementUnits.wdInches:
                    Set("NativeUnit", 0);
                    break;

                case Word.WdMeasurementUnits.wdCentimeters:
                    Set("NativeUnit", 4);
                    break;

                case Word.WdMeasurementUnits.wdMillimeters:
                    Set("NativeUnit", 3);
                    break;

                case Word.WdMeasurementUnits.wdPoints:
                    Set("NativeUnit", 2);
                    break;

                case Word.WdMeasurementUnits.wdPicas:
                    Set("NativeUnit", 1);
                    break;
            }

            switch (m_epbPageSetupType)
            {
                // Load page setup information from the original source page setup
                case pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL:
                    // Reads the currently selected section and marks the selection as "0".
                    m_bIsInitialed = ReadNativePageSetup(wordDoc, m_iCurrentSection);
                    Set("UsePageSetup", "0");
                    break;

                // Load page setup information stored in the document
                case pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM:
                    // Custom values come from the document's "Plots" data. If that data is
                    // missing, LoadCustomPageSetup falls back to a native read.
                    m_bIsInitialed = LoadCustomPageSetup(wordDoc);
                    Set("UsePageSetup", "1");
                    break;

                // Load page setup information from the global page setup
                case pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL:

                    // User selected a Global Page setup
                    currentPBP = GetString("GlobalPageSetupSelected");
                    // An unset or empty name, or one not among the loaded global setups, falls
                    // back to the setup named "Global".
                    if (currentPBP == null || currentPBP == "" || !ContainsGlobalPageSetup(currentPBP))
                        currentPBP = "Global";

                    // Load Global Page Setup
                    m_bIsInitialed = GetGlobalPageSetup(currentPBP);

                    // It Worked
                    if (m_bIsInitialed)
                    {
                        Set("GlobalPageSetupSelected", currentPBP);
                        Set("UsePageSetup", "2");
                    }
                    else
                    {
                        // On failure, section 1 is read natively and "UsePageSetup" becomes "0".
                        // m_epbPageSetupType stays GLOBAL here; Update later derives the type
                        // again from "UsePageSetup".
                        m_bIsInitialed = ReadNativePageSetup(wordDoc, 1);
                        Set("UsePageSetup", "0");
                    }
                    break;
            }

            UpdateSettings();
            bResult = m_bIsInitialed;
        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err("BbPbPlusWord.WordPageSetupInitialize()", null, ex);
            bResult = false;
        }

        return bResult;
    }

    /// <summary>
    /// Changes the type and selection only when the named setup loads. On failure, only the reload
    /// of global setups has happened.
    /// </summary>
    public override bool InitalizeGlobal(ANativeDoc pNativeDoc, string pName)
    {
        LoadGlobalPageSetups(pNativeDoc);
        if (GetGlobalPageSetup(pName))
        {
            m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL;
            Set("UsePageSetup", "2");
            Set("GlobalPageSetupSelected", pName);
            UpdateSettings();
            return true;
        }
        return false;
    }

    public override bool Initialize(ANativeDoc pNativeDoc, pbPageSetupTypeEnu pPageSetupTypeEnu)
    {
        m_epbPageSetupType = pPageSetupTypeEnu;
        // Must be set before calling Initialize so that LoadCurrentPageSetup is skipped and the
        // given type survives.
        m_bPageSetupTypeGiven = true;
        // Succeeds only when initialization worked and the type still equals the requested one.
        m_bIsInitialed = Initialize(pNativeDoc) && m_epbPageSetupType == pPageSetupTypeEnu;
        return m_bIsInitialed;
    }

    public override void Restore()
    {
    }

    public override void SetMedia(Media pMedia)
    {
    }

    public override string ToString()
    {
        return base.ToString();
    }

    /// <summary>
    /// Load the page setup selection stored in the document
    /// </summary>
    private void LoadCurrentPageSetup(WordNativeDoc pNativeDoc)
    {
        // With no document, the type becomes GLOBAL and no stored selection is read.
        if (pNativeDoc != null)
        {
            // Reads the pair that SetCurrentPageSetup writes: the "UsePageSetup" code, then the
            // selected global setup name.
            string[] strData = pNativeDoc.GetNativeData("PltSel");
            if (strData != null)
            {
                string strUsePageSetup = strData[0];
                Set("UsePageSetup", strUsePageSetup);
                if (strUsePageSetup == "0")
                {
                    m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL;
                    return;
                }
                // "2" selects a global setup. Its name comes from the second slot, or is "Global"
                // when the array has only one entry.
                if (strUsePageSetup == "2")
                {
                    m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL;
                    string strGlobalPageSetup = "Global";
                    if (strData.Length > 1)
                    {
                        strGlobalPageSetup = strData[1];
                    }
                    Set("GlobalPageSetupSelected", strGlobalPageSetup);
                    return;
                }
                // Any value other than "0" or "2", including "1", is treated as a custom setup.
                m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM;
                return;
            }
            // With no stored selection, the choice is left to the inherited InitWithDefault.
            InitWithDefault();
            return;
        }
        m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL;
    }

    #region Global Page Setup Functions

    /// <summary>
    /// Load the default global page setup
    /// </summary>
    /// <returns></returns>
    public override bool LoadDefaultGlobalPageSetup()
    {
        try
        {
            // Setup Settings Storage Location
            m_oPlotSettingsKey = Registry.CurrentUser.CreateSubKey("Software\\Mirilix Software\\Pushbutton PDF\\Office\\Word");
            if (m_oPlotSettingsKey != null)
            {
                // Load Page Setup
                LoadValue("PaperMarginTop", "72");
                LoadValue("PaperMarginBottom", "72");
                LoadValue("PaperMarginLeft", "90");
                LoadValue("PaperMarginRight", "90");
                LoadValue("UseStandardMargins", "0");
                LoadValue("PaperGutter", "0");
                LoadValue("PaterGutterPosition", "Left");
                LoadValue("PageOrientation", "0");
                LoadValue("PlotSizeType", "0");
                LoadValue("MediaName", "MediaName");
                LoadValue("PaperWidth", "612");
                LoadValue("PaperHeight", "792");
                LoadValue("Units", "0");
                LoadValue("PaperScaleType", "0");
                LoadValue("DrawingColor", "0");

                m_oPlotSettingsKey.Close();
            }

            // Returns true even when no key could be opened, in which case no values were loaded.
            return true;
        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err("BbPbPlusWord.WordPageSetupGetGlobalPageSetup()", null, ex);
            return false;
        }
    }

    /// <summary>
    /// Load Custom Page Setup...!
    /// </summary>
    private bool LoadCustomPageSetup(WordNativeDoc pNativeDoc)
    {
        try
        {
            // Get Plot Settings
            string[] strings = pNativeDoc.GetNativeData("Plots");
            // Slot 0 is skipped; SaveCustomPageSetup writes it empty. Slots 1 to 15 follow
            // PersistantList order. Fewer than 16 entries, or no data, falls back to reading the
            // current section natively.
            if (strings != null && strings.Length >= 16)
            {
                Set("PaperMarginTop", strings[1]);
                Set("PaperMarginBottom", strings[2]);
                Set("PaperMarginLeft", strings[3]);
                Set("PaperMarginRight", strings[4]);
                Set("UseStandardMargins", strings[5]);
                Set("PaperGutter", strings[6]);
                Set("PaterGutterPosition", strings[7]);
                Set("PageOrientation", strings[8]);
                Set("PlotSizeType", strings[9]);
                Set("MediaName", strings[10]);
                Set("PaperWidth", strings[11]);
                Set("PaperHeight", strings[12]);
                Set("Units", strings[13]);
                Set("PaperScaleType", strings[14]);
                Set("DrawingColor", strings[15]);
            }
            else
            {
                return ReadNativePageSetup(pNativeDoc, m_iCurrentSection);
            }
            return true;
        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err("BbPbPlusWord.WordPageSetupGetCustomPageSetup()", null, ex);
            return false;
        }
    }

    public override bool GetGlobalPageSetup(string pName)
    {
        return base.GetGlobalPageSetup(pName);
    }

    #endregion
    /// <summary>
    /// Load Current Printer Page Setup into the plugin!
    /// </summary>
    internal bool ReadNativePageSetup(WordNativeDoc pNativeDoc, int pSection)
    {
        bool bUsingStandardMargins;
        string strTop, strBottom, strLeft, strRight, strGutter;
        Word.WdGutterStyle eGutterStyle;
        bool bResult;

        Word._Document oDoc;
        Word.PageSetup poPageSetup;
        Word.WdOrientation eOrientation;

        try
        {
            oDoc = pNativeDoc.WordDocument;
            // Picks the section's PageSetup only for an in-range index when there are several
            // sections. For example, index 3 in a two-section document uses the document-wide
            // PageSetup instead.
            if (pSection >= 1 &&
                pSection <= oDoc.Sections.Count &&
                oDoc.Sections.Count != 1)
            {
                // Per Section Page layout
                poPageSetup = oDoc.Sections[pSection].PageSetup;
            }
            else
            {
                poPageSetup = oDoc.PageSetup;
            }

            // Fallback values used when the COM reads below throw. PaperSize is read outside that
            // guard, so a failure there ends the method with false.
            m_iNativeOrientation = 0;
            m_fNativePageHeight = 792f;
            m_fNativePageWidth = 612f;
            try
            {
                m_iNativeOrientation = (int)poPageSetup.Orientation;
                m_fNativePageHeight = poPageSetup.PageHeight;
                m_fNativePageWidth = poPageSetup.PageWidth;
            }
            catch { ; }

            m_iNativePaperSize = (int)poPageSetup.PaperSize;

            // Check if width is portrait or not
            if (m_fNativePageWidth > m_fNativePageHeight)
            {
                // Not Portrait, set the height
                Set("PaperHeight", (double)m_fNativePageWidth);

                // Set the width
                Set("PaperWidth", (double)m_fNativePageHeight);
            }
            else
            {
                // Portrait, set the height
                Set("PaperHeight", (double)m_fNativePageHeight);
                // Set the width
                Set("PaperWidth", (double)m_fNativePageWidth);
            }

            // Portrait is stored as "0" and landscape as "1". Any other value falls back to "0"
            // and is logged.
            eOrientation = (Word.WdOrientation)m_iNativeOrientation;
            switch (eOrientation)
            {
                case Word.WdOrientation.wdOrientPortrait:
                    Set("PageOrientation", "0");
                    break;

                case Word.WdOrientation.wdOrientLandscape:
                    Set("PageOrientation", "1");
                    break;

                default:
                    Set("PageOrientation", "0");
                    PushbuttonPub.log.Log("", "Error settings page orientation");
                    break;
            }

            // After a native read, standard margins are always off, so SaveNativePageSetup will
            // apply the explicit margins.
            bUsingStandardMargins = false;
            Set("UseStandardMargins", bUsingStandardMargins);

            // Fallbacks used if reading a margin throws. Margins read before the failing one keep
            // their read values.
            strTop = "72";
            strBottom = "72";
            strLeft = "90";
            strRight = "90";
            strGutter = "0";
            try
            {
                strTop = poPageSetup.TopMargin.ToString();
                strBottom = poPageSetup.BottomMargin.ToString();
                strLeft = poPageSetup.LeftMargin.ToString();
                strRight = poPageSetup.RightMargin.ToString();
                strGutter = poPageSetup.Gutter.ToString();
            }
            catch { ; }

            Set("PaperMarginTop", strTop);
            Set("PaperMarginBottom", strBottom);
            Set("PaperMarginLeft", strLeft);
            Set("PaperMarginRight", strRight);
            Set("PaperGutter", strGutter);

            // Left is the fallback if GutterPos cannot be read. An unknown position is stored as
            // "Error", which SaveNativePageSetup's switch does not match.
            eGutterStyle = Word.WdGutterStyle.wdGutterPosLeft;
            try
            {
                eGutterStyle = poPageSetup.GutterPos;
            }
            catch { ; }

            switch (eGutterStyle)
            {
                case Word.WdGutterStyle.wdGutterPosLeft:
                    Set("PaterGutterPosition", "Left");
                    break;

                case Word.WdGutterStyle.wdGutterPosRight:
                    Set("PaterGutterPosition", "Right");
                    break;

                case Word.WdGutterStyle.wdGutterPosTop:
                    Set("PaterGutterPosition", "Top");
                    break;

                default:
                    Set("PaterGutterPosition", "Error");
                    PushbuttonPub.log.Log("", "Bad Gutter Position");
                    break;
            }

            // Word Layout should be in inches!
            Set("Units", "0");
            Set("PaperScaleType", "0");
            Set("PlotSizeType", "0");
            bResult = true;

        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err("BbPbPlusWord.WordPageSetupGetNativePageSetup()", null, ex);
            bResult = false;
        }

        return bResult;
    }

    #region Registry Value Functions

    /// <summary>
    /// Load value from the registry, falling back to the default
    /// </summary>
    private void LoadValue(string pBbPrefsName, object pDefaultValue)
    {
        string bsValue = null;

        try
        {
            // GetValue returns the default when the name is missing. A non-string stored value
            // makes the cast throw, and a null key throws too; both end in the default below.
            bsValue = (string)m_oPlotSettingsKey.GetValue(pBbPrefsName, pDefaultValue);
        }
        catch (Exception)
        {
            bsValue = (string)pDefaultValue;
        }
        // Null only arises when the default itself is null, in which case the setting is left
        // unchanged.
        if (bsValue != null)
            Set(pBbPrefsName, bsValue);
    }

    /// <summary>
    ///  Save value
    /// </summary>
    private void SaveValue(string pBbPrefsName)
    {
        // A null setting is not written, and write errors are ignored, so the previous registry
        // value stays.
        string bsValue = GetString(pBbPrefsName);
        if (bsValue != null)
        {
            try
            {
                m_oPlotSettingsKey.SetValue(pBbPrefsName, bsValue);
            }
            catch (Exception)
            {    // Ignore
            }
        }
    }

    #endregion

    /// <summary>
    /// This function apply value selected in GUI into PageSetup
    /// </summary>
    protected override bool Update(ANativeDoc pNativeDoc)
    {
        bool bResult = false;

        // Runs first so that the type used by the switch is derived from the current
        // "UsePageSetup" value. It also stores that choice in the document as "PltSel".
        SetCurrentPageSetup((WordNativeDoc)pNativeDoc);

        switch (m_epbPageSetupType)
        {
            // Save Custom Page setup into the document
            case pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM:
                bResult = SaveCustomPageSetup((WordNativeDoc)pNativeDoc);
                break;

            // Save Global Page Setup
            case pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL:
                // Copies the current values into the selected global setup, then saves all global
                // setups.
                SetGlobalPageSetup(m_sCurrentPageSetup);
                bResult = SaveGlobalPageSetups(pNativeDoc);
                break;

            // Not modified
            case pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL:
                // Nothing beyond the "PltSel" selection is written when the document's own layout
                // is used.
                bResult = true;
                break;
        }

        UpdateSettings();
        return bResult;
    }

    /// <summary>
    /// Save Custom Page Setup...!
    /// </summary>
    private bool SaveCustomPageSetup(WordNativeDoc pNativeDoc)
    {
        try
        {
            m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM;
            
            // Sixteen slots, matching the length and order that LoadCustomPageSetup checks. Slot 0
            // holds an empty string.
            string[] strData = new string[16];

            // We are no longer using these prefs, but we needed to retain them to the 0th
            // index to keep the property base happy.
            strData[0] = "";

            strData[1] = GetString("PaperMarginTop");
            strData[2] = GetString("PaperMarginBottom");
            strData[3] = GetString("PaperMarginLeft");
            strData[4] = GetString("PaperMarginRight");
            strData[5] = GetString("UseStandardMargins");
            strData[6] = GetString("PaperGutter");
            strData[7] = GetString("PaterGutterPosition");
            strData[8] = GetString("PageOrientation");
            strData[9] = GetString("PlotSizeType");
            strData[10] = GetString("MediaName");
            strData[11] = GetString("PaperWidth");
            strData[12] = GetString("PaperHeight");
            strData[13] = GetString("Units");
            strData[14] = GetString("PaperScaleType");
            strData[15] = GetString("DrawingColor");

            pNativeDoc.SetNativeData("Plots", strData);

            return true;
        }
        catch (Exception e)
        {
            PushbuttonPub.log.Err("BbPbPlusWord.WordPageSetupSaveCustomPageSetup()", null, e);
            return false;
        }
    }

    /// <summary>
    /// Check whether the selected paper size differs from the section's page size
    /// </summary>
    internal bool IsPageSizeChanged(WordNativeDoc pNativeDoc, int pSection)
    {
        Word._Document oDoc = pNativeDoc.WordDocument;
        int nPaperScaleType = GetInt("PaperScaleType");
        // Only scale type 0 is compared; any other scale type reports no change.
        if (nPaperScaleType == 0)
        {
            double nWidth = GetDouble("PaperWidth");
            double nHeight = GetDouble("PaperHeight");
            Word.WdOrientation eOrientation = (Word.WdOrientation)GetInt("PageOrientation");
            double nValue;
            // Stored sizes are in portrait form, so a landscape selection swaps them. For example,
            // 612 by 792 becomes 792 wide by 612 high before the comparison.
            if (eOrientation == Word.WdOrientation.wdOrientLandscape)
            {
                nValue = nWidth;
                nWidth = nHeight;
                nHeight = nValue;
            }

            double nDocWidth = 612.0;
            double nDocHeight = 792.0;
            // Same section rule as ReadNativePageSetup. If reading the size throws, the comparison
            // uses 612 by 792.
            Word.PageSetup poPageSetup = pSection >= 1 && pSection <= oDoc.Sections.Count && oDoc.Sections.Count != 1 ? oDoc.Sections[pSection].PageSetup : oDoc.PageSetup;
            try
            {
                nDocWidth = poPageSetup.PageWidth;
                nDocHeight = poPageSetup.PageHeight;
            }
            catch { ; }

            // A difference of less than 2 in both sides counts as the same size. For example,
            // 612.5 against 612 is unchanged.
            if (Math.Abs(nWidth - nDocWidth) < 2 && Math.Abs(nHeight - nDocHeight) < 2)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Whether the document's own page size is used for output
    /// </summary>
    internal bool UsesNativePageSize()
    {
        // The document's own setup always uses its native size. Otherwise, plot size type 0 means
        // native.
        if (m_epbPageSetupType == pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL)
        {
            return true;
        }
        int nPlotSizeType = GetInt("PlotSizeType");
        return nPlotSizeType == 0;
    }

    /// <summary>
    /// Get the selected paper size turned to the orientation of the section
    /// </summary>
    internal void GetOrientedPaperSize(WordNativeDoc pNativeDoc, int pSection, out double pWidth, out double pHeight)
    {
        Word._Document oDoc = pNativeDoc.WordDocument;
        Word.PageSetup poPageSetup;
        if (pSection >= 1 && pSection <= oDoc.Sections.Count && oDoc.Sections.Count != 1)
        {
            // Per Section Page layout
            poPageSetup = oDoc.Sections[pSection].PageSetup;
        }
        else
        {
            poPageSetup = oDoc.PageSetup;
        }

        double nWidth = GetDouble("PaperWidth");
        double nHeight = GetDouble("PaperHeight");
        Word.WdOrientation eDocOrientation = Word.WdOrientation.wdOrientPortrait;
        try
        {
            eDocOrientation = poPageSetup.Orientation;
        }
        catch { ; }

        // The stored 0 or 1 maps back to portrait or landscape, the same mapping
        // ReadNativePageSetup writes.
        Word.WdOrientation eOrientation = (Word.WdOrientation)GetInt("PageOrientation");
        // Width and height are swapped when the section's orientation differs from the selected
        // one. If reading the orientation throws, the section is taken as portrait.
        if (eDocOrientation != eOrientation)
        {
            double nValue = nWidth;
            nWidth = nHeight;
            nHeight = nValue;
        }
        pWidth = nWidth;
        pHeight = nHeight;
    }

    /// <summary>
    /// Search the printer forms for one matching the first section's page size
    /// </summary>
    public int FindMatchingMedia(WordNativeDoc pNativeDoc)
    {
        Word._Document oDoc;
        Word.PageSetup poPageSetup;
        double nHeight, nWidth;
        bool wordMediaFound;
        int iResult;

        try
        {
            oDoc = pNativeDoc.WordDocument;
            // Always checks the first section, whatever section is currently selected.
            poPageSetup = oDoc.Sections.First.PageSetup;
            nHeight = poPageSetup.PageHeight;
            nWidth = poPageSetup.PageWidth;

            wordMediaFound = false;
            foreach (Media item in mMedias)
            {
                // Form sizes are multiplied by 72 so they can be compared with Word's page sizes.
                double tWidth = item.Width * 72;
                double tHeight = item.Height * 72;

                // A form matches in either orientation when both sides differ by less than 2.
                if ((Math.Abs(nHeight - tHeight) < 2 && Math.Abs(nWidth - tWidth) < 2) ||
                    (Math.Abs(nHeight - tWidth) < 2 && Math.Abs(nWidth - tHeight) < 2))
                {
                    wordMediaFound = true;
                    break;
                }
            }

            // Returns 1 for a match and -1 for no match. It returns 0 when an exception occurs,
            // including when the forms list was never loaded.
            if (wordMediaFound)
            {
                PushbuttonPub.log.Debug(null, "Found Matching Media");
                iResult = 1;
            }
            else
            {
                PushbuttonPub.log.Debug(null, "Matching Media NOT Found");
                iResult = -1;
            }
        }
        catch (Exception ex)
        {
            PushbuttonPub.log.Err(null, null, ex);
            iResult = 0;
        }

        return iResult;
    }

    /// <summary>
    /// Apply the page settings to the document and the printer
    /// </summary>
    public int SaveNativePageSetup(WordNativeDoc pNativeDoc, int pSection, bool pSilent, double pmWidth, JobOpts pPoJobOpts)
    {
        double nValue;
        double nWidth, nHeight;
        double nMarginTop, nMarginBottom, nMarginLeft, nMarginRight;
        int colorSetting;
        int nPaperScaleType;
        Word.WdOrientation eOrientation, eDocOrientation;
        int nOrient;
        int iResult;

        Word._Document oDoc;
        Word.PageSetup poPageSetup;


        try
        {
            PushbuttonPub.log.Begin("BbPbPlusWord.WordPageSetupSaveNativePageSetup()");
            // Zeros stay in place if reading the settings fails partway through, because the inner
            // catch only logs.
            nMarginTop = 0;
            nMarginBottom = 0;
            nMarginLeft = 0;
            nMarginRight = 0;

            nWidth = 0;
            nHeight = 0;

            colorSetting = 0;

            oDoc = pNativeDoc.WordDocument;
            if (pSection >= 1 &&
                pSection <= oDoc.Sections.Count &&
                oDoc.Sections.Count != 1)
            {
                // Per Section Page layout
                poPageSetup = oDoc.Sections[pSection].PageSetup;
            }
            else
            {
                poPageSetup = oDoc.PageSetup;
            }

            PushbuttonPub.log.Debug(null, "Aquired PageSetup Object");

            #region Get Settings from Pushbutton Preferences

            // Any failure inside this block is logged and stops the remaining steps. The section
            // may then be left partly changed.
            try
            {
                nWidth = GetDouble("PaperWidth");
                nHeight = GetDouble("PaperHeight");

                nMarginTop = GetDouble("PaperMarginTop");
                nMarginBottom = GetDouble("PaperMarginBottom");
                nMarginLeft = GetDouble("PaperMarginLeft");
                nMarginRight = GetDouble("PaperMarginRight");

                colorSetting = GetInt("DrawingColor");

                // Correct Drawing Color Setting for PBSDK
                if (colorSetting == 3)
                    colorSetting = 1;
                else
                    colorSetting = 2;

                nPaperScaleType = GetInt("PaperScaleType");

                eOrientation = (Word.WdOrientation)GetInt("PageOrientation");
                eDocOrientation = poPageSetup.Orientation;

                // The job receives 0 for a portrait section and 3 for any other orientation.
                if (eDocOrientation == Word.WdOrientation.wdOrientPortrait)
                    nOrient = 0;
                else
                    nOrient = 3;

                // Set Drawing Size for Output.
                if (nPaperScaleType == 1)
                {
                    // Reorient the page based on what's local
                    if (eOrientation == Word.WdOrientation.wdOrientLandscape)
                    {
                        nValue = nWidth;

                        nWidth = nHeight;
                        nHeight = nValue;
                    }

                    PushbuttonPub.SetPrinterPageSizeEx(nWidth, nHeight, 0, 1200, colorSetting);

                    // Lets pending window messages run after the printer size change and before
                    // Word is changed.
                    System.Windows.Forms.Application.DoEvents();

                    poPageSetup.PaperSize = Word.WdPaperSize.wdPaperLetter;
                    poPageSetup.PageWidth = (float)nWidth;
                    poPageSetup.PageHeight = (float)nHeight;
                    poPageSetup.Orientation = Word.WdOrientation.wdOrientPortrait;

                    pPoJobOpts.Orient = 0;
                    pPoJobOpts.Width = nWidth;
                    pPoJobOpts.Height = nHeight;
                }
                else if (UsesNativePageSize())
                {
                    PushbuttonPub.log.Debug(null, "Using Native PageSize");

                    double pageHeight = poPageSetup.PageHeight;
                    double pageWidth = poPageSetup.PageWidth;

                    // Reorient the page based on what the document is
                    if (pageWidth > pageHeight)
                    {
                        // Word isn't reporting the right values.
                        nHeight = pageWidth;
                        nWidth = pageHeight;
                    }
                    else
                    {
                        nHeight = pageHeight;
                        nWidth = pageWidth;
                    }

                    if (eDocOrientation == Word.WdOrientation.wdOrientLandscape)
                    {
                        nValue = nWidth;

                        nWidth = nHeight;
                        nHeight = nValue;
                    }

                    pPoJobOpts.Orient = nOrient;
                    pPoJobOpts.Width = nWidth;
                    pPoJobOpts.Height = nHeight;

                    bool wordMediaFound = false;
                    // Search for matching media
                    foreach (Media item in mMedias)
                    {
                        double tWidth = item.Width * 72;
                        double tHeight = item.Height * 72;

                        if ((Math.Abs(nHeight - tHeight) < 2 && Math.Abs(nWidth - tWidth) < 2) ||
                            (Math.Abs(nHeight - tWidth) < 2 && Math.Abs(nWidth - tHeight) < 2))
                        {
                            wordMediaFound = true;
                            break;
                        }
                    }

                    if (wordMediaFound)
                    {
                        PushbuttonPub.log.Debug(null, "Found Matching Media");
                        PushbuttonPub.SetDrawingColor(colorSetting);
                    }
                    else
                    {
                        PushbuttonPub.log.Debug(null, "Matching Media NOT Found");
                        // Make sure custom paper size gets setup correctly
                        PushbuttonPub.SetPrinterPageSizeEx(nWidth, nHeight, 0, 1200, colorSetting);
                    }

                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    PushbuttonPub.log.Debug(null, "NOT Using Native PageSize");
                    // Reorient the page based on what's local
                    if (eDocOrientation != eOrientation)
                    {
                        nValue = nWidth;

                        nWidth = nHeight;
                        nHeight = nValue;
                    }

                    pPoJobOpts.Orient = nOrient;
                    pPoJobOpts.Width = nWidth;
                    pPoJobOpts.Height = nHeight;

                    PushbuttonPub.SetPrinterPageSizeEx(nWidth, nHeight, 0, 1200, colorSetting);

                    System.Windows.Forms.Application.DoEvents();

                    // Waits two seconds after the printer size change before the margins are
                    // applied.
                    System.Threading.Thread.Sleep(2000);
                }

                // Margins from the settings are applied only when standard margins are off.
                if (!GetBool("UseStandardMargins"))
                {
                    if (nWidth > poPageSetup.LeftMargin + poPageSetup.RightMargin)
                    {
                        poPageSetup.LeftMargin = (float)nMarginLeft;
                        poPageSetup.RightMargin = (float)nMarginRight;
                    }
                    else
                    {
                        poPageSetup.LeftMargin = (float)nMarginLeft;
                        poPageSetup.RightMargin = (float)nMarginRight;
                    }

                    if (nHeight > poPageSetup.TopMargin + poPageSetup.BottomMargin)
                    {
                        poPageSetup.TopMargin = (float)nMarginTop;
                        poPageSetup.BottomMargin = (float)nMarginBottom;
                    }
                    else
                    {
                        poPageSetup.BottomMargin = (float)nMarginBottom;
                        poPageSetup.TopMargin = (float)nMarginTop;
                    }

                    PushbuttonPub.log.Debug(null, "Margins Set");
                }

                // The gutter width is always applied. A position other than "Left", "Right" or
                // "Top" leaves GutterPos unchanged.
                poPageSetup.Gutter = (float)GetDouble("PaperGutter");

                string strPaterGutterPosition = GetString("PaterGutterPosition");
                switch (strPaterGutterPosition)
                {
                    case "Left":
                        poPageSetup.GutterPos = Word.WdGutterStyle.wdGutterPosLeft;
                        break;
                    case "Right":
                        poPageSetup.GutterPos = Word.WdGutterStyle.wdGutterPosRight;
                        break;
                    case "Top":
                        poPageSetup.GutterPos = Word.WdGutterStyle.wdGutterPosTop;
                        break;
                }
                PushbuttonPub.log.Debug(null, "Gutter Set");

            }
            catch (Exception e)
            {
                PushbuttonPub.log.Log(e.Message);
            }

            #endregion

            // The method returns 0 on every path, success or failure.
            iResult = 0;
        }
        catch (Exception Ex)
        {
            PushbuttonPub.log.Err(null, null, Ex);
            iResult = 0;
        }
        finally
        {
            // Closes the log scope opened by Begin, even after an exception.
            PushbuttonPub.log.End();
        }

        return (iResult);
    }

    /// <summary>
    /// Put back the page size and orientation read from the document
    /// </summary>
    internal void RestoreNativePageSetup(WordNativeDoc pNativeDoc, int pSection)
    {
        try
        {
            Word._Document oDoc = pNativeDoc.WordDocument;
            Word.PageSetup poPageSetup;
            if (pSection >= 1 && pSection <= oDoc.Sections.Count && oDoc.Sections.Count != 1)
            {
                // Per Section Page layout
                poPageSetup = oDoc.Sections[pSection].PageSetup;
            }
            else
            {
                poPageSetup = oDoc.PageSetup;
            }

            // Only values that differ are written back. Width and height are restored only for a
            // custom paper size, and all errors are ignored.
            if ((int)poPageSetup.PaperSize != m_iNativePaperSize)
            {
                poPageSetup.PaperSize = (Word.WdPaperSize)m_iNativePaperSize;
            }
            if ((int)poPageSetup.Orientation != m_iNativeOrientation)
            {
                poPageSetup.Orientation = (Word.WdOrientation)m_iNativeOrientation;
            }
            if (m_iNativePaperSize == (int)Word.WdPaperSize.wdPaperCustom)
            {
                poPageSetup.PageHeight = m_fNativePageHeight;
                poPageSetup.PageWidth = m_fNativePageWidth;
            }
        }
        catch (Exception)
        {    // Ignore
        }
    }

    /// <summary>
    /// Set Current Native Doc Page Setup
    /// </summary>
    internal void SetCurrentPageSetup(WordNativeDoc pNativeDoc)
    {
        if (pNativeDoc != null)
        {
            string[] strData = new string[2];
            string strUsePageSetup = GetString("UsePageSetup");
            string strGlobalPageSetup = GetString("GlobalPageSetupSelected");

            // The type is derived from the selection code: "0" is the document's own setup, "2" is
            // global, and anything else is custom.
            if (strUsePageSetup == "0")
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_ORIGINAL;
            }
            else if (strUsePageSetup == "2")
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_GLOBAL;
            }
            else
            {
                m_epbPageSetupType = pbPageSetupTypeEnu.E_PBPSTYPE_CUSTOM;
            }
            strData[0] = strUsePageSetup;
            strData[1] = strGlobalPageSetup;

            // Stored as the two-slot array that LoadCurrentPageSetup reads at the next Initialize.
            // A null document skips both the type change and the write.
            pNativeDoc.SetNativeData("PltSel", strData);
        }
    }

    #endregion

}
