/*
 * Declares the contract that model format plugins implement. Load turns a virtual file into a
 * ModelImportSceneSource and reports problems through errorString. The Save overloads write either
 * a whole Mesh or a set of loose geometry pieces to a real file path, and
 * IsSupportedExportToFormat says which extensions those writers accept. A class-level attribute
 * carries the list of file extensions a plugin handles.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer.ModelImporting
{
	/// <summary>
	/// Defines a class to import or export model file formats.
	/// </summary>
	public abstract class ModelImportLoader
	{
		public abstract ModelImportSceneSource Load( string virtualFileName, bool needToLoadAnimations, double frameStep, out string errorString );

		public abstract bool IsSupportedExportToFormat( string extension );
		public abstract bool Save( Mesh mesh, string realFileName );

		/// <summary>
		/// Holds one piece of geometry for the collection-based Save overload: vertex and index
		/// buffers, a transform and a name. The parameterless constructor leaves every field at its
		/// default, so callers fill the properties afterwards.
		/// </summary>
		public class SaveGeometryItem
		{
			VertexData vertexData;
			IndexData indexData;
			Vec3 position;
			Quat rotation;
			Vec3 scale;
			string name;

			public SaveGeometryItem()
			{
			}

			public SaveGeometryItem( VertexData vertexData, IndexData indexData, Vec3 position, Quat rotation, Vec3 scale,
				string name )
			{
				this.vertexData = vertexData;
				this.indexData = indexData;
				this.position = position;
				this.rotation = rotation;
				this.scale = scale;
				this.name = name;
			}

			public VertexData VertexData
			{
				get { return vertexData; }
				set { vertexData = value; }
			}

			public IndexData IndexData
			{
				get { return indexData; }
				set { indexData = value; }
			}

			public Vec3 Position
			{
				get { return position; }
				set { position = value; }
			}

			public Quat Rotation
			{
				get { return rotation; }
				set { rotation = value; }
			}

			public Vec3 Scale
			{
				get { return scale; }
				set { scale = value; }
			}

			public string Name
			{
				get { return name; }
				set { name = value; }
			}
		}

		public abstract bool Save( ICollection<SaveGeometryItem> geometry, string realFileName );
	}

	//

	/// <summary>
	/// Specifies the mesh file extensions which can be supported by the plugin.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class ModelImportLoaderExtensionsAttribute : Attribute
	{
		string[] extensions;

		public ModelImportLoaderExtensionsAttribute( string[] extensions )
		{
			// The array is kept by reference, not copied, so later changes to the caller's array
			// show through Extensions.
			this.extensions = extensions;
		}

		public string[] Extensions
		{
			get { return extensions; }
		}
	}
}
