/*
 * Declares an empty abstract base type with no members of its own.
 */
namespace TaldaRio {
	public abstract class NodeActionConfig { }
}
