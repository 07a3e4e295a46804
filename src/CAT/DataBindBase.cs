using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace EldeVia.CAT {
	/// <summary>
	/// A CAT UI DataBinding.
	/// </summary>
	[CATegory("UI")]
	public class DataBindBase : CATComponent {
		/// <summary>
		/// The thing to bind to.
		/// </summary>
		public CATarget bindTo;

		/// <summary>
		/// A toolip prefab to use when hovering over the databound object.
		/// </summary>
		public GameObjectValue tooltipPrefab;
		/// <summary>
		/// What text to put in the tool tip.
		/// </summary>
		public StringValue tooltipText;
		/// <summary>
		/// How long to wait after mouse hover before showing the toolip
		/// </summary>
		public FloatValue tooltipDelay;
		/// <summary>
		/// Where to display the tooltip.
		/// </summary>
		public CATarget tooltipParent;
		/// <summary>
		/// Any offset to add to the tooltip's position.
		/// </summary>
		public Vector3Value tooltipOffset;
		// A set of data bindings that bind one thing to another.
		protected List<EventSubscription> valueSubs = new List<EventSubscription>();
		protected List<EventSubscription> bindSubs = new List<EventSubscription>();

		/// <summary>
		/// What CATContext to use when determining how to bind data.
		/// </summary>
		protected CATContext context;
		protected List<GameObject> targets;
		/// <summary>
		/// Whether the object is enabled yet and ready to data bind.
		/// </summary>
		protected bool started = false;
		// Possibly need to set context after we've started.
		protected CATContext setNewContext;

		private bool pointerOver;
		private Coroutine bindWait;
		// The tooltip GameObject for display.
		private GameObject tooltip;

		/// <summary>
		/// Whether a tooltip is open.
		/// </summary>
		public bool IsTooltipOpen { get { return tooltip != null; } }

		/// <summary>
		/// Return the thing that this binds to.
		/// </summary>
		public GameObject Binding {
			get {
				if( context == null ) {
					if( setNewContext != null ) {
						return bindTo.First( setNewContext );
					}
					return null;
				}
				return bindTo.First( context );
			}
		}

		/// <summary>
		/// Sets the context.
		/// </summary>
		/// <param name="newContext">New context.</param>
		public virtual void SetContext( CATContext newContext ) {
			if( !gameObject.activeInHierarchy ) {
				// the object is in a disabled state, wait to set context until after it's available.
				setNewContext = newContext;
				return;
			}

			if( !started ) {
				// We haven't called Start() yet, do it later.
				setNewContext = newContext;
				StartCoroutine(DelaySetContext());
				return;
			}

			// If we're setting context, we've already taken care of this.
			setNewContext = null;

			GameObject thingToBindTo = bindTo.First( newContext );

			for( int i = 0; i < bindSubs.Count; i++ ) {
				if( bindSubs[i] != null ) {
					bindSubs[i].Unsubscribe();
				}
			}
			bindSubs.Clear();
			bindSubs.AddRange( bindTo.Subscribe(delegate(CATEvent obj) {
				if( obj.data is GameObject ) {
					context.owner = obj.data as GameObject;
				} else if( obj.data is List<GameObject> ) {
					if( (obj.data as List<GameObject>).Count > 0 ) {
						context.owner = (obj.data as List<GameObject>)[0];
					}
				}
				else if( obj.data is Component ) {
					context.owner = (obj.data as Component).gameObject;
				}
				BindData();
				FilterChildren<DataBindBase>( delegate(DataBindBase binding) {
					binding.SetContext( context );
					return false;
				});
			}) );
			context = new CATContext(newContext, thingToBindTo);

			BindData();
			// To help us be more efficient, we're not going to tell sub-bindings about this unless/until data binding is hit for real.
			FilterChildren<DataBindBase>( delegate(DataBindBase binding) {
				binding.SetContext( context );
				return false;               
			}, true);

		}

		void OnEnable() {
			started = true;
			if( setNewContext != null ) {
				SetContext( setNewContext );
				setNewContext = null;
			} else if( Binding == null ) {
				Transform parent = transform.parent;
				if( parent != null ) {
					var dataparent = transform.parent.GetComponent<DataBindBase>();
					if( dataparent != null && dataparent.context != null ) {
						SetContext( dataparent.context );
					}
				}
			} else if( context != null ) {
				SetContext( context );
			} else {
				context = new CATContext(gameObject);
				SetContext(context);
			}
		}

		protected virtual void OnDisable() {
			ClearSubs(true);
			started = false;
		}

        public virtual void OnClose()  {
            // This is called by dynamic list items when they are hidden. Does nothing by default.
        }

		protected IEnumerator DelaySetContext() {
			yield return new WaitForEndOfFrame();
			if( setNewContext != null ) {
				SetContext(setNewContext);
			}
		}

		protected virtual void BindData () {

			ClearSubs();
			if( bindWait != null ) {
				StopCoroutine( bindWait );
				bindWait = null;
			}
			if( tooltipPrefab.GetValue(context) != null ) {
				bindWait = StartCoroutine( WaitForBind() );
			}
		}

		private IEnumerator WaitForBind() {
			// Wait for other databindings to evaluate before checking tooltips.
			yield return new WaitForEndOfFrame();
			CATEventManager events = GetComponentInParent<IDataBindingEvents>() as CATEventManager;
			if( events != null ) {
				valueSubs.Add( events.Subscribe("OnPointerEnter", OnPointerEnter) );
				valueSubs.Add( events.Subscribe("OnPointerExit", OnPointerExit) );
			} else {
				Debug.LogWarning("Unable to find databinding for tooltip.", gameObject);
			}
		}

		private void OnPointerEnter(CATEvent evt) {
			pointerOver = true;
			if( IsTooltipOpen ) {
				return;
			}

			if( tooltipDelay.GetValue(context) > 0) {
				StartCoroutine( WaitTooltip() );
			}else {
				ShowTooltip();
			}
		}
		private IEnumerator WaitTooltip() {
			yield return new WaitForSeconds(tooltipDelay.GetValue(context));
			if( pointerOver && !IsTooltipOpen ) {
				ShowTooltip();
			}
		}

		/// <summary>
		/// Show the tooltip.
		/// </summary>
		public void ShowTooltip() {
			Transform parent = null;

			CATContext sourceContext = new CATContext( context, gameObject );
			var parentGO = tooltipParent.First( sourceContext );
			if( parentGO != null ) {
				parent = parentGO.transform;
			}

			tooltip = Instantiate(tooltipPrefab.GetValue(context), parent) as GameObject;
			tooltip.transform.position = Input.mousePosition + tooltipOffset.GetValue(context);

			if( tooltipText.GetValue(context) != string.Empty ) {
				Text text = tooltip.GetComponentInChildren<Text>();

				if( text != null ) {
					text.text = tooltipText.GetValue(context);
				}
			}

			DataBindBase binding = tooltip.GetComponent<DataBindBase>();
			if( binding != null ) {
				binding.SetContext(context);
			} else {
				var others = tooltip.GetComponentsInChildren<DataBindBase>();
				foreach( var other in others ) {
					other.SetContext(context);
				}
			}
		}

		private void OnPointerExit(CATEvent evt) {
			pointerOver = false;
			if( tooltip != null ) {
				Destroy( tooltip );
				tooltip = null;
			}
		}

		/// <summary>
		/// Clears out event subscriptions.
		/// </summary>
		/// <param name="all">Whether to clear out data bindings, or just event responses.</param>
		protected void ClearSubs( bool all = false ) {
			for( int i = 0; i < valueSubs.Count; i++ ) {
				if( valueSubs[i] != null ) {
					valueSubs[i].Unsubscribe();
				}
			}
			valueSubs.Clear();

			if( all ) {
				for( int i = 0; i < bindSubs.Count; i++ ) {
					if( bindSubs[i] != null ) {
						bindSubs[i].Unsubscribe();
					}
				}
				bindSubs.Clear();
			}
		}

		/// <summary>
		/// Converts the passed object to a type T if possible.
		/// </summary>
		/// <returns>The converted data.</returns>
		/// <param name="data">The Data.</param>
		protected T CoerceData<T>( object data ) {
			if( data is T ) {
				return (T)data;
			} else {
				if( typeof(T) == typeof(string) ) {
					return (T)((object)data.ToString());
				} else if( typeof(T) == typeof(int) ) {
					int i = 0;
					int.TryParse(data.ToString(), out i);
					return (T)((object)i);
				} else if( typeof(T) == typeof(float) ) {
					float i = 0;
					float.TryParse(data.ToString(), out i);
					return (T)((object)i);
				}
			}
			return default(T);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected virtual void Start () {
			started = true;
			if( transform.parent != null ) {
				// if we have a parent that is also a DataBinding, THEY will handle setting context for us.
				if( transform.parent.GetComponent<DataBindBase>() != null ) {
					return;
				}
				// Or we're inside of a list
				if( transform.parent.parent != null && transform.parent.parent.GetComponent<UILayoutGroupDataBind>() != null ) {
					return;
				}
			}

			if( setNewContext != null ) {
				context = setNewContext;
			}else if( context == null ) {
				context = new CATContext(gameObject);
				SetContext(context);
			}

		}

		void OnDestroy() {
			ClearSubs(true);
		}
	}
}
