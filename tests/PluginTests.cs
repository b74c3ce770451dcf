using System.Windows.Forms;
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
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\Mirilix Software", false);
		WordConversionSettings oSettings = new WordConversionSettings();
		Assert.Equal("Contents", oSettings.GetString("BookmarksType"));
		Assert.Equal(1, oSettings.GetInt("WhatToPlot"));
		Assert.True(oSettings.GetBool("PromptForFileName"));
		Assert.Equal(75, oSettings.GetInt("ImageJpegQuality"));

		oSettings.SetString("WhatToPlot", "2");
		oSettings.Set("ImageJpegQuality", 50);
		Assert.Equal(0, oSettings.Update());
		WordConversionSettings oNext = new WordConversionSettings();
		Assert.Equal(2, oNext.GetInt("WhatToPlot"));
		Assert.Equal(50, oNext.GetInt("ImageJpegQuality"));
		Assert.Equal(50, oNext.GetJobOptsCopy().JpegQuality);

		oNext.SetString("PlotPages", "3-4");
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

		PushbuttonTextBox oText = new PushbuttonTextBox { Text = "wide", Data = 7 };
		m_oHost.Plugin.OnTextFormat(oText);
		Assert.Equal("0", oText.Text);
		Assert.Equal(0, oText.Data);

		TextBox oPlain = new TextBox { Text = "wide" };
		m_oHost.Plugin.OnTextFormat(oPlain);
		Assert.Equal("0", oPlain.Text);
	}
}
