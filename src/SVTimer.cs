/*
 * Runs one frame-driven timer shared across scenes: each subscriber adds up Time.deltaTime and,
 * once its interval is reached, its handler is called with IntervalElapsed and returns whether to
 * stay subscribed. Subscribers are identified by the opaque handle that AddSubscriber returns, and
 * RemoveSubscriber looks that handle up by reference. Removal is allowed from inside a handler,
 * because Update and RemoveSubscriber share the index of the running callback. Instance creates a
 * persistent object on first use, Awake destroys later timers that are not the active one, and
 * disabling the component sends TimerDisabled to each subscriber.
 */
using UnityEngine;
using System.Collections.Generic;


public class SVTimer : MonoBehaviour
{
	public enum EventType
	{
		IntervalElapsed,
		TimerDisabled
	};
	
	/// <summary>
	/// Stored by value in the list, so Update changes a copy and must write it back; the new object
	/// in handle gives each subscriber an identity that survives index shifts.
	/// </summary>
	private struct Subscriber
	{
		private float interval;
		private TimerEventHandler eventHandler;
		private float timer;
		private object handle;
		
		public Subscriber(float _interval, TimerEventHandler _eventHandler)
		{
			interval = _interval;
			eventHandler = _eventHandler;
			timer = 0;
			handle = new object();
		}
		
		public bool Valid { get {return interval > 0 && eventHandler != null;} private set {} }
		public float Interval { get {return interval;} set {interval = value;} }
		public TimerEventHandler EventHandler { get {return eventHandler;} set {eventHandler = value;} }
		public float Timer { get {return timer;} set {timer = value;} }
		public object Handle { get {return handle;} }
	};

	private List<Subscriber> subscribers = new List<Subscriber>();

	// Index of the subscriber whose handler is running in Update, or -1 outside a callback.
	private int updatingIndex = -1;
	/// <summary>
	/// Set when the running subscriber removes itself, which tells Update to skip writing its copy
	/// back.
	/// </summary>
	private bool updatingRemoved = false;
	
	public delegate bool TimerEventHandler(SVTimer sender, EventType eventType);

	
	private static SVTimer instance = null;
	private static GameObject instanceObject = null;
	
	private bool isActiveInstance = false;
	
	private SVTimer()
	{
		
	}


	private void Start()
	{
		
	} // start
	
	// Update is called once per frame
	private void Update ()
	{
		for (int i = 0 ; i < subscribers.Count ; ++i)
		{
			Subscriber subscriber = subscribers[i];

			subscriber.Timer = subscriber.Timer + Time.deltaTime;

			if (subscriber.Timer >= subscriber.Interval)
			{
				updatingIndex = i;
				updatingRemoved = false;
				bool keep = subscriber.EventHandler(this, EventType.IntervalElapsed);
				// Re-read because the handler may have removed an earlier subscriber: with A, B, C
				// and B running, removing A lowers the index from 1 to 0, so B is written back to
				// its new slot.
				i = updatingIndex;
				updatingIndex = -1;

				if (updatingRemoved)
				{
					--i;
					continue;
				}

				if (!keep)
				{
					subscribers.RemoveAt(i);
					--i;

					continue;
				}
				else
				{
					subscriber.Timer = 0;
				}
			}

			subscribers[i] = subscriber;
		}
	} // update
	
	
	

	/// <summary>
	/// Returns the subscriber's own handle, or null when the interval is not positive or the handler
	/// is null. The handle stays valid when an earlier subscriber is removed.
	/// </summary>
	public object AddSubscriber(float interval, TimerEventHandler eventHandler)
	{
		Subscriber subscriber = new Subscriber(interval, eventHandler);
		object result = null;

		if (subscriber.Valid)
		{
			subscribers.Add(subscriber);
			result = subscriber.Handle;
		}

		return result;
	}

	public void RemoveSubscriber(object subscriber)
	{
		if (subscriber != null)
		{
			int index = subscribers.FindIndex(s => s.Handle == subscriber);

			if (index >= 0)
			{
				if (index < updatingIndex)
				{
					--updatingIndex;
				}
				else if (index == updatingIndex)
				{
					updatingRemoved = true;
				}

				subscribers.RemoveAt(index);
			}
		}
	}
	
	private void OnDisable()
	{
		// Iterates a copy so handlers may unsubscribe during the notification.
		foreach (Subscriber subscriber in subscribers.ToArray())
		{
			subscriber.EventHandler(this, EventType.TimerDisabled);
		}
	}
	
	
	public static SVTimer Instance 
	{
		get 
		{
			if (instanceObject == null) 
			{
				instanceObject = new GameObject("TeldeTix Timer Object");
				DontDestroyOnLoad(instanceObject);
				instance = instanceObject.AddComponent(typeof(SVTimer)) as SVTimer;
				
				instance.isActiveInstance = true;
			}
			
			return instance;
		}
	}
	
	void Awake()
	{
		if (instance == null)
		{
			instanceObject = this.gameObject;
			DontDestroyOnLoad(instanceObject);
			instance = this;
			
			isActiveInstance = true;
		}
		else if (!isActiveInstance)
		{
			Debug.Log("Destroying duplicated SVTimer object");
			Destroy(this.gameObject);
		}
	}
}
