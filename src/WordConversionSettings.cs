/*
 * Keeps a set of conversion settings in step with two per-user registry keys and a job-options
 * object. The constructor calls Reload, which loads named values from a fixed key and from a
 * second key whose path comes from the "BrewRegPath" setting, filling in defaults, and then copies
 * the job options into the settings. Update goes the other way: it writes the same names back to
 * both keys, copies settings into the job options and saves them. The shared rkey field holds
 * whichever key is open, so the GetValFromReg and SetValToReg helpers only work between opening
 * and closing a key. Two static helpers read or write single values under the fixed key on their
 * own.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Mirilix.SDK;

public class WordConversionSettings : Mirilix.SDK.AConversionSettings
{
    /// <summary>
    /// Registry path under the current user for the first group of values; the static helpers use
    /// it too.
    /// </summary>
    private const string REG_PATH = "Software\\Mirilix Software\\Pushbutton PDF\\Office\\Word";

    /// <summary>
    /// Set to the key being read or written before the helper calls; it is closed after each group
    /// but not reset to null.
    /// </summary>
    private RegistryKey rkey = null;
    
    public WordConversionSettings()
	{
		Reload();
	}
    
    /// <summary>
    /// Returns 0 on success and -1 after logging if any step throws; registry writes made before
    /// the failure stay in place.
    /// </summary>
    public override int Update()
{
       try
       {
            UpdateSettings();
            rkey = Registry.CurrentUser.CreateSubKey(REG_PATH);
            if (rkey != null)
            {
                SetValToReg("TransferHyperlinks");
                SetValToReg("TransferFileProperties");
                SetValToReg("TransferBookmarks");
                SetValToReg("BookmarksType");
                SetValToReg("BookmarksHeading");
                SetValToReg("WhatToPlot");
                SetValToReg("PrintMarkup");
                SetValToReg("EnableBookmarks");
                SetValToReg("IncludeModel");
                SetValToReg("UseLastFolder");
                SetValToReg("LastFolder");
                SetValToReg("ProjectsFolder");
                SetValToReg("PlotPages");
                SetValToReg("UseAbsolutePages");
                rkey.Close();
            }
			
            // The second key path is read from the settings rather than fixed, so both Update and
            // Reload depend on it holding a usable path.
            string sBrewRegPath = GetString("BrewRegPath");
            rkey = Registry.CurrentUser.CreateSubKey(sBrewRegPath);
            if (rkey != null)
            {
                SetValToReg("OpenInViewer");
                SetValToReg("LineQuality");
                SetValToReg("PromptForFileName");
                SetValToReg("DeleteTargetPs");
                SetValToReg("DefaultFileType");
                SetValToReg("ColorDepth");
                rkey.Close();
            }
			
            // These names must match the ones used with Set in Reload exactly, spelling included,
            // or a value would not make the round trip between settings and job options.
            m_oJobOpts.ImageCompression = GetInt("ImageCompType");
            m_oJobOpts.JpegQuality = GetInt("ImageJpegQuality");
            m_oJobOpts.ImageResolution = GetInt("ImageResDPI");
            m_oJobOpts.ImageAliasingText = GetInt("ImageAliasText");
            m_oJobOpts.ImageAliasingGraphics = GetInt("ImageAliadGraphics");
            m_oJobOpts.LineMergeOn = GetBool("LineMergeOn");
            m_oJobOpts.BlendMode = GetInt("LineMergeBlendMode");
            m_oJobOpts.BlendAlpha = GetDouble("LineMergeAlpha");
            m_oJobOpts.PDFPostProcess = GetBool("PDFPostProcess");
            m_oJobOpts.PDFVersion = GetInt("PDFVersion");
            m_oJobOpts.PDFProcessMasks = GetBool("PDFProcessMask");
            m_oJobOpts.PDFFixStripedImages = GetBool("PDFFixStripedImags");
            m_oJobOpts.PDFOptimizeSolidColorImages = GetBool("PDFOptimizeSolidImages");
            m_oJobOpts.PDFRemoveTextClipping = GetBool("PDFTextClippingRemove");
            // Save runs only after every field has been assigned, so a throw above leaves the job
            // options unsaved.
            m_oJobOpts.Save();
        }
        catch (System.Exception ex)
        {
            Mirilix.SDK.PushbuttonPub.log.Err("PbWord.WordConversionSettings.Update()", null, ex);
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Logs and swallows any exception, so callers get no sign of failure.
    /// </summary>
    public override void Restore()
    {
        try
        {
            RestoreSettings();
        }
        catch (System.Exception ex)
        {
            Mirilix.SDK.PushbuttonPub.log.Err("PbWord.WordConversionSettings.Restore()", null, ex);
        }
    }

    /// <summary>
    /// Registry values, or their defaults, are stored first, then the job options are copied in,
    /// and UpdateSettings is called last.
    /// </summary>
    public override void Reload()
    {
        Initialize("Word.plugin");

        rkey = Registry.CurrentUser.CreateSubKey(REG_PATH);
        if (rkey != null)
        {
            GetValFromReg("TransferHyperlinks", "1");
            GetValFromReg("TransferFileProperties", "1");
            GetValFromReg("TransferBookmarks", "1");
            GetValFromReg("BookmarksType", "Contents");
            GetValFromReg("BookmarksHeading", "2");
            GetValFromReg("EnableBookmarks", "1");
            GetValFromReg("WhatToPlot", "1");
            GetValFromReg("PrintMarkup", "0");
            GetValFromReg("IncludeModel", "1");
            // An empty default is still non-null, so an empty string is stored.
            GetValFromReg("UseLastFolder", "");
            GetValFromReg("LastFolder", "");
            GetValFromReg("ProjectsFolder", AConversionSettings.DEFAULT_PROJECTS_FOLDER);
            GetValFromReg("PlotPages", "1");
            GetValFromReg("UseAbsolutePages", "0");
            rkey.Close();
        }

        string sBrewRegPath = GetString("BrewRegPath");
        rkey = Registry.CurrentUser.CreateSubKey(sBrewRegPath);
        if (rkey != null)
        {
            GetValFromReg("OpenInViewer", "1");
            GetValFromReg("LineQuality", "0");
            GetValFromReg("PromptForFileName", "1");
            GetValFromReg("DeleteTargetPs", "1");
            GetValFromReg("DefaultFileType", ".pdf");
            GetValFromReg("ColorDepth", "4");
            rkey.Close();
        }

        Set("ImageCompType", m_oJobOpts.ImageCompression);
        Set("ImageJpegQuality", m_oJobOpts.JpegQuality);
        Set("ImageResDPI", m_oJobOpts.ImageResolution);
        Set("ImageAliasText", m_oJobOpts.ImageAliasingText);
        Set("ImageAliadGraphics", m_oJobOpts.ImageAliasingGraphics);
        Set("LineMergeOn", m_oJobOpts.LineMergeOn);
        Set("LineMergeBlendMode", m_oJobOpts.BlendMode);
        Set("LineMergeAlpha", m_oJobOpts.BlendAlpha);
        Set("PDFPostProcess", m_oJobOpts.PDFPostProcess);
        Set("PDFVersion", m_oJobOpts.PDFVersion);
        Set("PDFProcessMask", m_oJobOpts.PDFProcessMasks);
        Set("PDFFixStripedImags", m_oJobOpts.PDFFixStripedImages);
        Set("PDFOptimizeSolidImages", m_oJobOpts.PDFOptimizeSolidColorImages);
        Set("PDFTextClippingRemove", m_oJobOpts.PDFRemoveTextClipping);
        UpdateSettings();
    }

    /// <summary>
    /// A missing name returns defVal; a value stored as a non-string type, such as a DWORD 1 under
    /// "TransferHyperlinks", makes the cast throw, so the default "1" is used instead. Set is
    /// skipped only when the result is null.
    /// </summary>
    private void GetValFromReg(string key, object defVal)
    {
        string sValue = null;
        try
        {
            sValue = (string)rkey.GetValue(key, defVal);
        }
        catch (System.Exception)
        {
            sValue = (string)defVal;
        }
        if (sValue != null)
        {
            Set(key, sValue);
        }
    }

    /// <summary>
    /// A null setting is skipped, which leaves the existing registry value unchanged; write errors
    /// are ignored.
    /// </summary>
    private void SetValToReg(string key)
    {
        string sValue = GetString(key);
        if (sValue != null)
        {
            try
            {
                rkey.SetValue(key, sValue);
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Opens the key read-only without creating it, so a missing key yields defVal; the string cast
    /// is not guarded here.
    /// </summary>
    static public string ReadRegistryValue(string key, string defVal)
    { 
        string ret = defVal;
        RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_PATH);
        if (rk != null)
        {
            ret = (string)rk.GetValue(key, defVal);
            rk.Close();
        }
        return ret;
    }

    /// <summary>
    /// Creates the key if it is absent; exceptions reach the caller.
    /// </summary>
    static public void WriteRegistryValue(string key, string value) {
        RegistryKey rk = Registry.CurrentUser.CreateSubKey(REG_PATH);
        if (rk != null)
        {
            rk.SetValue(key, value);
            rk.Close();
        }
    }
	
}
