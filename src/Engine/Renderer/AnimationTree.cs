/*
 * An animation tree: a set of blocks (animation sources, parameters, blends, transitions, the
 * output ...) read from a text block. Each child of the text block is one block: its name is the
 * block type as registered in AnimationTreeManager, its data, attributes and children are the
 * block's settings. A tree made for a mesh object takes its blocks from a loaded template.
 */
using System;
using System.Collections.Generic;
using Engine.Utils;

namespace Engine.Renderer
{
	public sealed class AnimationTree
	{
		MeshObject meshObject;
		List<Block> blocks = new List<Block>();

		/////////////////////////////////////////

		/// <summary>
		/// A block of the tree. Block types are registered by name in AnimationTreeManager.
		/// </summary>
		public abstract class Block
		{
			internal AnimationTree owner;
			internal TextBlock data;
		}

		public sealed class OutputBlock : Block { }
		public sealed class TransitionBlock : Block { }
		public sealed class AnimationSourceBlock : Block { }
		public sealed class ParameterBlock : Block { }
		public sealed class Direction8SidesBlock : Block { }
		public sealed class LookAtBlock : Block { }
		public sealed class TriggerBlock : Block { }
		public sealed class SumBlock : Block { }
		public sealed class BlendBlock : Block { }

		/////////////////////////////////////////

		/// <param name="meshObject">The mesh object the tree animates; null for a template.</param>
		public AnimationTree( MeshObject meshObject )
		{
			this.meshObject = meshObject;
		}

		/// <summary>
		/// Reads the blocks from a text block. Fails on a block whose type is not registered.
		/// </summary>
		public bool Load( TextBlock block, out string error )
		{
			List<Block> loaded = new List<Block>();
			foreach( TextBlock child in block.Children )
			{
				Type type = AnimationTreeManager.Instance.GetBlockType( child.Name );
				if( type == null )
				{
					error = string.Format( "AnimationTree: Load: Unknown block type \"{0}\".", child.Name );
					return false;
				}

				Block item = (Block)Activator.CreateInstance( type, true );
				item.owner = this;
				item.data = child;
				loaded.Add( item );
			}

			blocks = loaded;
			error = null;
			return true;
		}

		/// <summary>
		/// Makes the blocks of this tree copies of the template's blocks.
		/// </summary>
		public void ApplyTemplate( AnimationTree template )
		{
			List<Block> copies = new List<Block>( template.blocks.Count );
			foreach( Block block in template.blocks )
			{
				Block item = (Block)Activator.CreateInstance( block.GetType(), true );
				item.owner = this;
				item.data = block.data;
				copies.Add( item );
			}
			blocks = copies;
		}
	}
}
