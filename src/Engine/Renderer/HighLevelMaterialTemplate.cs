/*
 * Pairs a registered template name with the HighLevelMaterial subclass that CreateMaterial and
 * Clone instantiate by reflection; ToString returns the name for display.
 */
using System;
using Engine.Renderer;

namespace Engine.Renderer
{
	public sealed class HighLevelMaterialTemplate
	{
		string name;
		Type classType;

		//

		internal HighLevelMaterialTemplate( string name, Type classType )
		{
			this.name = name;
			this.classType = classType;
		}

		/////////////////////////////////////////

		public string Name
		{
			get { return name; }
		}

		public Type ClassType
		{
			get { return classType; }
		}

		public override string ToString()
		{
			return name;
		}
	}
}
