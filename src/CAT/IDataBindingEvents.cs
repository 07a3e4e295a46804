/*
 * Keeps a list of DataBinding entries, each a component plus a dotted property path, and fires an
 * event named after that path when its value changes. BindData registers a binding, or reuses one
 * with the same component and path, and returns its current value; it can also raise the polling
 * rate and start polling. Checks run from Update, FixedUpdate or the RunChecks coroutine,
 * depending on frequency, and do nothing while callbacks is empty. MarkChanged and MarkAllChanged
 * force a rebind and an event, and SetPropertyValue writes through matching bindings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EldeVia.CAT.Extensions;
using UnityEngine.EventSystems;

namespace EldeVia.CAT {
    /// <summary>
    /// Interface to define properties that the generic DataBindingEvents class has.
    /// </summary>
	public interface IDataBindingEvents {
		string EventName { get; }
	}

    /// <see cref="DataBindingEvents{T}"/>
	public class DataBindingEvents : CATEventManager {

        /// <summary>
        /// Whether to run or not.
        /// </summary>
		bool running = false;

        /// <summary>
        /// The current values of the bound components.
        /// </summary>
		public List<DataBinding> bindings = new List<DataBinding>();

		/// <summary>
		/// How often to check the binding.
		/// </summary>
		public BindingCheckFrequency frequency = BindingCheckFrequency.EveryTenMinutes;

		/// <summary>
		/// Overridden with an empty body, so the base Start does not run for this manager.
		/// </summary>
		protected override void Start() {
		}

		/// <summary>
		/// Reset the manager.
		/// </summary>
		public void Reset() {
			// Drops all subscriptions and bindings and returns to the slowest default rate; a
			// coroutine that is already running is not stopped here.
			callbacks = new Dictionary<string, List<EventSubscription>>();
			bindings = new List<DataBinding>();
			frequency = BindingCheckFrequency.EveryTenMinutes;
			running = false;
		}

		/// <summary>
		/// Data is being bound.
		/// </summary>
		public object BindData( Component c, string propertyName, BindingCheckFrequency freq ) {

			// Speed up checks as necessary;
			if( freq < frequency ) {
				// The enum value only ever moves lower here, so one binding asking for a smaller
				// value sets the rate for all bindings until Reset.
				frequency = freq;
			}

			// Kick off checks as appropriate.
			if( isActiveAndEnabled && !running ) {
				// Update, FixedUpdate and Never are not polled by the coroutine; Update and
				// FixedUpdate are handled by the Unity callbacks below.
				if( frequency != BindingCheckFrequency.Never && frequency != BindingCheckFrequency.FixedUpdate && frequency != BindingCheckFrequency.Update) {
					StartCoroutine( RunChecks() );
				}
			}

            // A binding is matched on both component and path, so the same path on two components
            // gives two separate bindings.
            for( int i = 0; i < bindings.Count; i++ ) {
				if( bindings[i].component == c && bindings[i].propertyName == propertyName ) {
					return bindings[i].Value;
				}
            }

            var newBinding = new DataBinding( c, propertyName, this );
            bindings.Add( newBinding );

			return newBinding.Value;
		}

		IEnumerator RunChecks() {
			running = true;
			bool hadTargets = false;
			int iterations = 0;
			// The frequency is read again on each pass, so a new rate takes effect once the
			// current wait ends.
			while( running && frequency != BindingCheckFrequency.Never && frequency != BindingCheckFrequency.FixedUpdate && frequency != BindingCheckFrequency.Update) {
				switch( frequency ) {
					case BindingCheckFrequency.EndOfFrame:
						yield return new WaitForEndOfFrame();
						break;
					case BindingCheckFrequency.EveryFifteenSeconds:
						yield return new WaitForSeconds( 15 );
						break;
					case BindingCheckFrequency.EveryFiveMinutes:
						yield return new WaitForSeconds( 300 );
						break;
					case BindingCheckFrequency.EveryMinute:
						yield return new WaitForSeconds( 60 );
						break;
					case BindingCheckFrequency.EverySecond:
						yield return new WaitForSeconds( 1 );
						break;
					case BindingCheckFrequency.EveryFiveSeconds:
						yield return new WaitForSeconds( 5 );
						break;
					case BindingCheckFrequency.EveryTwoSeconds:
						yield return new WaitForSeconds( 2 );
						break;
					case BindingCheckFrequency.EveryTenMinutes:
						yield return new WaitForSeconds( 600 );
						break;
					case BindingCheckFrequency.EveryTenSeconds:
						yield return new WaitForSeconds( 10 );
						break;
					case BindingCheckFrequency.EveryThirtySeconds:
						yield return new WaitForSeconds( 30 );
						break;
					case BindingCheckFrequency.FiveTimesPerSecond:
						yield return new WaitForSeconds( 0.2f );
						break;
					case BindingCheckFrequency.TenTimesPerSecond:
						yield return new WaitForSeconds( 0.1f );
						break;
					case BindingCheckFrequency.TwicePerSecond:
						yield return new WaitForSeconds( 0.5f );
						break;
				}
				Check();

				if( callbacks.Count > 0 ) {
					if( !hadTargets ) {
						hadTargets = true;
					}
				} else if( hadTargets || iterations > 2 ) {
					// stop looping
					break;
				}
				iterations ++;

			}
			running = false;
		}

		public bool HasBinding( string propertyName ) {
			for( int i = 0; i < bindings.Count; i++ ) {
				if( bindings[i].propertyName == propertyName ) {
					return true;
				}
			}
			return false;
		}

		public void MarkChanged( string propertyName ) {
			for( int i = 0; i < bindings.Count; i++ ) {
				// The dot in the prefix test makes "a" match "a.b" but not "ab".
				if( bindings[i].propertyName == propertyName || bindings[i].propertyName.StartsWith(propertyName + ".")) {
					bindings[i].MarkChanged( this );
				}
            }
		}

		public void MarkAllChanged() {
			for( int i = 0; i < bindings.Count; i++ ) {
				bindings[i].MarkChanged( this );
			}
		}

		public void SetPropertyValue(string propertyName, object newValue) {
			for( int i = 0; i < bindings.Count; i++ ) {
				if( bindings[i].propertyName == propertyName) {
					// Every binding whose path matches exactly is set, not only the first one.
					bindings[i].Value = newValue;
				}
			}
		}

		void Update() {
			if( frequency == BindingCheckFrequency.Update ) {
				Check();
			}
		}
		void FixedUpdate() {
			if( frequency == BindingCheckFrequency.FixedUpdate ) {
				Check();
			}
		}

		void Check() {
			if( callbacks.Count == 0 ) {
				return;
			}
			for( int i = 0; i < bindings.Count; i++ ) {
				bindings[i].CheckValue( this );
			}
		}
	}
}
