/*
 * Fills a layout group with one instantiated or pooled prefab per GameObject in a bound list. It
 * supports paging, infinite scrolling, sorting, per-item conditions, delayed adding and empty
 * filler tiles. SetContext resolves the object pools, rebinds to the target and calls BindData,
 * which calls RebuildChildren. RebuildChildren removes the old children, subscribes so any list
 * change rebuilds, picks the index range for the page mode and passes it to AddValues. AddValues
 * checks the child CATCondition objects per item, and an item that fails pulls the next one from
 * nextIndex; OnScrolled appends further batches. DoneAdding then sorts, reveals and relayouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT.Values;
using EldeVia.CAT.ObjectPooling;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT {
    [CATAllowSubObjects(typeof(CATCondition))]
    [CATegory("UI/Layout/Grid", required: typeof(GridLayoutGroup))]
    [CATegory("UI/Layout/Horizontal", required: typeof(HorizontalLayoutGroup))]
    [CATegory("UI/Layout/Vertical", required: typeof(VerticalLayoutGroup))]
    [RequireComponent(typeof(LayoutGroup))]
    public class UILayoutGroupDataBind : DataBindBase {

        public GameObjectListValue objectListValue;
        public GameObject listPrefab;
        public GameObject emptyListPrefab;
        [Tooltip("Will display empty tiles up to the minimum if enough items are not bound.\nOnly works with no paging and no delay.")]
        public int minimumListed;
        public PageMode pageMode;
        public IntegerValue itemsPerPage;
        public FloatValue fetchMoreItemsPosition;
        public BoolValue scrollHorizontal;
        public UntypedValue sortField;
        public SortDirection sortDirection;
        public FloatValue instantiateDelay;
        public GameObject waitPrefab;
        public StringValue objectPoolName;

        /// <summary>
        /// Holds a single list subscription; RebuildChildren replaces it each time, so
        /// subscriptions do not pile up.
        /// </summary>
        private EventSubscription dataSub;
        /// <summary>
        /// True while a batch is being added, so OnScrolled does not start a second overlapping
        /// batch.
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
        /// Index of the first list item not yet requested. It is shared by the initial batch, the
        /// scroll batches and the oneMore refills.
        /// </summary>
        private int nextIndex;
        /// <summary>
        /// When set, children are acquired from and returned to the pool instead of being
        /// instantiated and destroyed. emptyPool does the same for filler tiles.
        /// </summary>
        private ObjectPool pool;
        private ObjectPool emptyPool;

        protected void Awake() {
            layoutGroup = GetComponent<LayoutGroup>();
            children = new List<GameObject>();
            // minimumListed only sets the starting capacity here; the filler tiles are created in
            // RebuildChildren.
            emptyChildren = new List<GameObject>(minimumListed);
        }

        /// <summary>
        /// A context that is already present when Start runs is built immediately.
        /// </summary>
        protected override void Start() {
            base.Start();
            if(context != null) {
                RebuildChildren();
            }
        }

        protected override void BindData() {
            base.BindData();
            RebuildChildren();
        }

        /// <summary>
        /// An inactive object, or one that has not started, only stores the context; it is applied
        /// later, through DelaySetContext in the second case.
        /// </summary>
        public override void SetContext(CATContext newContext) {
            if(!gameObject.activeInHierarchy) {
                setNewContext = newContext;
                return;
            }
            if(!started) {
                setNewContext = newContext;
                StartCoroutine(DelaySetContext());
                return;
            }
            // Pools are looked up by name through the Conductor's local IObjectPoolService. The
            // filler pool is the same name prefixed with "empty_", used only if it exists. An
            // empty name leaves the previous pools in place.
            string poolName = objectPoolName.GetValue(newContext);
            if(!string.IsNullOrEmpty(poolName)) {
                var conductor = Conductor.GetConductor();
                if(conductor != null) {
                    var poolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();
                    if(poolService != null) {
                        pool = poolService.GetPool(poolName);
                        emptyPool = poolService.HasPool("empty_" + poolName) ? poolService.GetPool("empty_" + poolName) : null;
                    }
                }
            }

            GameObject referenceValue = bindTo.First(newContext);
            // Subscriptions from an earlier context are unsubscribed before new ones are added.
            for(int i = 0; i < bindSubs.Count; i++) {
                if(bindSubs[i] != null) {
                    bindSubs[i].Unsubscribe();
                }
            }
            if(bindTo.DataBindings != null) {
                for(int i = 0; i < bindTo.DataBindings.Count; i++) {
                    // When a binding reports new data, the owner becomes that GameObject, the
                    // first entry of a non-empty GameObject list, or a component's GameObject, and
                    // the list is rebound. Any other data keeps the old owner but still rebinds.
                    bindSubs.Add(bindTo.DataBindings[i].Subscribe(CATarget.StripTypePrefix(bindTo.referenceName), (obj) => {
                        if(obj.data is GameObject) {
                            context.owner = obj.data as GameObject;
                        } else if(obj.data is List<GameObject> && (obj.data as List<GameObject>).Count > 0) {
                            context.owner = (obj.data as List<GameObject>)[0];
                        } else if(obj.data is Component) {
                            context.owner = (obj.data as Component).gameObject;
                        }
                        BindData();
                    }));
                }
            }
            // The new context wraps the given one and is owned by the first resolved target.
            context = new CATContext(newContext, referenceValue);
            BindData();
        }

        /// <summary>
        /// Clears all items and adds them again.
        /// </summary>
        private void RebuildChildren() {
            // Before Awake there is no layout group or children list, so there is nothing to
            // rebuild.
            if(layoutGroup == null) {
                return;
            }
            // Existing children go back to their pool, or are destroyed when none is set, so each
            // rebuild starts from an empty layout.
            for(int i = 0; i < children.Count; i++) {
                if(pool == null) {
                    Destroy(children[i]);
                } else {
                    pool.Return(children[i]);
                }
            }
            for(int i = 0; i < emptyChildren.Count; i++) {
                if(emptyPool == null) {
                    Destroy(emptyChildren[i]);
                } else {
                    emptyPool.Return(emptyChildren[i]);
                }
            }
            children.Clear();
            emptyChildren.Clear();
            int count = objectListValue.Count(context);
            if(dataSub != null) {
                dataSub.Unsubscribe();
            }
            // Any change to the list triggers a full rebuild rather than an incremental update.
            dataSub = objectListValue.Subscribe(context, (obj) => {
                RebuildChildren();
            });
            int start = 0;
            int end = count;
            // Paginated mode: with 10 per page and 25 items, page 2 covers 20 to 25. If start
            // passes the count, for example page 2 of 5 items, count - start is -15, which is
            // clamped to 0, so the first page is shown.
            if(pageMode == PageMode.Paginated) {
                int perPage = itemsPerPage.GetValue(context);
                start = perPage * currentPage;
                if(start > count) {
                    start = count - start;
                    if(start < 0) {
                        start = 0;
                    }
                }
                if(start < 0) {
                    start = 0;
                }
                end = start + perPage;
                if(end > count) {
                    end = count;
                }
            } else if(pageMode == PageMode.InfiniteScroll) {
                // The ScrollRect is looked up in the parents once, and its scroll events drive
                // OnScrolled.
                if(scrollRect == null) {
                    scrollRect = GetComponentInParent<ScrollRect>();
                    scrollRect.onValueChanged.AddListener(OnScrolled);
                }
                int perPage = itemsPerPage.GetValue(context);
                end = start + perPage;
                // If scrolling has already loaded past the first page, the rebuild keeps
                // everything up to nextIndex. For example, with 10 per page and nextIndex 30,
                // items 0 to 30 are rebuilt.
                if(nextIndex > 0 && nextIndex > start + perPage) {
                    end = nextIndex;
                }
                if(end > count) {
                    end = count;
                }
            }
            if(addingCoroutine != null) {
                StopCoroutine(addingCoroutine);
            }
            // nextIndex points just past the requested range, so refills and scroll batches
            // continue from there.
            nextIndex = end;
            // Appends the next unrequested item to the list being added. An item rejected by a
            // condition is then replaced by a loop that is still reading that list, keeping the
            // batch size while items remain.
            Action<List<GameObject>> oneMore = (l) => {
                if(nextIndex >= count) {
                    return;
                }
                // A set sort field fetches items in sorted order, so the refill follows the same
                // order as the batch.
                if(sortField.referenceTarget.type != CATargetType.None)
                    l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                else
                    l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                nextIndex++;
            };
            if(sortField.referenceTarget.type != CATargetType.None)
                AddValues(objectListValue.GetSortedRange(context, start, end - start, sortDirection, sortField), oneMore);
            else
                AddValues(objectListValue.GetRange(context, start, end - start), oneMore);
            // Fillers are based on the full list count, not on how many items are shown or passed
            // conditions. For example, a minimum of 6 with 4 items in the list adds 2 empty tiles.
            int vct = objectListValue.GetValue(context).Count;
            if(minimumListed > vct && emptyListPrefab != null) {
                int needed = minimumListed - vct;
                if(emptyPool == null) {
                    for(int i = 0; i < needed; i++) {
                        var child = Instantiate(emptyListPrefab);
                        child.transform.SetParent(layoutGroup.transform, false);
                        emptyChildren.Add(child);
                    }
                } else {
                    for(int i = 0; i < needed; i++) {
                        emptyChildren.Add(emptyPool.Acquire(layoutGroup.transform, null));
                    }
                }
            }
        }

        /// <summary>
        /// Listens for scroll events.
        /// </summary>
        private void OnScrolled(Vector2 position) {
            // Nothing is fetched before the first batch exists, or while a batch is still being
            // added.
            if(children.Count == 0) {
                return;
            }
            if(addingValues) {
                return;
            }
            float pos = 0;
            // Horizontal: (1 - x) times the preferred width shrinks toward 0 as the view nears the
            // right end. Vertical: y times the preferred height shrinks as the view nears the
            // bottom. For example, y 0.04 with height 2000 gives 80, which fetches if the
            // threshold is 100.
            if(scrollHorizontal.GetValue(context)) {
                pos = (1 - position.x) * layoutGroup.preferredWidth;
            } else {
                pos = position.y * layoutGroup.preferredHeight;
            }
            if(pos < fetchMoreItemsPosition.GetValue(context)) {
                int count = objectListValue.Count(context);
                int start = nextIndex;
                int end = start + itemsPerPage.GetValue(context);
                if(end >= count) {
                    end = count;
                }
                // An empty range, or a start at or past the count, means the list is fully loaded.
                if(start == end) {
                    return;
                }
                if(start >= count) {
                    return;
                }
                nextIndex = end;
                Action<List<GameObject>> oneMore = (l) => {
                    if(nextIndex >= count) {
                        return;
                    }
                    // The refill follows the same order as the batch it fills.
                    if(sortField.referenceTarget.type != CATargetType.None)
                        l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                    else
                        l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                    nextIndex++;
                };
                if(sortField.referenceTarget.type != CATargetType.None)
                    AddValues(objectListValue.GetSortedRange(context, start, end - start, sortDirection, sortField), oneMore);
                else
                    AddValues(objectListValue.GetRange(context, start, end - start), oneMore);
            }
        }

        /// <summary>
        /// Checks the conditions on objects before showing them.
        /// </summary>
        private Deferred RunConditions(GameObject value) {
            // Each condition sees a context owned by the item. The result is true only if every
            // condition returns true, and also when there are no conditions.
            CATContext newContext = new CATContext(context, value);
            List<CATCondition> conds = Conditions;
            List<Deferred> deferrals = new List<Deferred>();
            List<GameObject> overrides = new List<GameObject>();
            foreach(var cond in conds) {
                deferrals.Add(cond.Check(newContext, overrides));
            }

            return Deferred.GatherResults(deferrals).AddCallback((result, args) => {
                var list = result as List<object>;
                for(int i = 0; i < list.Count; i++) {
                    if(!(bool)list[i]) {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Sorts the children based on the sort data.
        /// </summary>
        private void SortChildren() {
            // The sorted block starts at the sibling index the first child had, so siblings placed
            // before the list keep their place.
            int sibling = 0;
            if(children.Count > 0) {
                sibling = children[0].transform.GetSiblingIndex();
            }
            CATContext newContext = new CATContext(context);
            if(sortDirection == SortDirection.descending) {
                children = children.OrderByDescending(c => {
                    // One context is reused, with its owner switched to each child's bound object
                    // before the sort key is read.
                    newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(newContext);
                }).ToList();
            } else {
                children = children.OrderBy(c => {
                    newContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            for(int i = 0; i < children.Count; i++) {
                children[i].transform.SetSiblingIndex(i + sibling);
            }
        }

        /// <summary>
        /// Sorts the children based on the sort data.
        /// </summary>
        public void Resort() {
            // A full rebuild is used, so the sorted range is fetched again and DoneAdding sorts
            // it.
            if(context == null) {
                return;
            }
            RebuildChildren();
        }

        /// <summary>
        /// Instantiates prefabs for a list of values.
        /// </summary>
        private Deferred AddValues(List<GameObject> values, Action<List<GameObject>> oneMore) {
            // A positive delay hands the work to AddValuesC, and the returned Deferred completes
            // when that coroutine finishes.
            if(instantiateDelay.GetValue(context) > 0) {
                var dfrd = new Deferred();
                addingCoroutine = StartCoroutine(AddValuesC(values, dfrd, oneMore));
                return dfrd;
            }
            if(context == null)
                return Deferred.Succeed(false);
            // addingValues covers only this synchronous loop and is reset in finally, even if
            // condition callbacks finish later.
            addingValues = true;
            try {
                List<Deferred> defs = new List<Deferred>();
                for(int i = 0; i < values.Count; i++) {
                    GameObject value = values[i];
                    // A data item can carry a ListPrefabOverrider that swaps the prefab; the pool
                    // path does not use it.
                    var overrider = value.GetComponentInChildren<ListPrefabOverrider>();
                    defs.Add(RunConditions(value).AddCallback((result, args) => {
                        if(!(bool)result) {
                            oneMore(values);
                            return null;
                        }
                        GameObject child;
                        CATContext newContext = new CATContext(context, value);
                        if(pool == null) {
                            if(overrider != null && overrider.overridePrefab != null) {
                                child = Instantiate(overrider.overridePrefab);
                            } else {
                                child = Instantiate(listPrefab);
                            }
                            // SetParent with false keeps the prefab's local layout values. The
                            // context is set on the root and on direct children only, not deeper
                            // descendants.
                            child.transform.SetParent(layoutGroup.transform, false);
                            var databind = child.GetComponent<DataBindBase>();
                            if(databind != null) {
                                databind.SetContext(newContext);
                            }
                            for(int c = 0; c < child.transform.childCount; c++) {
                                databind = child.transform.GetChild(c).GetComponent<DataBindBase>();
                                if(databind == null) {
                                    continue;
                                }
                                databind.SetContext(newContext);
                            }
                        } else {
                            child = pool.Acquire(layoutGroup.transform, newContext);
                        }
                        children.Add(child);
                        return null;
                    }));
                }
                // DoneAdding runs once, after every item's condition callback has finished.
                return Deferred.GatherResults(defs).AddCallback(DoneAdding);
            } finally {
                addingValues = false;
            }
        }

        /// <summary>
        /// Instantiates prefabs for a list of values.
        /// </summary>
        private IEnumerator AddValuesC(List<GameObject> values, Deferred dfrd, Action<List<GameObject>> oneMore) {
            addingValues = true;
            try {
                float delay = instantiateDelay.GetValue(context);
                // The wait prefab is created under this object's parent and stays until DoneAdding
                // destroys it.
                if(waitInstance == null && waitPrefab != null) {
                    waitInstance = Instantiate(waitPrefab, transform.parent);
                }
                for(int i = 0; i < values.Count; i++) {
                    GameObject value = values[i];
                    // Each item re-checks the flag, so clearing addingValues ends the loop early.
                    if(!addingValues) {
                        yield break;
                    }
                    Deferred d = RunConditions(value);
                    // The condition Deferred is yielded before its result is read; a rejected item
                    // pulls a replacement through oneMore.
                    yield return d;
                    if(!(bool)d.result) {
                        oneMore(values);
                        continue;
                    }
                    CATContext newContext = new CATContext(context, value);
                    GameObject listItem;
                    var overrider = value.GetComponentInChildren<ListPrefabOverrider>();
                    if(pool == null) {
                        if(overrider != null && overrider.overridePrefab != null) {
                            listItem = Instantiate(overrider.overridePrefab);
                        } else {
                            listItem = Instantiate(listPrefab);
                        }
                        listItem.transform.SetParent(layoutGroup.transform, false);
                        var databind = listItem.GetComponent<DataBindBase>();
                        if(databind != null) {
                            databind.SetContext(newContext);
                        }
                        for(int c = 0; c < listItem.transform.childCount; c++) {
                            databind = listItem.transform.GetChild(c).GetComponent<DataBindBase>();
                            if(databind == null) {
                                continue;
                            }
                            databind.SetContext(newContext);
                        }
                    } else {
                        listItem = pool.Acquire(layoutGroup.transform, newContext);
                    }
                    children.Add(listItem);
                    // Each new item is hidden with alpha 0, and DoneAdding reveals them all
                    // together. The delay only spaces out their creation.
                    var cgrp = listItem.GetOrAddComponent<CanvasGroup>();
                    cgrp.alpha = 0;
                    yield return new WaitForSeconds(delay);
                }
                // Finishes the batch as the synchronous path does, then completes the caller's
                // Deferred with true.
                DoneAdding(null, null);
                dfrd.Callback(true);
            } finally {
                addingValues = false;
                addingCoroutine = null;
            }
        }

        /// <summary>
        /// Called when done adding values.
        /// </summary>
        private object DoneAdding(object result, object[] args) {
            // Matches the Deferred callback signature so it can be chained directly; its arguments
            // are not used.
            if(sortField.referenceTarget.type != CATargetType.None) {
                SortChildren();
            }
            if(waitInstance != null) {
                Destroy(waitInstance);
                waitInstance = null;
            }
            for(int i = 0; i < children.Count; i++) {
                var child = children[i];
                var cgrp = child.GetComponent<CanvasGroup>();
                if(cgrp != null) {
                    cgrp.alpha = 1;
                }
            }
            // GetComponentsInParent includes this object. Every enclosing layout is rebuilt at
            // once so sizes reflect the new children.
            var layoutGroups = GetComponentsInParent<LayoutGroup>();
            foreach(var lg in layoutGroups) {
                LayoutRebuilder.ForceRebuildLayoutImmediate(lg.transform as RectTransform);
            }
            return null;
        }

        /// <summary>
        /// Gets the number of pages based on the data.
        /// </summary>
        public int PageCount {
            get {
                // Rounds up: 25 items at 10 per page gives 3 pages and 20 gives 2. A perPage of 0
                // throws DivideByZeroException, and an empty list gives 0.
                int perPage = itemsPerPage.GetValue(context);
                int count = objectListValue.Count(context);
                if(count % perPage == 0) {
                    return count / perPage;
                }
                return (count / perPage) + 1;
            }
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        public int CurrentPage {
            get {
                return currentPage;
            }
            set {
                // Values are clamped into 0 to PageCount - 1. With an empty list PageCount is 0,
                // so any value becomes -1, and RebuildChildren then clamps the negative start to
                // 0.
                if(value < 0) {
                    value = 0;
                }
                if(value >= PageCount) {
                    value = PageCount - 1;
                }
                currentPage = value;
                // Before Start the page is only stored and is used by the first rebuild.
                if(started) {
                    RebuildChildren();
                }
            }
        }

        /// <summary>
        /// How many slots are visible for all pages.
        /// </summary>
        public int VisibleSlotCount {
            // Counts real items plus filler tiles, and returns 0 before Awake creates the lists.
            get {
                if(children == null) {
                    return 0;
                }
                if(emptyChildren == null) {
                    return children.Count;
                }
                return children.Count + emptyChildren.Count;
            }
        }

        /// <summary>
        /// Gets all the conditions.
        /// </summary>
        private List<CATCondition> Conditions {
            get {
                // Read through FilterChildren on every access rather than cached.
                return FilterChildren<CATCondition>(null, false);
            }
        }

        /// <summary>
        /// listPrefab is required even when an object pool supplies the children.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var result = base.Validate();
            result.AddRange(ValidateField(nameof(objectListValue)));
            if(listPrefab == null) {
                result.Add(ValidationResult.Error(this, nameof(listPrefab), "Must specify a prefab to use."));
            }
            return result;
        }

        /// <summary>
        /// Only pooled children and fillers are returned and their lists cleared; instantiated ones
        /// are left in place.
        /// </summary>
        public override void OnClose() {
            if(pool != null) {
                for(int i = 0; i < children.Count; i++) {
                    pool.Return(children[i]);
                }
                children.Clear();
            }
            if(emptyPool != null) {
                for(int i = 0; i < emptyChildren.Count; i++) {
                    emptyPool.Return(emptyChildren[i]);
                }
                emptyChildren.Clear();
            }
        }
    }
}
