using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using Mirilix.SDK;

/// <summary>
/// Does the Pushbutton PDF host's part, and no more: starts Word (the stand-in), hands it to the plug-in
/// as the host does when Word starts, opens the document named on the command line, presses Convert and quits Word.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		// Exit codes: 2 for wrong usage, 1 when Convert returns false, 0 when it returns true.
		if (args.Length != 1)
		{
			Console.Error.WriteLine("usage: MireViaExample.exe DOCUMENT.xml");
			return 2;
		}
		Microsoft.Office.Interop.Word.Application oWord = new Microsoft.Office.Interop.Word.Application();
		WordPlugin oPlugin = new WordPlugin(new int[] { 1 });
		// The plug-in gets Word before any document is open, as the host does at start-up.
		oPlugin.Initialize(oWord);

		try
		{
			object oFile = args[0];
			object m = Type.Missing;
			Document oDoc = oWord.Documents.Open(ref oFile, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
			Console.WriteLine("Opened " + oDoc.FullName);

			bool bResult = oPlugin.ConvertToPDF(IntPtr.Zero);
			string sPdf = Path.ChangeExtension(oDoc.FullName, ".pdf");
			Console.WriteLine("Convert returned " + bResult);
			if (File.Exists(sPdf))
				Console.WriteLine("PDF: " + sPdf);
			else
				Console.WriteLine("No PDF was made (this build's licence check, PushbuttonPub.ShowRegister, refuses); see the log.");
			Console.WriteLine("Log: " + PushbuttonPub.log.FileName);
			return bResult ? 0 : 1;
		}
		finally
		{
			// This also runs when Open throws, so Word is always quit.
			oPlugin.QuitApp();
		}
	}
}
