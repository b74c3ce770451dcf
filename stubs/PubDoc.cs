// Stand-in for the Pushbutton PDF host's PubDoc: the document that the plug-in adds PostScript pages,
// bookmarks, links and properties to. The host's converter can't be had; Ghostscript (gs, pdfwrite)
// makes the PDF from the added PostScript files and a pdfmark file of the rest.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Mirilix.SDK
{
	public class PubDoc
	{
		private List<string> m_aFiles = new List<string>();
		private StringBuilder m_oMarks = new StringBuilder();

		public int PageOffset { get; set; }
		public int PageCount { get; private set; }
		public string ConverterErrorDescription { get; private set; }

		public string GetTempPsFileName()
		{
			return Path.Combine(Path.GetTempPath(), "pbpub" + Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// Adds a PostScript file of pPageCount pages; 0 on success.
		/// </summary>
		public int AddPage(string pPsFile, int pPageCount, JobOpts pJobOpts, int pFlags)
		{
			if (!File.Exists(pPsFile))
				return (int) AddToPubDocResultEnu.AddPageFails;
			m_aFiles.Add(pPsFile);
			PageCount += pPageCount;
			return 0;
		}

		/// <summary>
		/// An outline entry to page PageCount + PageOffset, with pCount direct children.
		/// </summary>
		public void AddJumpToPageBookmark(string pTitle, int pCount, int pX, int pY, int pZoom)
		{
			Mark("[/Count {0} /Page {1} /View [/XYZ null null null] /Title {2} /OUT pdfmark", pCount, PageCount + PageOffset, Text(pTitle));
		}

		/// <summary>
		/// A link to an address over a rectangle in points from the lower left of page pPage + PageOffset.
		/// </summary>
		public void AddHyperLink(int pPage, double pX1, double pY1, double pX2, double pY2, string pAddress)
		{
			Mark("[/Rect [{0} {1} {2} {3}] /Border [0 0 0] /SrcPg {4} /Action << /S /URI /URI {5} >> /Subtype /Link /ANN pdfmark",
				pX1, pY1, pX2, pY2, pPage + PageOffset, Text(pAddress));
		}

		/// <summary>
		/// A link to page pTargetPage over a rectangle on page pPage, both + PageOffset.
		/// </summary>
		public void AddHyperlink(int pPage, double pX1, double pY1, double pX2, double pY2, int pTargetPage)
		{
			Mark("[/Rect [{0} {1} {2} {3}] /Border [0 0 0] /SrcPg {4} /Page {5} /View [/XYZ null null null] /Subtype /Link /ANN pdfmark",
				pX1, pY1, pX2, pY2, pPage + PageOffset, pTargetPage + PageOffset);
		}

		public void SetDocInfo(string pTitle, string pAuthor, DateTime pCreated, DateTime pModified)
		{
			Mark("[/Title {0} /Author {1} /CreationDate {2} /ModDate {3} /DOCINFO pdfmark", Text(pTitle), Text(pAuthor),
				Text(pCreated.ToString("'D:'yyyyMMddHHmmss")), Text(pModified.ToString("'D:'yyyyMMddHHmmss")));
		}

		public void AddCustomInfo(string pName, string pValue)
		{
			Mark("[{0} cvn {1} /DOCINFO pdfmark", Text(pName), Text(pValue));
		}

		/// <summary>
		/// Asks where to save the PDF: the chosen path, or "" when cancelled.
		/// </summary>
		public string ShowSaveAs(IntPtr pHwnd, string pPath, string pAppName, JobOpts pJobOpts)
		{
			using (SaveFileDialog oDialog = new SaveFileDialog())
			{
				oDialog.Title = pAppName;
				oDialog.Filter = "PDF files (*.pdf)|*.pdf";
				oDialog.InitialDirectory = Path.GetDirectoryName(pPath);
				oDialog.FileName = Path.GetFileName(pPath);
				return oDialog.ShowDialog() == DialogResult.OK ? oDialog.FileName : "";
			}
		}

		/// <summary>
		/// Writes the PDF at pPath with Ghostscript; 0, or a negative pbSaveAsResultEnu with ConverterErrorDescription.
		/// </summary>
		public pbSaveAsResultEnu SaveAs(IntPtr pHwnd, int[] pProductCodes, string pPath, string pAppName)
		{
			string sMarks = GetTempPsFileName() + ".ps";
			try
			{
				File.WriteAllText(sMarks, m_oMarks.ToString(), Encoding.ASCII);
				ProcessStartInfo oStart = new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=pdfwrite -dCompatibilityLevel=1.4 "
					+ Quote("-sOutputFile=" + pPath) + " " + string.Join(" ", m_aFiles.ConvertAll(Quote)) + " " + Quote(sMarks));
				oStart.UseShellExecute = false;
				oStart.RedirectStandardOutput = true;
				oStart.RedirectStandardError = true;
				using (Process oGs = Process.Start(oStart))
				{
					System.Threading.Tasks.Task<string> oErrors = oGs.StandardError.ReadToEndAsync();
					string sOut = oGs.StandardOutput.ReadToEnd() + oErrors.Result;
					oGs.WaitForExit();
					ConverterErrorDescription = sOut.Trim();
					return oGs.ExitCode == 0 ? pbSaveAsResultEnu.Success : pbSaveAsResultEnu.ConversionFailed;
				}
			}
			catch (Exception pErr)
			{
				ConverterErrorDescription = pErr.Message;
				return pbSaveAsResultEnu.ConversionFailed;
			}
			finally
			{
				File.Delete(sMarks);
				m_aFiles.ForEach(File.Delete);
			}
		}

		private static string Quote(string pArg)
		{
			return "\"" + pArg.Replace("\"", "\\\"") + "\"";
		}

		private void Mark(string pFormat, params object[] pArgs)
		{
			m_oMarks.AppendLine(string.Format(CultureInfo.InvariantCulture, pFormat, pArgs));
		}

		/// <summary>
		/// A PostScript string: literal when it is plain ASCII, else UTF-16 in hex.
		/// </summary>
		private static string Text(string pText)
		{
			pText = pText ?? "";
			foreach (char c in pText)
			{
				if (c < 32 || c > 126)
					return "<FEFF" + BitConverter.ToString(Encoding.BigEndianUnicode.GetBytes(pText)).Replace("-", "") + ">";
			}
			return "(" + pText.Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)") + ")";
		}
	}
}
