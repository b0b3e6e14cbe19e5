using System;

namespace Engine.Utils
{
	public static class ResourceUtils
	{
		/// <summary>
		/// Lets the user choose a resource in the editor that hosts the library.
		/// </summary>
		/// <param name="resourceType">The kind of resource: "Texture", "Material", "Skeleton"...</param>
		/// <param name="resourceName">The current choice in; the chosen resource out.</param>
		/// <param name="filter">When not null, tells which resources may be offered.</param>
		/// <returns>Whether the user made a choice.</returns>
		public delegate bool DoUITypeEditorEditValueDelegateType( string resourceType, ref string resourceName,
			Predicate<string> filter );

		/// <summary>
		/// The resource chooser of the editor, which the editor sets. The UITypeEditors of this
		/// library call it.
		/// </summary>
		public static DoUITypeEditorEditValueDelegateType DoUITypeEditorEditValueDelegate;
	}
}
