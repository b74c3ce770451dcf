namespace Mirilix.MireVia.Properties
{
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Mirilix.MireVia.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		internal static System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string FileAccessError
		{
			get { return ResourceManager.GetString("MSG_ERR_FILE_ACCESS_ERROR", resourceCulture); }
		}

		internal static string NoLogError
		{
			get { return ResourceManager.GetString("MSG_ERR_NO_LOG", resourceCulture); }
		}

		internal static string ProtectedDocumentError
		{
			get { return ResourceManager.GetString("MSG_ERR_PROTECTED_DOCUMENT", resourceCulture); }
		}

		internal static string ReaderNotInstalledError
		{
			get { return ResourceManager.GetString("MSG_ERR_READER_NOT_INSTALLED", resourceCulture); }
		}

		internal static string UnknownError
		{
			get { return ResourceManager.GetString("MSG_ERR_UNKNOWN_ERROR", resourceCulture); }
		}

		internal static string CustomPageSizeWarning
		{
			get { return ResourceManager.GetString("MSG_WARN_CUSTOM_PAGESIZE", resourceCulture); }
		}

		internal static string NotProcessBookmarksWarning
		{
			get { return ResourceManager.GetString("MSG_WARN_NOT_PROCESS_BOOKMARKS", resourceCulture); }
		}

		internal static string NoVersionMessage
		{
			get { return ResourceManager.GetString("MsgNoVersion", resourceCulture); }
		}

		internal static string ProgressPlotMessage
		{
			get { return ResourceManager.GetString("MsgProgressPlot", resourceCulture); }
		}

		internal static string ProgressPlottingRangeMessage
		{
			get { return ResourceManager.GetString("MsgProgressPlottingRange", resourceCulture); }
		}
	}
}
