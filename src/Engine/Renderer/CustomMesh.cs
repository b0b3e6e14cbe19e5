#region Using directives
using System;

using Engine.FileSystem;
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a provider of loading/saving of mesh files.
	/// </summary>
	public abstract class CustomMeshFormatLoader
	{
		/// <summary>
		/// Loads the mesh file.
		/// </summary>
		protected internal abstract bool Load( string virtualFileName, Mesh mesh );

		protected internal abstract bool Save( Mesh mesh, string realFileName );
	}

	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
	public class CustomMeshFormatLoaderExtensionsAttribute : Attribute
	{
		string[] extensions;

		public CustomMeshFormatLoaderExtensionsAttribute( string[] extensions )
		{
			this.extensions = extensions;
		}

		public string[] Extensions
		{
			get { return extensions; }
		}
	}
}
