/*
 * Checks the plug-in's parts that make no PDF: settings kept in the current user's registry,
 * number formatting of text boxes, Word events written to the log, and where ConvertToPDF stops.
 * The tests take the Host fixture directly, so each clears only what it relies on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using Mirilix.Utilities.GUI;
using Xunit;

[Collection("Host")]
public class PluginTests
{
	private readonly Host m_oHost;

	public PluginTests(Host pHost)
	{
		m_oHost = pHost;
	}

	[Fact]
	public void ConversionSettingsComeFromTheRegistryAndGoBack()
	{
		// Removing the key makes every read fall back to defaults; false keeps a missing key from
		// throwing.
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\Mirilix Software", false);
		Assert.Equal("0", WordConversionSettings.ReadRegistryValue("ShowPapersizeWarning", "0"));
		WordConversionSettings oSettings = new WordConversionSettings();
		Assert.Equal("Contents", oSettings.GetString("BookmarksType"));
		Assert.Equal(1, oSettings.GetInt("WhatToPlot"));
		Assert.True(oSettings.GetBool("PromptForFileName"));
		Assert.Equal(75, oSettings.GetInt("ImageJpegQuality"));

		oSettings.SetString("WhatToPlot", "2");
		oSettings.Set("ImageJpegQuality", 50);
		// Update returns 0 here, and a fresh instance reading 2 and 50 shows the values went
		// through the registry.
		Assert.Equal(0, oSettings.Update());
		WordConversionSettings oNext = new WordConversionSettings();
		Assert.Equal(2, oNext.GetInt("WhatToPlot"));
		Assert.Equal(50, oNext.GetInt("ImageJpegQuality"));
		Assert.Equal(50, oNext.GetJobOptsCopy().JpegQuality);

		oNext.SetString("PlotPages", "3-4");
		// Restore drops the unsaved "3-4" and goes back to "1".
		oNext.Restore();
		Assert.Equal("1", oNext.GetString("PlotPages"));
	}

	[Fact]
	public void OnTextFormatKeepsNumbersAndZeroesText()
	{
		PushbuttonTextBox oNumber = new PushbuttonTextBox { Text = "2.50" };
		m_oHost.Plugin.OnTextFormat(oNumber);
		Assert.Equal("2.5", oNumber.Text);
		Assert.Equal(2.5, oNumber.Data);

		// Non-numeric text becomes 0 in both Text and Data, replacing the earlier 7.
		PushbuttonTextBox oText = new PushbuttonTextBox { Text = "wide", Data = 7 };
		m_oHost.Plugin.OnTextFormat(oText);
		Assert.Equal("0", oText.Text);
		Assert.Equal(0, oText.Data);

		TextBox oPlain = new TextBox { Text = "wide" };
		m_oHost.Plugin.OnTextFormat(oPlain);
		Assert.Equal("0", oPlain.Text);
	}

	[Fact]
	public void WordEventsReachTheHostThroughThePlugin()
	{
		m_oHost.CloseAll();
		WordNativeDoc oDoc = m_oHost.Open("report.xml");
		// The added blank document is logged under its default name Document1.
		oDoc.WordDocument.Application.Documents.Add();
		((Document) oDoc.WordDocument).Save();
		string sLog = File.ReadAllText(Host.LogFile);
		Assert.Contains("Document opened: " + Host.Data("report.xml"), sLog);
		Assert.Contains("Document opened: Document1", sLog);
		Assert.Contains("Document saved: " + Host.Data("report.xml"), sLog);
	}

	[Fact]
	public void ConvertStopsWithoutDocumentOnProtectionAndAtTheLicenceCheck()
	{
		m_oHost.CloseAll();
		Assert.False(m_oHost.Plugin.ConvertToPDF(IntPtr.Zero));

		m_oHost.Open("protected.xml");
		bool bResult = true;
		// Answer closes the protection message and returns its caption; the result stays false.
		Assert.Equal("Pushbutton PDF", Host.Answer(() => bResult = m_oHost.Plugin.ConvertToPDF(IntPtr.Zero)));
		Assert.False(bResult);
		Assert.Contains("MSG_ERR_PROTECTED_DOCUMENT", File.ReadAllText(Host.LogFile));

		WordNativeDoc oDoc = m_oHost.Open("report.xml");
		Assert.Same(oDoc, m_oHost.Plugin.GetActiveDoc());
		// locked while the host runs a batch
		m_oHost.Plugin.SetBatchEnabled();
		Assert.False(m_oHost.Plugin.ConvertToPDF(IntPtr.Zero));
		m_oHost.Plugin.ResetBatchEnabled();
		// With the batch lock off, conversion still ends at the registration check, logged as Not
		// registered, and writes no PDF beside the data.
		Assert.False(m_oHost.Plugin.ConvertToPDF(IntPtr.Zero));
		Assert.False(File.Exists(Host.Data("report.pdf")));
		Assert.Contains("Not registered", File.ReadAllText(Host.LogFile));
	}
}
