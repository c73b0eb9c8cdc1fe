/*
 * Supplies LogCatItem log categories and, through inheritance, log profiles.
 */
using System.Collections.Generic;

namespace TaldaRio {
	public interface ILogCatProvider : ILogProfileProvider {
		List<LogCatItem> GetCategories();
	}
}
