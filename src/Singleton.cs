using System;
using UnityEngine;

/// <summary>
/// Exactly one component of type T is kept across scene loads. It is created lazily by Instance, or
/// taken from the first component to run Awake.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : class {
	#region Properties
	static bool createdOnce = false;
	static Singleton<T> instance = null;
	#endregion

	#region Methods
	#region Events
	public static event Action InstanceCreated;
	#endregion

	#region Properties
	/// <summary>
	/// Returns null once the instance has been destroyed, so callers must expect null late in the
	/// application's lifetime.
	/// </summary>
	public static T Instance {
		get {
			if (instance == null) {
				if (createdOnce) {
					// This probably means that the instance has been released previously
					// in OnDestroy. User shouldn't create more instances after OnDestroy
					// because they will be treated as duplicates in Awake.
					return null;
				}

				var gameObject = new GameObject(typeof(T).ToString() + " Object");
				DontDestroyOnLoad(gameObject);
				instance = gameObject.AddComponent(typeof(T)) as Singleton<T>;
				createdOnce = true;
			}

			return instance as T;
		}
	}

	public static bool IsAlive { get { return instance != null; } }
	#endregion

	/// <summary>
	/// Any later copy destroys its own GameObject before OnAwake, so subclasses initialise only
	/// once.
	/// </summary>
	private void Awake() {
		if (instance == null) {
			instance = this;
			createdOnce = true;
			DontDestroyOnLoad(gameObject);
		} else if (instance != this) {
			Debug.Log("Destroying a duplicate " + typeof(T).ToString() + " object");
			Destroy(gameObject);
			return; // Don't call OnAwake for a duplicate
		}

		OnAwake();

		// Notify instance created
		if (InstanceCreated != null) {
			InstanceCreated();
		}
	}

	protected virtual void OnAwake() { }

	/// <summary>
	/// OnPreDestroy runs for duplicates as well, not only for the live instance.
	/// </summary>
	private void OnDestroy() {
		OnPreDestroy();

		// When the last instance of the singleton is destroyed
		// (typically when the application exits) release the
		// the singleton object too.
		if (instance == this) {
			instance = null;
			// Don't cleanup createdOnce. It could be that the singleton was
			// released but its gameObject still lingers on for a while longer.
			// Setting createdOnce to false may lead to duplicate instances
			// created destroying the normally created last one.
		}
	}

	protected virtual void OnPreDestroy() { }
	#endregion
}
