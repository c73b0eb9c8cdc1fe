/*
 * An object that writes itself to a Hashtable and reads itself back from one.
 */
using System.Collections;

namespace TaldaRio {

	public interface ISerializeableObject {

		Hashtable Serialize();
		void Deserialize(Hashtable hash);
    }
}
