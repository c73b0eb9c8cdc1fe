/*
 * Lists the shout keys that a shouter bank definition provides.
 */
using System.Collections.Generic;

namespace TaldaRio {
	public interface IShouterBankDefinition {
		List<string> GetKeys();
	}
}
