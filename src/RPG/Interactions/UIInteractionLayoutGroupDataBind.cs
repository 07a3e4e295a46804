/*
 * Fills a layout group with one row per game object in the "Interactions" list held in the context
 * scope, with optional paging, infinite scroll, sorting, per-row conditions, object pools and
 * filler tiles. SetContext builds the context and calls BindData, which calls RebuildChildren.
 * That clears old rows, subscribes to list changes, picks the index window for the page mode and
 * hands the items to AddValues. AddValues filters each item through the child conditions and makes
 * its row at once or, with a delay, one per step in a coroutine; a rejected item pulls in the next
 * one through nextIndex while more remain. DoneAdding then sorts, reveals and re-lays out the
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.ObjectPooling;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.RPG.Interactions
{
    [CATegory("UI/Layout/Grid", 0, 0, typeof(GridLayoutGroup))]
    [CATegory("UI/Layout/Horizontal", 0, 0, typeof(HorizontalLayoutGroup))]
    [CATegory("UI/Layout/Vertical", 0, 0, typeof(VerticalLayoutGroup))]
    [RequireComponent(typeof(LayoutGroup))]
    [CATAllowSubObjects(typeof(CATCondition))]

    //changed code from default ListDataBind to access the variable "scope" directly.

    public class UIInteractionLayoutGroupDataBind : DataBindBase
    {
        /// <summary>
        /// Instantiated for each row when no pool is set, unless the item carries a
        /// ListPrefabOverrider with its own prefab; Validate reports an error when this is null.
        /// </summary>
        public GameObject listPrefab;
        /// <summary>
        /// Filler tile that is created, or taken from the empty pool, for each slot below
        /// minimumListed.
        /// </summary>
        public GameObject emptyListPrefab;
        [Tooltip("Will display empty tiles up to the minimum if enough items are not bound.\nOnly works with no paging and no delay.")]
        public int minimumListed;
        /// <summary>
        /// Paginated shows one page, InfiniteScroll grows as the parent ScrollRect nears its end,
        /// and any other mode shows the whole list.
        /// </summary>
        public PageMode pageMode;
        public IntegerValue itemsPerPage;
        /// <summary>
        /// Threshold that OnScrolled compares against the remaining scroll distance, in layout
        /// units; below it the next chunk is fetched.
        /// </summary>
        public FloatValue fetchMoreItemsPosition;
        public BoolValue scrollHorizontal;
        /// <summary>
        /// When its reference target type is not None, items are fetched as sorted ranges and the
        /// rows are re-sorted in DoneAdding.
        /// </summary>
        public UntypedValue sortField;
        public SortDirection sortDirection;
        /// <summary>
        /// Above zero, rows are added by a coroutine with this many seconds between them.
        /// </summary>
        public FloatValue instantiateDelay;
        public GameObject waitPrefab;
        /// <summary>
        /// Names the row pool; the filler pool is looked up as this name with an "empty_" prefix.
        /// </summary>
        public StringValue objectPoolName;

        private GameObjectListValue objectListValue
        {
            // Looked up from the current context's scope on every access, so it follows whichever
            // context was set last.
            get { return (context.scope["Interactions"]) as GameObjectListValue; }
        }

        /// <summary>
        /// Only one list subscription is kept: each rebuild drops the previous one before
        /// subscribing again.
        /// </summary>
        private EventSubscription dataSub;
        /// <summary>
        /// True while rows are being added; OnScrolled ignores scrolling meanwhile, and the
        /// coroutine stops at its next item if the flag is cleared.
        /// </summary>
        private bool addingValues;
        private Coroutine addingCoroutine;
        private int currentPage;
        private LayoutGroup layoutGroup;
        private List<GameObject> children;
        private List<GameObject> emptyChildren;
        private ScrollRect scrollRect;
        private GameObject waitInstance;
        /// <summary>
        /// Index just past the last list item fetched so far; oneMore and OnScrolled advance it,
        /// and infinite-scroll rebuilds keep rows up to it.
        /// </summary>
        private int nextIndex;

        /// <summary>
        /// With no pool set, rows are instantiated and destroyed instead of acquired and returned.
        /// </summary>
        private ObjectPool pool;
        private ObjectPool emptyPool;

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            // The page is clamped to the range 0 to PageCount - 1; with an empty list PageCount is
            // 0, so the value ends up as 0.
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
                // Before Start the rebuild is left to Start itself.
                if (started)
                {
                    RebuildChildren();
                }
            }
        }

        /// <summary>
        /// Ceiling division of the list count by items per page. Example: 10 items at 4 per page
        /// give 10 / 4 = 2, plus 1 for the remainder, so 3 pages; 8 items give exactly 2.
        /// </summary>
        public int PageCount
        {
            get
            {
                var items = itemsPerPage.GetValue(context);
                var total = objectListValue.Count(context);
                if (total % items == 0)
                {
                    return total / items;
                }
                else
                {
                    return (total / items) + 1;
                }
            }
        }

        /// <summary>
        /// Counts real rows plus filler tiles; before Awake has made the lists, it is 0.
        /// </summary>
        public int VisibleSlotCount
        {
            get
            {
                if (children == null)
                {
                    return 0;
                }
                if (emptyChildren == null)
                {
                    return children.Count;
                }
                return children.Count + emptyChildren.Count;
            }
        }

        private List<CATCondition> Conditions
        {
            get
            {
                return FilterChildren<CATCondition>();
            }
        }

        /// <summary>
        /// Creates the row lists that RebuildChildren, OnScrolled and OnClose rely on; filler
        /// capacity is reserved up front.
        /// </summary>
        protected void Awake()
        {
            layoutGroup = GetComponent<LayoutGroup>();
            children = new List<GameObject>();
            emptyChildren = new List<GameObject>(minimumListed);
        }

        protected override void Start()
        {
            base.Start();
            // Rows are built here only when a context was already set; otherwise SetContext
            // triggers the first build.
            if (context != null)
            {
                RebuildChildren();
            }
        }

        protected override void BindData()
        {
            base.BindData();

            RebuildChildren();
        }

        public override void SetContext(CATContext newContext)
        {
            // An inactive object only stores the new context; an active one that has not started
            // stores it and defers it through DelaySetContext.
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

            // Pools are resolved from the incoming context; if the name is empty or no pool
            // service is found, pool and emptyPool keep whatever they held before.
            var obpn = objectPoolName.GetValue(newContext);
            if (!string.IsNullOrEmpty(obpn))
            {
                var conductor = Conductor.GetConductor();
                if (conductor != null)
                {
                    var service = conductor.GetLocalServiceByInterface<IObjectPoolService>();
                    if (service != null)
                    {
                        pool = service.GetPool(obpn);
                        emptyPool = service.GetPool("empty_" + obpn);
                    }
                }
            }

            var go = bindTo.First(newContext);
            // Old binding subscriptions are cancelled before new ones are added, so earlier
            // bindings stop triggering rebinds.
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
                    // Each binding event moves the owner to the event's object: the GameObject
                    // itself, the first entry of a non-empty GameObject list, or a component's
                    // object. Any other data leaves the owner as it is, but the view is rebound
                    // either way.
                    bindSubs.Add(bindTo.DataBindings[i].Subscribe(CATarget.StripTypePrefix(bindTo.referenceName), (CATEvent obj) =>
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
                    }, false));
                }
            }

            // The new context wraps the incoming one with the first bound object as owner;
            // BindData then rebuilds the rows against it.
            context = new CATContext(newContext, go);

            BindData();
        }

        private void RebuildChildren()
        {
            if (layoutGroup == null)
            {
                return;
            }
            // Old rows go back to their pool or are destroyed, matching how they were made, before
            // the lists are cleared.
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
            for (int i = 0; i < emptyChildren.Count; i++)
            {
                if (emptyPool == null)
                {
                    Destroy(emptyChildren[i]);
                }
                else
                {
                    emptyPool.Return(emptyChildren[i]);
                }
            }
            children.Clear();
            emptyChildren.Clear();
            var total = objectListValue.Count(context);

            if (dataSub != null)
            {
                dataSub.Unsubscribe();
            }

            // Any change to the list triggers a full rebuild.
            dataSub = objectListValue.Subscribe(context, (CATEvent obj) => {
                RebuildChildren();
            }, false);

            var startIndex = 0;
            var endIndex = total;
            // Example: 5 per page, page 2 and 12 items give a window of 10 to 15, clamped to 12,
            // so items 10 and 11. If the start passes the total, say with 8 items, it becomes 8 -
            // 10 = -2, raised to 0, giving items 0 to 4.
            if (pageMode == PageMode.Paginated)
            {
                var items = itemsPerPage.GetValue(context);
                startIndex = items * currentPage;
                if (startIndex > total)
                {
                    startIndex = total - startIndex;
                    if (startIndex < 0)
                    {
                        startIndex = 0;
                    }
                }
                endIndex = startIndex + items;
                if (endIndex > total)
                {
                    endIndex = total;
                }
            }
            else if (pageMode == PageMode.InfiniteScroll)
            {
                // The parent ScrollRect is found and hooked once, on the first infinite-scroll
                // rebuild.
                if (scrollRect == null)
                {
                    scrollRect = GetComponentInParent<ScrollRect>();
                    scrollRect.onValueChanged.AddListener(OnScrolled);
                }
                var items = itemsPerPage.GetValue(context);
                endIndex = startIndex + items;
                // Keeps rows already scrolled in across rebuilds. Example: 10 per page, nextIndex
                // 30 and 25 items give a window of 0 to 30, clamped to 25.
                if (nextIndex > 0 && nextIndex > startIndex + items)
                {
                    endIndex = nextIndex;
                }
                if (endIndex > total)
                {
                    endIndex = total;
                }
            }
            // Stops a delayed add still running from the previous rebuild so its rows are not
            // mixed into the new ones.
            if (addingCoroutine != null)
            {
                StopCoroutine(addingCoroutine);
            }
            // oneMore is called for each item its conditions reject. It appends the item at
            // nextIndex to the list being added, so a window of 0 to 5 with item 2 rejected also
            // tries item 5 and moves nextIndex to 6. The adding loops re-read Count on each pass,
            // so an item appended while a loop is still running gets its own turn.
            nextIndex = endIndex;
            Action<List<GameObject>> oneMore = (List<GameObject> l) => {
                if (nextIndex >= total)
                {
                    return;
                }
                if (sortField.referenceTarget.type != CATargetType.None)
                {
                    l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                }
                else
                {
                    l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                }
                nextIndex++;
            };

            if (sortField.referenceTarget.type != CATargetType.None)
            {
                AddValues(objectListValue.GetSortedRange(context, startIndex, endIndex - startIndex, sortDirection, sortField), oneMore);
            }
            else
            {
                AddValues(objectListValue.GetRange(context, startIndex, endIndex - startIndex), oneMore);
            }

            // Filler tiles are counted against the whole list, not the window. Example:
            // minimumListed 6 and 4 items give 2 filler tiles.
            var val = objectListValue.GetValue(context).Count;

            if (minimumListed > val && emptyListPrefab != null)
            {
                var amount = minimumListed - val;
                if (emptyPool == null)
                {
                    for (int i = 0; i < amount; i++)
                    {
                        var item = Instantiate(emptyListPrefab);
                        item.transform.SetParent(layoutGroup.transform, false);
                        emptyChildren.Add(item);
                    }
                }
                else
                {
                    for (int i = 0; i < amount; i++)
                    {
                        // Pooled filler tiles are acquired with a null context.
                        emptyChildren.Add(emptyPool.Acquire(layoutGroup.transform, null));
                    }
                }
            }
        }

        /// <summary>
        /// Measures how far the view is from the end of the content: horizontally, 1 - x of the
        /// normalized position times the preferred width; vertically, y times the preferred height.
        /// Example: y 0.05 and height 2000 give 100, which fetches more when the threshold is 150.
        /// </summary>
        private void OnScrolled(Vector2 position)
        {
            if (children.Count == 0)
            {
                return;
            }
            if (addingValues)
            {
                return;
            }
            var valueToCompare = 0f;
            if (scrollHorizontal.GetValue(context))
            {
                valueToCompare = (1f - position.x) * layoutGroup.preferredWidth;
            }
            else
            {
                valueToCompare = position.y * layoutGroup.preferredHeight;
            }
            if (valueToCompare < fetchMoreItemsPosition.GetValue(context))
            {
                // Here startIndex holds the list count and total holds nextIndex. Example: 25
                // items, nextIndex 20 and 10 per page give an end of 30, clamped to 25, so items
                // 20 to 24 are added and nextIndex becomes 25; with nothing left, the method
                // returns.
                var startIndex = objectListValue.Count(context);
                var total = nextIndex;
                var endIndex = total + itemsPerPage.GetValue(context);
                if (endIndex >= startIndex)
                {
                    endIndex = startIndex;
                }
                if (total == endIndex)
                {
                    return;
                }
                if (total >= startIndex)
                {
                    return;
                }
                nextIndex = endIndex;
                Action<List<GameObject>> oneMore = (List<GameObject> l) =>
                {
                    if (nextIndex >= startIndex)
                    {
                        return;
                    }
                    if (sortField.referenceTarget.type != CATargetType.None)
                    {
                        l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                    }
                    else
                    {
                        l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                    }
                    nextIndex++;
                };
                if (sortField.referenceTarget.type != CATargetType.None)
                {
                    AddValues(objectListValue.GetSortedRange(context, total, endIndex - total, sortDirection, sortField), oneMore);
                }
                else
                {
                    AddValues(objectListValue.GetRange(context, total, endIndex - total), oneMore);
                }
            }
        }

        /// <summary>
        /// Checks every child condition with a context owned by the item, all sharing one targets
        /// list; the item passes only if every result is true.
        /// </summary>
        private Deferred RunConditions(GameObject value)
        {
            var newContext = new CATContext(context, value);
            var conds = Conditions;
            List<Deferred> dlist = new List<Deferred>();
            var list = new List<GameObject>();
            foreach (var c in conds)
            {
                dlist.Add(c.Check(newContext, list));
            }
            return Deferred.GatherResults(dlist).AddCallback((object result, object[] args) =>
            {
                var rlist = result as List<object>;
                for (int i = 0; i < rlist.Count; i++)
                {
                    if (!(bool)rlist[i])
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        private void SortChildren()
        {
            var startIndex = 0;
            if (children.Count > 0)
            {
                // Sorting reuses the sibling slots starting at the first row's index, so rows stay
                // after any siblings placed before them.
                startIndex = children[0].transform.GetSiblingIndex();

            }
            CATContext newContext = new CATContext(context);
            if (sortDirection == SortDirection.descending)
            {
                children = children.OrderByDescending(c => {
                    // The sort key is read with the owner set to the row's bound object, taken
                    // from the first DataBindBase in the row; one context is reused for all rows.
                    newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            else
            {
                children = children.OrderBy(c => {
                    newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            for (int i = 0; i < children.Count; i++)
            {
                children[i].transform.SetSiblingIndex(i + startIndex);
            }
        }

        public void Resort()
        {
            // Without a context there is nothing to bind, so the call does nothing.
            if (context == null)
            {
                return;
            }
            RebuildChildren();
        }

        private Deferred AddValues(List<GameObject> values, Action<List<GameObject>> oneMore)
        {
            // With a delay, the coroutine does the work and resolves the returned deferred;
            // otherwise each row is made as its item's conditions resolve, and DoneAdding runs
            // once all have resolved.
            if (instantiateDelay.GetValue(context) > 0f)
            {
                var post = new Deferred();
                addingCoroutine = StartCoroutine(AddValuesC(values, post, oneMore));
                return post;
            }
            if (context == null)
            {
                return Deferred.Succeed(false);
            }
            addingValues = true;
            try
            {
                List<Deferred> gather = new List<Deferred>();
                for (int i = 0; i < values.Count; i++)
                {
                    var value = values[i];
                    // The overrider is looked up on the data item, and only the non-pooled path
                    // uses it.
                    var overrider = value.GetComponentInChildren<ListPrefabOverrider>();
                    gather.Add(RunConditions(value).AddCallback((object result, object[] args) =>
                    {
                        
                        if (!(bool)result)
                        {
                            oneMore(values);
                            return null;
                        }
                        GameObject go;
                        var newContext = new CATContext(context, value);
                        if (pool == null)
                        {
                            if (overrider != null && overrider.overridePrefab != null)
                            {
                                go = Instantiate(overrider.overridePrefab);
                            }
                            else
                            {
                                go = Instantiate(listPrefab);
                            }
                            // Passing false to SetParent keeps the prefab's local layout values
                            // instead of its world position.
                            go.transform.SetParent(layoutGroup.transform, false);
                            var bind = go.GetComponent<DataBindBase>();
                            if (bind != null)
                            {
                                bind.SetContext(newContext);
                            }
                            // Only the root and its direct children get the context, not deeper
                            // descendants.
                            for (int j = 0; j < go.transform.childCount; j++)
                            {
                                bind = go.transform.GetChild(j).GetComponent<DataBindBase>();
                                if (bind == null)
                                {
                                    continue;
                                }
                                bind.SetContext(newContext);
                            }
                        }
                        else
                        {
                            // Pooled rows receive the context through Acquire instead of through
                            // SetContext calls here.
                            go = pool.Acquire(layoutGroup.transform, newContext);
                        }
                        children.Add(go);

                        return null;
                    }));
                }
                return Deferred.GatherResults(gather).AddCallback(DoneAdding);
            }
            finally
            {
                addingValues = false;
            }
        }

        private System.Collections.IEnumerator AddValuesC(List<GameObject> values, Deferred dfrd, Action<List<GameObject>> oneMore)
        {
            addingValues = true;
            try
            {
                var delay = instantiateDelay.GetValue(context);

                if (waitInstance == null && waitPrefab != null)
                {
                    waitInstance = Instantiate(waitPrefab, transform.parent);
                }

                for (int i = 0; i < values.Count; i++)
                {
                    var value = values[i];
                    if (!addingValues)
                    {
                        yield break;
                    }
                    var def = RunConditions(value);
                    // Waits for the item's conditions before reading their result.
                    yield return def;
                    if (!(bool)def.result)
                    {
                        oneMore(values);
                        continue;
                    }
                    var newContext = new CATContext(context, value);
                    GameObject go;
                    if (pool == null)
                    {
                        var overrider = value.GetComponentInChildren<ListPrefabOverrider>();
                        if (overrider != null && overrider.overridePrefab != null)
                        {
                            go = Instantiate(overrider.overridePrefab);
                        }
                        else
                        {
                            go = Instantiate(listPrefab);
                        }
                        go.transform.SetParent(layoutGroup.transform, false);
                        var bind = go.GetComponent<DataBindBase>();
                        if (bind != null)
                        {
                            bind.SetContext(newContext);
                        }
                        for (int j = 0; j < go.transform.childCount; j++)
                        {
                            bind = go.transform.GetChild(j).GetComponent<DataBindBase>();
                            if (bind == null)
                            {
                                continue;
                            }
                            bind.SetContext(newContext);
                        }
                    }
                    else
                    {
                        go = pool.Acquire(layoutGroup.transform, newContext);
                    }
                    children.Add(go);
                    var cgrp = go.GetOrAddComponent<CanvasGroup>();
                    // Rows stay invisible until DoneAdding sets every row's alpha back to 1.
                    cgrp.alpha = 0f;
                    yield return new WaitForSeconds(delay);
                }
                // Sorting and layout run once after the last row, then the deferred returned by
                // AddValues resolves with true.
                DoneAdding(null, null);
                dfrd.Callback(true);
            }
            finally
            {
                // Also runs when the loop ends early, so OnScrolled can fetch again and the next
                // rebuild finds no coroutine to stop.
                addingValues = false;
                addingCoroutine = null;
            }
        }

        /// <summary>
        /// Shaped as a deferred callback so AddValues can chain it after the gathered results; its
        /// arguments are not read.
        /// </summary>
        private object DoneAdding(object result, object[] args)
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
                var child = children[i];
                var canvasGroup = child.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }
            // Rebuilds this layout group and every one above it at once, so nested layouts take
            // the new rows' sizes right away.
            var grps = GetComponentsInParent<LayoutGroup>();
            foreach (var grp in grps)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(grp.transform as RectTransform);
            }
            return null;
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("objectListValue"));
            if (listPrefab == null)
            {
                results.Add(ValidationResult.Error(this, "listPrefab", "Must specify a prefab to use."));
            }

            return results;
        }

        public override void OnClose()
        {
            // Only pooled rows are returned and their lists cleared; without a pool, the rows stay
            // in place.
            if (pool != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    pool.Return(children[i]);
                }
                children.Clear();
            }
            if (emptyPool != null)
            {
                for (int i = 0; i < emptyChildren.Count; i++)
                {
                    emptyPool.Return(emptyChildren[i]);
                }
                emptyChildren.Clear();
            }
        }
    }
}
