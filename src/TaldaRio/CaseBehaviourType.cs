/*
 * The choice of letter case: none, lower or upper.
 */
namespace TaldaRio {
	public enum CaseBehaviourType {
	    None,
	    Lower,
	    Upper
	}
}
