using System;

namespace Engine
{
	/// <summary>
	/// Whether the engine's logic system offers the type to scripts.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface |
		AttributeTargets.Delegate )]
	public class LogicSystemBrowsableAttribute : Attribute
	{
		bool browsable;

		public LogicSystemBrowsableAttribute( bool browsable )
		{
			this.browsable = browsable;
		}

		public bool Browsable
		{
			get { return browsable; }
		}
	}
}
