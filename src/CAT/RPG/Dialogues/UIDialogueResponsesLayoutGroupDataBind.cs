/*
 * Fills a layout group with one list item per entry of the "Responses" list in the bound context's
 * scope. Entries can be filtered by child conditions, sorted by a field, and either split into
 * pages or fetched in chunks as a parent scroll rect nears its end. SetContext resolves an
 * optional object pool, subscribes to the bind target's data bindings and builds a child context.
 * BindData then calls RebuildChildren, which tears down the current items, resubscribes to list
 * changes, works out the index window and hands it to AddValues. AddValues creates items at once,
 * or one by one through the AddValuesC coroutine when an instantiate delay is set, and DoneAdding
 * finally sorts, reveals and relayouts them. nextIndex, addingValues and addingCoroutine are
 * shared by rebuilds, scroll handling and the coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using EldeVia.CAT.ObjectPooling;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.RPG.Dialogues
{
	[CATegory("UI/Dialogues")]
    [CATegory("RPG/Dialogues/UI", 0, 1)]
    [CATAllowSubObjects(typeof(CATCondition))]
    [RequireComponent(typeof(LayoutGroup))]
    public class UIDialogueResponsesLayoutGroupDataBind : DataBindBase
    {
        /// <summary>
        /// Instantiated once per shown entry when no pool is resolved; Validate reports an error if
        /// it is empty.
        /// </summary>
        public GameObject listPrefab;
        /// <summary>
        /// Paginated shows one page of itemsPerPage entries. InfiniteScroll shows the first
        /// itemsPerPage entries and appends more on scroll. Any other mode shows the whole list.
        /// </summary>
        public PageMode pageMode;
        /// <summary>
        /// Page size, also used as the chunk size for infinite scroll fetches.
        /// </summary>
        public IntegerValue itemsPerPage;
        /// <summary>
        /// Threshold in layout units: OnScrolled fetches more once the remaining scroll distance
        /// drops below it.
        /// </summary>
        public FloatValue fetchMoreItemsPosition;
        /// <summary>
        /// Chooses which normalized scroll axis OnScrolled measures.
        /// </summary>
        public BoolValue scrollHorizontal;
        /// <summary>
        /// When its reference target type is None, items keep list order. Otherwise ranges are
        /// fetched sorted and DoneAdding re-sorts the children.
        /// </summary>
        public UntypedValue sortField;
        public SortDirection sortDirection;
        /// <summary>
        /// Seconds between items; any value above zero switches AddValues to the coroutine path.
        /// </summary>
        public FloatValue instantiateDelay;
        /// <summary>
        /// Created under this object's parent while the coroutine adds items, and destroyed in
        /// DoneAdding.
        /// </summary>
        public GameObject waitPrefab;
        /// <summary>
        /// Evaluated in SetContext. A non-empty name makes items come from, and return to, that
        /// pool instead of using Instantiate and Destroy.
        /// </summary>
        public StringValue objectPoolName;

        //Context variables
        EventSubscription dataSub;
        /// <summary>
        /// True while values are being added. OnScrolled skips fetching while it is set, and
        /// AddValuesC stops once it turns false.
        /// </summary>
        bool addingValues = false;
        /// <summary>
        /// Kept so that RebuildChildren can stop a delayed add that is still running before
        /// starting over.
        /// </summary>
        Coroutine addingCoroutine = null;
        int currentPage = 0;
        /// <summary>
        /// The setter clamps to 0..PageCount-1: with 3 pages, 5 becomes 2 and -1 becomes 0. The
        /// lower clamp runs second, so an empty list with PageCount 0 gives page 0. It only
        /// rebuilds once started.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                if (value >= PageCount)
                {
                    value = PageCount - 1;
                }
                if (value < 0)
                {
                    value = 0;
                }
                currentPage = value;
                if (started)
                {
                    RebuildChildren();
                }
            }
        }
        LayoutGroup layoutGroup;
        /// <summary>
        /// Items currently created by this binder, in display order after sorting. Each rebuild
        /// destroys them or returns them to the pool.
        /// </summary>
        List<GameObject> children;
        /// <summary>
        /// Looked up in the parents on the first infinite-scroll rebuild and cached.
        /// </summary>
        ScrollRect scrollRect;
        GameObject waitInstance = null;
        /// <summary>
        /// Index of the first list entry not yet shown. It starts at the end of the initial window
        /// and advances with scroll fetches and with oneMore.
        /// </summary>
        int nextIndex = 0;
        ObjectPool pool = null;

        /// <summary>
        /// Returns a new empty list when the scope has no "Responses" entry, so callers see a count
        /// of 0. If the entry is of another type, the "as" cast yields null.
        /// </summary>
        public ICATListValue<GameObject> ObjectListValue
        {
            get
            {
                if (!context.scope.ContainsKey("Responses"))
                {
                    return new CATListValue<GameObject>();
                }
                return context.scope["Responses"] as ICATListValue<GameObject>;
            }
        }

        /// <summary>
        /// Rounds up: 10 entries at 4 per page gives 2 with remainder 2, so 3 pages; 8 entries
        /// gives exactly 2.
        /// </summary>
        public int PageCount
        {
            get
            {
                int vpp = itemsPerPage.GetValue(context);
                int count = ObjectListValue.Count(context);
                if (count % vpp == 0)
                {
                    return count / vpp;
                }
                else
                {
                    return (count / vpp) + 1;
                }
            }
        }
        /// <summary>
        /// Every one of these conditions must pass for an entry to get an item.
        /// </summary>
        List<CATCondition> Conditions
        {
            get
            {
                return FilterChildren<CATCondition>(false);
            }
        }
        /// <summary>
        /// Caches the layout group and list in Awake so that RebuildChildren can use them before
        /// Start.
        /// </summary>
        protected void Awake()
        {
            layoutGroup = GetComponent<LayoutGroup>();
            children = new List<GameObject>();
        }

        protected override void Start()
        {
            base.Start();

            // Rebuilds only if a context was already assigned before Start ran.
            if (context != null)
            {
                RebuildChildren();
            }
        }

        /// <summary>
        /// Every binding change comes through here and rebuilds the whole list.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();

            RebuildChildren();
        }

        /// <summary>
        /// When inactive, stores the context in setNewContext for later. When active but not
        /// started, stores it and starts DelaySetContext. Otherwise it applies the context now.
        /// </summary>
        public override void SetContext(CATContext newContext)
        {
            if (!gameObject.activeInHierarchy)
            {
                setNewContext = newContext;
                return;
            }
            if (!started)
            {
                setNewContext = newContext;
                StartCoroutine(DelaySetContext());
                return;
            }
            // The pool is resolved from the incoming context. An empty name leaves any previously
            // resolved pool in place.
            string poolName = objectPoolName.GetValue(newContext);
            if (!string.IsNullOrEmpty(poolName))
            {
                Conductor conductor = Conductor.GetConductor();
                if (conductor != null)
                {
                    IObjectPoolService poolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();
                    if (poolService != null)
                    {
                        pool = poolService.GetPool(poolName);
                    }
                }
            }

            GameObject ownerObject = bindTo.First(newContext);
            // Old binding subscriptions are dropped before the new ones are added.
            for (int i = 0; i < bindSubs.Count; i++)
            {
                if (bindSubs[i] != null)
                {
                    bindSubs[i].Unsubscribe();
                }
            }
            if (bindTo.DataBindings != null)
            {
                for (int i = 0; i < bindTo.DataBindings.Count; i++)
                {
                    // Each binding event takes the owner from the event data: a GameObject
                    // directly, the first element of a non-empty list, or a component's game
                    // object. Other data leaves the owner unchanged, and the list is then rebound.
                    bindSubs.Add(bindTo.DataBindings[i]
                        .Subscribe(CATarget.StripTypePrefix(bindTo.referenceName), delegate (CATEvent obj)
                        {
                            if (obj.data is GameObject)
                            {
                                context.owner = obj.data as GameObject;
                            }
                            else if (obj.data is List<GameObject> && (obj.data as List<GameObject>).Count > 0)
                            {
                                context.owner = (obj.data as List<GameObject>)[0];
                            }
                            else if (obj.data is Component)
                            {
                                context.owner = (obj.data as Component).gameObject;
                            }
                            BindData();
                        }));
                }
            }
            // The child context wraps the new context with the bind target's first object as
            // owner.
            context = new CATContext(newContext, ownerObject);
            BindData();
        }

        /// <summary>
        /// Clears the old items and shows the window of entries chosen by the page mode.
        /// </summary>
        void RebuildChildren()
        {
            if (layoutGroup == null)
            {
                return;
            }
            // Old items are returned to the pool when there is one, otherwise destroyed.
            for (int i = 0; i < children.Count; i++)
            {
                if (pool == null)
                {
                    Destroy(children[i]);
                }
                else
                {
                    pool.Return(children[i]);
                }
            }
            children.Clear();

            int count = ObjectListValue.Count(context);
            //Watch for changes to this list
            if (dataSub != null)
            {
                dataSub.Unsubscribe();
            }
            // The previous subscription is dropped first, so any change to the list triggers one
            // full rebuild.
            dataSub = ObjectListValue.Subscribe(context, delegate (CATEvent obj)
            {
                RebuildChildren();
            });

            int startIndex = 0;
            int endIndex = count;
            // Example of the paginated window: page 2 with 4 per page over 10 entries starts at 8
            // and ends at min(12, 10) = 10.
            if (pageMode == PageMode.Paginated)
            {
                int vpp = itemsPerPage.GetValue(context);
                startIndex = vpp * currentPage;

                // With 10 entries, page 3 at 4 per page gives start 12; 10 - 12 is -2, so it
                // becomes 0.
                if (startIndex > count)
                {
                    startIndex = count - startIndex;
                    if (startIndex < 0)
                    {
                        startIndex = 0;
                    }
                }

                endIndex = startIndex + vpp;
                if (endIndex > count)
                {
                    endIndex = count;
                }
            }
            else if (pageMode == PageMode.InfiniteScroll)
            {
                // The listener is added only once, because scrollRect stays cached afterwards.
                if (scrollRect == null)
                {
                    scrollRect = GetComponentInParent<ScrollRect>();
                    scrollRect.onValueChanged.AddListener(OnScrolled);
                }
                int vpp = itemsPerPage.GetValue(context);

                // Infinite scroll always starts at index 0 with the first chunk.
                endIndex = startIndex + vpp;
                if (endIndex > count)
                {
                    endIndex = count;
                }
            }
            // Stops any delayed add still running, so items from the old window are not appended
            // after the clear.
            if (addingCoroutine != null)
            {
                StopCoroutine(addingCoroutine);
            }
            // Later fetches and oneMore continue from the end of this window.
            nextIndex = endIndex;

            // When an entry fails its conditions, this appends the next unused entry to the list
            // being processed, so the window can still fill. The loops in AddValues and AddValuesC
            // read values.Count on every pass, so they reach the appended entry. It does nothing
            // once nextIndex reaches count.
            Action<List<GameObject>> oneMore = delegate (List<GameObject> l)
            {
                if (nextIndex >= count)
                {
                    return;
                }
                if (sortField.referenceTarget.type == CATargetType.None)
                {
                    l.AddRange(ObjectListValue.GetRange(context, nextIndex, 1));
                }
                else
                {
                    l.AddRange(ObjectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                }
                nextIndex++;
            };
            if (sortField.referenceTarget.type == CATargetType.None)
            {
                AddValues(ObjectListValue.GetRange(context, startIndex, endIndex - startIndex), oneMore);
            }
            else
            {
                AddValues(ObjectListValue.GetSortedRange(context, startIndex, endIndex - startIndex, sortDirection, sortField), oneMore);
            }
        }

        /// <summary>
        /// Loads the next chunk of entries when the scroll position nears the end of the content.
        /// </summary>
        void OnScrolled(Vector2 position)
        {
            if (children.Count == 0)
            {
                return;
            }
            //If we're already adding values, bail out
            if (addingValues)
            {
                return;
            }

            float fetchPosition = 0f;
            // ScrollRect's normalized x is 1 at the right and y is 0 at the bottom, so both
            // formulas give the distance left to scroll. For example, y = 0.1 with height 2000
            // gives 200, which fetches more if the threshold is 300.
            if (scrollHorizontal.GetValue(context))
            {
                fetchPosition = (1f - position.x) * layoutGroup.preferredWidth;
            }
            else
            {
                fetchPosition = (position.y) * layoutGroup.preferredHeight;
            }

            if (fetchPosition < fetchMoreItemsPosition.GetValue(context))
            {
                int count = ObjectListValue.Count(context);

                int startIndex = nextIndex;
                // The next chunk runs from nextIndex to min(nextIndex + itemsPerPage, count): with
                // nextIndex 8, 4 per page and 10 entries, that is 8..10.
                int endIndex = startIndex + itemsPerPage.GetValue(context);
                if (endIndex >= count)
                {
                    endIndex = count;
                }
                if (startIndex == endIndex)
                {
                    return;
                }
                if (startIndex >= count)
                {
                    return;
                }

                // Advanced before adding, so a second scroll event does not fetch the same range.
                nextIndex = endIndex;

                Action<List<GameObject>> oneMore = delegate (List<GameObject> l)
                {
                    if (nextIndex >= count)
                    {
                        return;
                    }
                    if (sortField.referenceTarget.type == CATargetType.None)
                    {
                        l.AddRange(ObjectListValue.GetRange(context, nextIndex, 1));
                    }
                    else
                    {
                        l.AddRange(ObjectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                    }
                    nextIndex++;
                };
                if (sortField.referenceTarget.type == CATargetType.None)
                {
                    AddValues(ObjectListValue.GetRange(context, startIndex, endIndex - startIndex), oneMore);
                }
                else
                {
                    AddValues(ObjectListValue.GetSortedRange(context, startIndex, endIndex - startIndex, sortDirection, sortField), oneMore);
                }
            }
        }

        /// <summary>
        /// Checks every condition with the value as the context owner, then resolves to true only
        /// if all results are true. With no conditions the result list is empty, so it resolves to
        /// true.
        /// </summary>
        Deferred RunConditions(GameObject value)
        {
            CATContext valueContext = new CATContext(context, value);
            List<CATCondition> conds = Conditions;

            List<Deferred> conditionDeferreds = new List<Deferred>();
            List<GameObject> targetModifierList = new List<GameObject>();
            foreach (CATCondition cond in conds)
            {
                conditionDeferreds.Add(cond.Check(valueContext, targetModifierList));
            }

            return Deferred.GatherResults(conditionDeferreds).AddCallback(delegate (object result, object[] args)
            {
                List<object> results = result as List<object>;
                for (int i = 0; i < results.Count; i++)
                {
                    if (!((bool)(results[i])))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Reorders items by sortField, reading each item's first DataBindBase Binding as the
        /// owner. The sorted block is placed starting at the first item's original sibling index.
        /// </summary>
        void SortChildren()
        {
            int initialSibling = 0;
            if (children.Count > 0)
            {
                initialSibling = children[0].transform.GetSiblingIndex();
            }
            // One context is reused for every key, with its owner overwritten before each
            // evaluation.
            CATContext newContext = new CATContext(context);
            if (sortDirection == SortDirection.descending)
            {
                children = children
                    .OrderByDescending(delegate (GameObject c)
                    {
                        newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                        return sortField.GetValue(newContext);
                    })
                    .ToList();
            }
            else
            {
                children = children
                    .OrderBy(delegate (GameObject c)
                    {
                        newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                        return sortField.GetValue(newContext);
                    })
                    .ToList();
            }

            for (int i = 0; i < children.Count; i++)
            {
                children[i].transform.SetSiblingIndex(i + initialSibling);
            }
        }

        /// <summary>
        /// Re-sorting is done by a full rebuild, since sorting happens when ranges are fetched and
        /// in DoneAdding. It does nothing before a context is set.
        /// </summary>
        public void Resort()
        {
            if (context == null)
            {
                return;
            }
            RebuildChildren();


        }

        /// <summary>
        /// Creates an item for each value that passes its conditions, then runs DoneAdding and
        /// returns the gathered deferred. A positive delay hands the work to AddValuesC instead.
        /// </summary>
        Deferred AddValues(List<GameObject> values, Action<List<GameObject>> oneMore)
        {
            if (instantiateDelay.GetValue(context) > 0f)
            {
                Deferred dfrd = new Deferred();
                addingCoroutine = StartCoroutine(AddValuesC(values, dfrd, oneMore));
                return dfrd;
            }

            if (context == null)
            {
                return Deferred.Succeed(false);
            }

            // The finally block clears the flag when this method returns, even if an exception is
            // thrown.
            addingValues = true;
            try
            {
                List<Deferred> instantiationDeferreds = new List<Deferred>();
                for (int i = 0; i < values.Count; i++)
                {
                    GameObject value = values[i];

                    instantiationDeferreds.Add(RunConditions(value)
                     .AddCallback(delegate (object result, object[] args)
                     {
                         // A rejected value gets no item; oneMore may queue a replacement.
                         if (!((bool)result))
                         {
                             oneMore(values);
                             return null;
                         }

                         GameObject listItem = null;
                         CATContext newContext = new CATContext(context, value);

                         if (pool == null)
                         {
                             // SetParent with false keeps the prefab's local layout. Only the root
                             // and its direct children receive the new context.
                             listItem = Instantiate(listPrefab);
                             listItem.transform.SetParent(layoutGroup.transform, false);
                             DataBindBase db = listItem.GetComponent<DataBindBase>();
                             if (db != null)
                             {
                                 db.SetContext(newContext);
                             }
                             for (int j = 0; j < listItem.transform.childCount; j++)
                             {
                                 db = listItem.transform.GetChild(j).GetComponent<DataBindBase>();
                                 if (db == null)
                                 {
                                     continue;
                                 }
                                 db.SetContext(newContext);
                             }
                         }
                         else
                         {
                             listItem = pool.Acquire(layoutGroup.transform, newContext);
                         }
                         children.Add(listItem);
                         return null;
                     }));
                }
                // DoneAdding runs after every per-value deferred has resolved.
                return Deferred.GatherResults(instantiationDeferreds)
                     .AddCallback(DoneAdding);
            }
            finally
            {
                addingValues = false;
            }
        }

        /// <summary>
        /// Adds one value per step, waiting for its conditions and then the delay. Each new item
        /// stays transparent until DoneAdding.
        /// </summary>
        IEnumerator AddValuesC(List<GameObject> values, Deferred dfrd, Action<List<GameObject>> oneMore)
        {
            addingValues = true;
            try
            {
                float delay = instantiateDelay.GetValue(context);
                if (waitInstance == null && waitPrefab != null)
                {
                    waitInstance = Instantiate(waitPrefab, transform.parent);
                }

                for (int i = 0; i < values.Count; i++)
                {
                    GameObject value = values[i];
                    // Stops early once another path has cleared addingValues.
                    if (!addingValues)
                    {
                        yield break;
                    }

                    Deferred dfd = RunConditions(value);
                    // Waits for the condition deferred before reading its result.
                    yield return dfd;

                    if (!((bool)dfd.result))
                    {
                        oneMore(values);
                        continue;
                    }

                    CATContext newContext = new CATContext(context, value);
                    GameObject listItem = null;
                    if (pool == null)
                    {
                        listItem = Instantiate(listPrefab);
                        listItem.transform.SetParent(layoutGroup.transform, false);
                        DataBindBase db = listItem.GetComponent<DataBindBase>();
                        if (db != null)
                        {
                            db.SetContext(newContext);
                        }
                        for (int j = 0; j < listItem.transform.childCount; j++)
                        {
                            db = listItem.transform.GetChild(j).GetComponent<DataBindBase>();
                            if (db == null)
                            {
                                continue;
                            }
                            db.SetContext(newContext);
                        }
                    }
                    else
                    {
                        listItem = pool.Acquire(layoutGroup.transform, newContext);
                    }
                    children.Add(listItem);
                    // Hidden until DoneAdding sets its alpha back to 1.
                    CanvasGroup cgrp = listItem.GetOrAddComponent<CanvasGroup>();
                    cgrp.alpha = 0f;
                    yield return new WaitForSeconds(delay);
                }
                // Finishes layout before resolving the caller's deferred with true.
                DoneAdding(null, null);

                dfrd.Callback(true);
            }
            finally
            {
                // Clears both fields so that scrolling can fetch again and RebuildChildren sees no
                // running add.
                addingValues = false;
                addingCoroutine = null;
            }
        }

        /// <summary>
        /// Shared completion step for both add paths. It sorts when a sort field is set, removes
        /// the wait indicator and makes every item fully visible.
        /// </summary>
        object DoneAdding(object result, object[] args)
        {
            if (sortField.referenceTarget.type != CATargetType.None)
            {
                SortChildren();
            }

            if (waitInstance != null)
            {
                Destroy(waitInstance);
                waitInstance = null;
            }
            for (int i = 0; i < children.Count; i++)
            {
                GameObject listItem = children[i];
                CanvasGroup cgrp = listItem.GetComponent<CanvasGroup>();
                if (cgrp != null)
                {
                    cgrp.alpha = 1f;
                }
            }
            // GetComponentsInParent includes this object's own layout group. Rebuilding every
            // group up the chain updates nested sizes at once.
            LayoutGroup[] layoutGroups = GetComponentsInParent<LayoutGroup>();
            foreach (LayoutGroup lg in layoutGroups)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(lg.transform as RectTransform);
            }
            return null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("objectListValue"));
            if (listPrefab == null)
            {
                results.Add(ValidationResult.Error(this, "listPrefab", "Must specify a prefab to use."));
            }
            return results;
        }

        /// <summary>
        /// Returns pooled items on close. Without a pool, the items are left in place.
        /// </summary>
        public override void OnClose()
        {
            if (pool != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    pool.Return(children[i]);
                }
                children.Clear();
            }
        }		
    }
}
