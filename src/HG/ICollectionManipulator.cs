using System;

namespace HG {
	/// <summary>
	/// A disposable object that raises OnRefreshRequired when its collection must be refreshed.
	/// </summary>
	public interface ICollectionManipulator : IDisposable {
		event Action OnRefreshRequired;
	}
}
