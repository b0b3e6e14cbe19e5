using System;
using System.ComponentModel;

namespace Engine.Utils
{
	/// <summary>
	/// A display name that ToolsLocalization translates, given with the group its text belongs to.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Event )]
	public class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		string group;

		public LocalizedDisplayNameAttribute( string displayName, string group )
			: base( displayName )
		{
			this.group = group;
		}

		public override string DisplayName
		{
			get { return ToolsLocalization.Translate( group, DisplayNameValue ); }
		}
	}

	/// <summary>
	/// A category that ToolsLocalization translates, given with the group its text belongs to.
	/// </summary>
	[AttributeUsage( AttributeTargets.All )]
	public class LocalizedCategoryAttribute : CategoryAttribute
	{
		string group;

		public LocalizedCategoryAttribute( string category, string group )
			: base( category )
		{
			this.group = group;
		}

		protected override string GetLocalizedString( string value )
		{
			return ToolsLocalization.Translate( group, value );
		}
	}

	/// <summary>
	/// A description that ToolsLocalization translates, given with the group its text belongs to.
	/// </summary>
	[AttributeUsage( AttributeTargets.All )]
	public class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		string group;

		public LocalizedDescriptionAttribute( string description, string group )
			: base( description )
		{
			this.group = group;
		}

		public override string Description
		{
			get { return ToolsLocalization.Translate( group, DescriptionValue ); }
		}
	}
}
