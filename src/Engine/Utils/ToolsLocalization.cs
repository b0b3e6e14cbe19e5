using System;

namespace Engine.Utils
{
	/// <summary>
	/// Texts of the editing tools, by group (the class that shows them) and text.
	/// </summary>
	public static class ToolsLocalization
	{
		/// <summary>
		/// Returns the text in the language of the tools. The library has no translations, so this is
		/// the text as written.
		/// </summary>
		public static string Translate( string group, string text )
		{
			return text;
		}
	}
}
