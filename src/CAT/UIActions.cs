/*
 * Instant UI actions that page and re-sort a UILayoutGroupDataBind, plus a continuous
 * DragAndDropAction. The drag action adds a DragHandler to each target in Run and subscribes to
 * four of its events. OnBeginDrag records the start position and parent, OnDrop marks the drop as
 * successful, and OnEndDrag uses that mark to decide whether to put the object back before it
 * stops the start children and runs the stop children. Stop destroys the handlers, ends the
 * subscriptions and clears the cached context that the event callbacks read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/UI")]
	[CATDescription("Changes the page of a UI Layout Group Data Bind that is set to Paged mode.",
		"target: The UI Layout Group Data Bind to change the page of.",
		"direction: Whether to go to the next, previous, or custom page.",
		"page: The amount to change by or the page to jump to when direction is set to custom.")]
	public class ChangePageAction : CATInstantAction
	{
		[Tooltip("The UI Layout Group Data Bind to change the page of.")]
		public CATarget target;
		[Tooltip("Whether to go to the next, previous, or custom page.")]
		public PageDirection direction;
		[Tooltip("The amount to change by or the page to jump to when direction is set to custom.")]
		public IntegerValue page = new IntegerValue(1);
		
		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, (obj) => {
				UILayoutGroupDataBind layoutGroup = obj.GetComponent<UILayoutGroupDataBind>();

				if (layoutGroup == null)
				{
					return;
				}

				// Example: CurrentPage 2 with page 1 gives 1 for Previous, 3 for Next and 1 for
				// Custom; any other direction leaves the page as it is.
				switch(direction)
				{
					case PageDirection.Previous:
						layoutGroup.CurrentPage -= page.GetValue(context);
						break;
					case PageDirection.Next:
						layoutGroup.CurrentPage += page.GetValue(context);
						break;
					case PageDirection.Custom:
						layoutGroup.CurrentPage = page.GetValue(context);
						break;
				}
			});
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("page"));

			return results;
		}
	}

	[CATegory("Action/UI")]
	[CATDescription("Changes the sorting of a UI Layout Group Data Bind.",
		"target: The UI Layout Group Data Bind to change the sorting of.",
		"sortDirection: The direction to sort.",
		"sortField: The field to sort on.")]
	public class ChangeSortAction : CATInstantAction
	{
		[Tooltip("The UI Layout Group Data Bind to change the sorting of.")]
		public CATarget target;
		[Tooltip("The direction to sort.")]
		public SortDirection sortDirection;
		[Tooltip("The field to sort on.")]
		public UntypedValue sortField;

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, (obj) => {
				UILayoutGroupDataBind layoutGroup = obj.GetComponent<UILayoutGroupDataBind>();

				if (layoutGroup == null)
				{
					return;
				}

				// Direction and both sort field references are copied first so that Resort uses
				// the new settings.
				layoutGroup.sortDirection = sortDirection;
				// Only the reference target and name are copied into the layout group's own sort
				// field.
				layoutGroup.sortField.referenceTarget = sortField.referenceTarget;
				layoutGroup.sortField.referenceName = sortField.referenceName;
				layoutGroup.Resort();
			});
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("sortField"));

			return results;
		}
	}

	[CATegory("Action/UI")]
	[CATDescription("Enable a Drag and Drop behavior on the target. Child actions will be executed when dragging starts, and child stop actions will be executed when it stops.",
		"target: The object(s) to drag and drop.",
		"clearParentOnDrag: Clear the parent of the dragging object while it is being dragged.",
		"resetOnUnsuccessfulDrop: If checked, the parent and position will be reset if the drop isn't captured by a drop target.")]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	public class DragAndDropAction : CATAction
	{
		[Tooltip("The object(s) to drag and drop.")]
		public CATarget target;
		[Tooltip("Clear the parent of the dragging object while it is being dragged.")]
		public BoolValue clearParentOnDrag;
		[Tooltip("If checked, the parent and position will be reset if the drop isn't captured by a drop target.")]
		public BoolValue resetOnUnsuccessfulDrop;

		private List<DragHandler> handlers;
		private List<EventSubscription> subs;
		/// <summary>
		/// The context from the Run that attached the handlers; the event callbacks read their
		/// options from it and run children with it.
		/// </summary>
		private CATContext cachedContext;
	
		public override bool IsContinuous => true;

		public List<CATAction> StartActions
		{
			get
			{
				// A start child has no action type and no "stop" in its name, compared
				// case-insensitively.
				return FilterChildren<CATAction>((action) => {
					if (action.name.ToLower().Contains("stop"))
					{
						return false;
					}
					if (action.actionTypes != CATActionType.None)
					{
						return false;
					}
					return true;
				},false);
			}
		}

		public List<CATAction> StopActions
		{
			get
			{
				// A child is a stop action when its type is Stop or its name contains "stop" in
				// any case, so a child with another type and no "stop" in its name is in neither
				// list.
				return FilterChildren<CATAction>((action) => {
					if (action.actionTypes == CATActionType.Stop) { return true; }
					if (action.name.ToLower().Contains("stop")) { return true; }
					return false;
				},false);
			}
		}

		public override Deferred Run(CATContext context)
		{
			// A repeat Run while running goes only to the base, so handlers and subscriptions are
			// not added twice.
			if (IsRunning)
			{
				return base.Run(context);
			}

			// The base Run happens before the handlers are attached, and its result is what this
			// method returns.
			Deferred ret = base.Run(context);

			cachedContext = context;
			handlers = new List<DragHandler>();
			subs = new List<EventSubscription>();
			target.WithTargets(context, (obj) => {
			// GetOrAddComponent reuses a handler that is already on the object.
			DragHandler handler = obj.GetOrAddComponent<DragHandler>();
				handlers.Add(handler);
				subs.Add(handler.Subscribe("OnBeginDrag", OnBeginDrag, false));
				subs.Add(handler.Subscribe("OnDrag", OnDrag, false));
				subs.Add(handler.Subscribe("OnEndDrag", OnEndDrag, false));
				subs.Add(handler.Subscribe("OnDrop", OnDrop, false));
			});

			return ret;
		}

		private void OnDrop(CATEvent evt)
		{
		    DragHandler handler = evt.source.GetComponent<DragHandler>();
			// OnEndDrag reads this flag for the same handler and then clears it.
			handler.successfulDrop = true;
			// When the object is dropped back under its starting parent, the layout is rebuilt at
			// once so the layout group positions it again.
			if (handler.transform.parent == handler.startParent)
			{
				LayoutGroup layoutGroup = handler.transform.GetComponentInParent<LayoutGroup>();

				if (layoutGroup != null)
				{
					LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
				}
			}
		}

		private void OnEndDrag(CATEvent evt)
		{
			DragHandler handler = evt.source.GetComponent<DragHandler>();
			// Without a successful drop, and with the reset option on, the object goes back to the
			// parent and position saved in OnBeginDrag.
			if (!handler.successfulDrop && resetOnUnsuccessfulDrop.GetValue(cachedContext))
			{
				handler.transform.SetParent(handler.startParent);
				handler.transform.position = handler.startPosition;
			}
			// Cleared so that the next drag starts as unsuccessful.
			handler.successfulDrop = false;

			// The start children are stopped before the stop children run.
			StopTheseActions(StartActions);

			RunActions(StopActions, cachedContext);
		}

		private void OnBeginDrag(CATEvent evt)
		{
			DragHandler handler = evt.source.GetComponent<DragHandler>();
			handler.startPosition = evt.source.transform.position;
			handler.startParent = evt.source.transform.parent;
			if (clearParentOnDrag.GetValue(cachedContext))
			{
				// With no Canvas above the object, SetParent(null) moves it to the scene root.
				Transform canvas = null;
				Canvas theCanvas = evt.source.GetComponentInParent<Canvas>();
				if (theCanvas != null)
				{
					canvas = theCanvas.transform;
				}
				evt.source.transform.SetParent(canvas);
			}
			RunActions(StartActions, cachedContext);
		}

		private void OnDrag(CATEvent evt)
		{
			// The object follows the mouse by screen position.
			evt.source.transform.position = Input.mousePosition;
			
		}

		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

			// Handlers are destroyed before the subscriptions end, and both lists and the context
			// are cleared so that a later Run builds them again.
			for (int i = 0; i < handlers.Count; i++)
			{
				Destroy(handlers[i]);
			}
			handlers = null;

			for (int i = 0; i < subs.Count; i++)
			{
				subs[i].Unsubscribe();
			}
			subs = null;
			cachedContext = null;

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("clearParentOnDrag"));
			results.AddRange(ValidateField("resetOnUnsuccessfulDrop"));

			return results;
		}
	}
}
