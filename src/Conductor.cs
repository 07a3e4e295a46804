using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia
{
	/// <summary>
	/// The start of a game: it sits on a GameObject of the first scene with one child GameObject
	/// per service. On Start it finds the ServiceBehaviours on its GameObject and those under it,
	/// initializes each, becomes Started and runs the callbacks that waited for it. It lives across
	/// scene loads and stops its services when destroyed.
	/// </summary>
	[DisallowMultipleComponent]
	public class Conductor : MonoBehaviour
	{
		public static Conductor instance;

		List<ServiceBehaviour> services;
		List<Action<Conductor>> onInitialized = new List<Action<Conductor>>();

		public bool Started { get; private set; }

		public static Conductor GetConductor()
		{
			return instance;
		}

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void Start()
		{
			services = new List<ServiceBehaviour>(GetComponentsInChildren<ServiceBehaviour>());
			for (int i = 0; i < services.Count; i++)
				((IService)services[i]).Initialize(this);

			Started = true;
			// A callback may add another; that one runs at once, since Started is set.
			List<Action<Conductor>> callbacks = onInitialized;
			onInitialized = new List<Action<Conductor>>();
			for (int i = 0; i < callbacks.Count; i++)
				callbacks[i](this);
		}

		void OnDestroy()
		{
			if (services != null)
			{
				for (int i = 0; i < services.Count; i++)
				{
					if (services[i] != null)
						((IService)services[i]).Stop();
				}
			}
			if (instance == this)
				instance = null;
		}

		/// <summary>
		/// The service that is a T (an interface or a class), or null. Before Start it looks at the
		/// services that are there already.
		/// </summary>
		public T GetLocalServiceByInterface<T>() where T : class
		{
			IList<ServiceBehaviour> list = services ?? (IList<ServiceBehaviour>)GetComponentsInChildren<ServiceBehaviour>();
			for (int i = 0; i < list.Count; i++)
			{
				T service = list[i] as T;
				if (service != null && list[i] != null)
					return service;
			}
			return null;
		}

		/// <summary>
		/// Runs the callback once the services are initialized: later, or now if they already are.
		/// </summary>
		public void CallOnInitialized(Action<Conductor> callback)
		{
			if (Started)
				callback(this);
			else
				onInitialized.Add(callback);
		}

		/// <summary>
		/// Runs the callback after the given seconds of game time, unless the call is cancelled first.
		/// </summary>
		public DelayedCall CallLater(Action<object[]> callback, float seconds)
		{
			DelayedCall call = new DelayedCall(this);
			call.coroutine = StartCoroutine(RunLater(callback, seconds));
			return call;
		}

		IEnumerator RunLater(Action<object[]> callback, float seconds)
		{
			yield return new WaitForSeconds(seconds);
			callback(new object[0]);
		}
	}

	/// <summary>
	/// A call that the Conductor makes later; Cancel keeps it from running.
	/// </summary>
	public class DelayedCall
	{
		internal Coroutine coroutine;
		Conductor conductor;

		internal DelayedCall(Conductor conductor)
		{
			this.conductor = conductor;
		}

		public void Cancel()
		{
			if (conductor != null && coroutine != null)
				conductor.StopCoroutine(coroutine);
		}
	}

	/// <summary>
	/// Where a service is found: what IConnectionFactory.GetService is asked for.
	/// </summary>
	public class ServiceLoc
	{
	}
}
