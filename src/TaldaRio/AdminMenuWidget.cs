/*
 * Forwards Unity's lifecycle messages to protected virtual hooks. Subclasses override OnAwake,
 * OnStart, OnDie and the other hooks instead of declaring the messages themselves. It also
 * implements the UI update handler, running OnUpdate and OnLateUpdate through HandleUpdate and
 * HandleLateUpdate. It provides a recursive lookup for a child by name and component type as well.
 */
using UnityEngine;

namespace TaldaRio
{
	public class AdminMenuWidget : MonoBehaviour, UI.UITypes.IUpdateHandler
	{
		public void Awake()
		{
			OnAwake();
		}

		protected virtual void OnAwake()
		{
		}

		public void Start()
		{
			OnStart();
		}

		protected virtual void OnStart()
		{
		}

		public void Reset()
		{
			OnReset();
		}

		protected virtual void OnReset()
		{
		}

		public void OnDestroy()
		{
			OnDie();
		}

		protected virtual void OnDie()
		{
		}

		public void OnValidate()
		{
			// Edits made during play mode don't reach OnEditorChanged.
			if (!Application.isPlaying)
			{
				OnEditorChanged();
			}
		}

		protected virtual void OnEditorChanged()
		{
		}

		public void OnEnable()
		{
			OnActiveChanged(true);
		}

		public void OnDisable()
		{
			OnActiveChanged(false);
		}

		protected virtual void OnActiveChanged(bool enable)
		{
		}

		public void OnBecameInvisible()
		{
			OnVisibilityChanged(false);
		}

		public void OnBecameVisible()
		{
			OnVisibilityChanged(true);
		}

		protected virtual void OnVisibilityChanged(bool visible)
		{
		}

		public void OnApplicationPause(bool pause)
		{
			OnPause(pause);
		}

		protected virtual void OnPause(bool pause)
		{
		}

		public bool CanUpdate()
		{
			// Returns false while the object or the component is inactive, so the update handler
			// can skip disabled widgets.
			return isActiveAndEnabled;
		}

		public int GetUpdateOrder()
		{
			return 2147482649;
		}

		public void HandleLateUpdate()
		{
			OnLateUpdate();
		}

		protected virtual void OnLateUpdate()
		{
		}

		public void HandleUpdate()
		{
			OnUpdate();
		}

		protected virtual void OnUpdate()
		{
		}

		public T GetChild<T>(string childName, bool onlyActive = false) where T: Component
		{
			return GetChild<T>(gameObject, childName, onlyActive);
		}

		/// <summary>
		/// Searches depth first: each child is tested, then its whole subtree, before the next
		/// sibling. It returns the first object that has both the given name and a T component. The
		/// parent itself is never tested, and null is returned when nothing matches.
		/// </summary>
		public static T GetChild<T>(GameObject parent, string childName, bool onlyActive = false) where T : Component
		{
			foreach (Transform child in parent.transform)
			{
				var component = child.GetComponent<T>();
				if (component && child.gameObject.name == childName)
				{
					return component;
				}

				if (child.gameObject != null)
				{
					component = GetChild<T>(child.gameObject, childName, onlyActive);
					if (component != null)
					{
						return component;
					}
				}
			}
			return null;
		}
	}
}
