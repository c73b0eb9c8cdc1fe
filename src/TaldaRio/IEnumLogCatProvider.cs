/*
 * A log category provider whose categories come from an enum type, with a default enabled flag per
 * category.
 */
using System;

namespace TaldaRio {
	public interface IEnumLogCatProvider : ILogCatProvider, ILogProfileProvider {
		Type GetEnumCategories();

		bool IsDefaultEnabled(Enum category);
	}
}
