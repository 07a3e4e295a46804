using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;

namespace EldeVia.CAT {
	/// <Summary>
	/// An object used in DataBinding Events.
	/// </Summary>
	[Serializable]
	public class DataBinding {

		/// <summary>
		/// The component bound agains.
		/// </summary>
		public Component component;

		/// <summary>
		/// The member infos of the bound object.
		/// </summary>
		public List<MemberInfo> memberInfos;

		/// <summary>
		/// The property values of the databinding.
		/// </summary>
		public List<object> propertyValues;

		/// <summary>
		/// The name of the property binded to.
		/// </summary>
		public string propertyName;

		/// <summary>
		/// Whether to debug or not.
		/// </summary>
		public bool debug;

		private List<EventSubscription> subs;
		private string[] splitName;
		private DataBindingEvents manager;
		private bool encounteredNull;

		/// <Summary>
		/// Creates an instance of the DataBinding and initializes it.
		/// </Summary>
		public DataBinding( Component c, string propertyName, DataBindingEvents manager ) {
			component = c;
			this.propertyName = propertyName;
			// A dotted path such as "a.b.c" is walked one member at a time from the component.
			splitName = propertyName.Split(new char[]{'.'});
			this.manager = manager;
			resetBinding();
		}

		// Called to evaluate the binding. Might be expensive. Should be called as infrequently as possible.
		private void resetBinding() {
			// Rebuilds the whole chain from the component and drops every old subscription first.
			object value = component;
			encounteredNull = false;

			this.memberInfos = new List<MemberInfo>();
			this.propertyValues = new List<object>();

			if( subs != null ) {
				for( int i = 0; i < subs.Count; i++ ) {
					if( subs[i] != null ) {
						subs[i].Unsubscribe();
					}
				}
			}
			
			// A destroyed component leaves both lists empty, so Value returns null and setting it
			// does nothing.
			if( component == null || component.gameObject == null ) {
				return;
			}

			subs = new List<EventSubscription>();

			for( int i = 0; i < splitName.Length; i++ ) {
				// A null part stops the walk and sets encounteredNull, so CheckValue can try again
				// later; the lists then hold only the steps before the null.
				if( value == null ) {
					encounteredNull = true;
					if( debug ) {
						Debug.LogWarning("Databinding: " + splitName[i - 1] + " is null. " + propertyName + " on " + component, component.gameObject);
					}
					break;
				}

				EventSubscription sub = null;

				Type valueType = value.GetType();
				// Lookup order is field, then property, then method; only public members are
				// found.
				MemberInfo member = valueType.GetField(splitName[i]);
				if( member == null ) {
					member = valueType.GetProperty(splitName[i]);					
				}
				if( member == null ) {
					member = valueType.GetMethod(splitName[i]);					
				}

				if( member == null ) {
					encounteredNull = true;
					if( debug ) {
						Debug.LogWarning("Databinding: Couldn't find attribute " + splitName[i] + " on " + value, component.gameObject);
					}
					break;
				}
				memberInfos.Add(member);

				object newValue = null;

				if( member is FieldInfo ) {
					newValue = (member as FieldInfo).GetValue(value);
				} else if( member is PropertyInfo ) {
					newValue = (member as PropertyInfo).GetValue(value, null);
				} else if( member is MethodInfo ) {
					MethodInfo methInfo = member as MethodInfo;
					// Methods that take parameters are kept in memberInfos but give a null value.
					if( methInfo.GetParameters().Length == 0 ) {
						newValue = methInfo.Invoke(value, null);
					}					
				}else {
					Debug.LogWarning("Databinding: Couldn't figure out attribute " + splitName[i] + " on " + (value));
				}
				
				// An event manager found along the path is subscribed with the member name as
				// event name, so its change re-evaluates this binding.
				if( newValue is CATEventManager ) {
					sub = (newValue as CATEventManager).Subscribe( splitName[i], OnChange );
				}

				propertyValues.Add(newValue);
				// subs stays in step with propertyValues; null where there is nothing to listen
				// to.
				subs.Add(sub);
				value = newValue;
			}
		}

		void OnChange( CATEvent evt ) {
			MarkChanged( manager );
		}
		/// <Summary>
		/// Return the value of the binding, setting or getting as appropriate.
		/// </Summary>
		public object Value {
			get {
				if( propertyValues == null || propertyValues.Count == 0 ) {
					return null;
				}
				object parentValue = component;
				if( propertyValues.Count > 1 ) {
					// The owner of the last member is the second-to-last stored value, or the
					// component itself for a one-part path.
					parentValue = propertyValues[ propertyValues.Count - 2 ];
				}

				object retValue = null;
				if( memberInfos[ memberInfos.Count - 1 ] is FieldInfo ) {
					retValue = (memberInfos[ memberInfos.Count - 1 ] as FieldInfo).GetValue(parentValue);
				} else if( memberInfos[ memberInfos.Count - 1 ] is PropertyInfo ) {
					retValue = (memberInfos[ memberInfos.Count - 1 ] as PropertyInfo).GetValue(parentValue, null);
				} else if( memberInfos[ memberInfos.Count - 1 ] is MethodInfo ) {
					MethodInfo methInfo = memberInfos[ memberInfos.Count - 1 ] as MethodInfo;
					if( methInfo.GetParameters().Length == 0 ) {
						retValue = methInfo.Invoke(parentValue, null);
					}
				}
				// CAT value wrappers are resolved to their plain value in a new, empty context.
				if( retValue is ICATValue ) {
					return (retValue as ICATValue).GetGenericValue(new CATContext());
				}
				return retValue;
			}
			set {
				if( propertyValues == null || propertyValues.Count == 0 ) {
					return;
				}
				object parentValue = component;
				if( propertyValues.Count > 1 ) {
					parentValue = propertyValues[ propertyValues.Count - 2 ];
				}

				
				// The cache is updated even when the type check below skips the write.
				propertyValues[propertyValues.Count - 1] = value;

				if( memberInfos[ memberInfos.Count - 1 ] is FieldInfo ) {
					FieldInfo fInfo = memberInfos[memberInfos.Count - 1] as FieldInfo;
					// Only an exact type match is written, so a value of a subclass or a boxed int
					// into a float is skipped; a null value throws here.
					if( fInfo.FieldType == value.GetType() ) {
						(memberInfos[ memberInfos.Count - 1 ] as FieldInfo).SetValue( parentValue, value);
					}
				} else if( memberInfos[ memberInfos.Count - 1 ] is PropertyInfo ) {
					PropertyInfo pInfo = memberInfos[memberInfos.Count - 1] as PropertyInfo;
					if( pInfo.CanWrite && pInfo.PropertyType == value.GetType() ) {
						(memberInfos[ memberInfos.Count - 1 ] as PropertyInfo).SetValue( parentValue, value, null);
					}
				}
			}
		}

		/// <Summary>
		/// Checks if new value differs from old.
		/// </Summary>
		public void CheckValue( DataBindingEvents eventManager ) {

			object newval = Value;
			if( splitName == null ) {
				// I'm not sure how this can happen, but it can, somehow.
				Debug.LogError("Please remove DataBindingEvents component from " + eventManager.name, eventManager.gameObject);
				return;
			}
			if( propertyValues == null ) {
				return;
			}
			// If we've found a new value, or if a property below has changed.
			if( ( newval != null && !newval.CheckEquals( propertyValues[propertyValues.Count - 1] ) )
				|| ( newval == null && propertyValues.Count > 0 && propertyValues[propertyValues.Count - 1] != null ) ) {
				propertyValues[propertyValues.Count - 1] = newval;
				eventManager.FireEvent(propertyName, propertyValues[propertyValues.Count - 1]);
			}
			// We are setting something, but it's not at the end of the chain of events.
			else if( propertyValues.Count > 1 ) {
				object value = component;
				bool hasChanged = false;
				// Re-reads each step from the top and stops at the first one that differs from the
				// cached value.
				for( int i = 0; i < memberInfos.Count; i++ ) {

					MemberInfo member = memberInfos[i];
					object storedValue = propertyValues[i];
					object compare = null;

					if( member is FieldInfo ) {
						compare = (member as FieldInfo).GetValue(value);
					} else if( member is PropertyInfo ) {
						compare = (member as PropertyInfo).GetValue(value, null);
					} else if( member is MethodInfo ) {
						MethodInfo methInfo = member as MethodInfo;
						if( methInfo.GetParameters().Length == 0 ) {
							compare = methInfo.Invoke(value, null);
						}
					}

					value = compare;
					if( propertyValues[i] != null && !propertyValues[i].Equals( compare ) ) {
						hasChanged = true;
						break;
					} else if( propertyValues[i] == null && compare != null ) {
						hasChanged = true;
						break;
					}
				}
				if( encounteredNull ) {
					int originalCount = propertyValues.Count;
					// After a null was met, resetting may now reach further; a longer chain counts
					// as a change.
					resetBinding();
					// Resetting the binding found something entirely new
					if( originalCount != propertyValues.Count ) {
						hasChanged = true;
					}
				}

				// A property below us changed. So we have to re-bind.
				if( hasChanged ) {
					resetBinding();
					eventManager.FireEvent(propertyName, propertyValues[propertyValues.Count - 1]);
				}
            }
			else if( encounteredNull ) {
				int originalCount = propertyValues.Count;
				resetBinding();
				// Resetting the binding found something entirely new
				if( originalCount != propertyValues.Count ) {
					eventManager.FireEvent(propertyName, propertyValues[propertyValues.Count - 1]);
				}
			}
		}

		/// <Summary>
		/// Mark the data as changed.
		/// </Summary>
		public void MarkChanged( DataBindingEvents eventManager ) {
			// Assumes the chain resolved at least one step; an empty chain makes the index below
			// throw.
			resetBinding();
			eventManager.FireEvent(propertyName, propertyValues[propertyValues.Count - 1]);
		}
	}
}
