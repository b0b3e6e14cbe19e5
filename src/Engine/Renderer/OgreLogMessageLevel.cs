/*
 * Levels start at 1, so the default value 0 names no member.
 */
namespace Engine.Renderer
{
	enum OgreLogMessageLevel
	{
		LML_TRIVIAL= 1,
		LML_NORMAL = 2,
		LML_CRITICAL= 3
	}
}
