using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// A value that holds a generic list variable.
    /// </summary>
    /// <typeparam name="T">The type of the generic variable.</typeparam>
    public class CATGenericListValueComponent<T> : CATGenericValueComponent<List<T>>, ICATListValue<T>, ICATListValue
    {
        /// <summary>
        /// Creates an untyped list that can store the type for this component.
        /// </summary>
        public System.Collections.IList CreateNewList()
        {
            return new List<T>();
        }

        /// <summary>
        /// Returns this component sorted by a field in from lowest to highest or hihest to lowest.
        /// </summary>
        /// <param name="context">The CATContext to sort in.</param>
        /// <param name="sortDirection">The direction of the sort.</param>
        /// <param name="fieldName">The name of the field to sort by. If empty or null, sorts by comparring the object
        /// list directly.</param>
        /// <returns>A list sorted by the specified field.</returns>
        /// <remarks>This can be costly, so it may be preferable to do your own sort with a Linq statement within a Trick.</remarks>
        public object GenericSort(CATContext context, SortDirection sortDirection, string fieldName = "")
        {
            return Sort(context, sortDirection, fieldName);
        }

        /// <summary>
        /// Returns this component sorted by a field in from lowest to highest or hihest to lowest.
        /// </summary>
        /// <param name="context">The CATContext to sort in.</param>
        /// <param name="sortDirection">The direction of the sort.</param>
        /// <param name="fieldName">The name of the field to sort by. If empty or null, sorts by comparring the object
        /// list directly.</param>
        /// <returns>A list sorted by the specified field.</returns>
        /// <remarks>This can be costly, so it may be preferable to do your own sort with a Linq statement within a Trick.</remarks>
        public List<T> Sort(CATContext context, SortDirection sortDirection, string fieldName = "")
        {
            // Copies first so sorting never reorders the stored list.
            List<T> bobby = new List<T>(GetValue(context));

            // With no field name the default comparer is used, which throws if T has no ordering.
            if(string.IsNullOrEmpty(fieldName))
                bobby.Sort();
            else
                bobby.Sort(new FieldComparer<T>(fieldName));
            
            // Descending is just the ascending result reversed, so equal items also swap order.
            if (sortDirection == SortDirection.descending)
                bobby.Reverse();

            return bobby;
        }

        /// <summary>
        /// Returns a portion of this component's underlying list.
        /// </summary>
        /// <param name="context">The CATContext to sort in.</param>
        /// <param name="index">The index of the range to return.</param>
        /// <param name="count">The number of objects to return.</param>
        /// <returns>A range of the list.</returns>
        public List<T> GetRange(CATContext context, int index, int count)
        {
            // Throws when index or count go past the list end; the returned list is a new copy.
            return GetValue(context).GetRange(index, count);
        }

        /// <summary>
        /// Returns a portion of this component's underlying list sorted by the given parameters.
        /// </summary>
        /// <param name="context">The CATContext to sort in.</param>
        /// <param name="index">The index of the range to return.</param>
        /// <param name="count">The number of objects to return.</param>
        /// <param name="sortDirection">The direction of the sort.</param>
        /// <param name="sortField">The name of the field to sort by. If emptry or null, sorts by comparing teh object list directly.</param>
        /// <returns>A sorted range of the list.</returns>
        /// <remarks>This can be costly, so it may be preferable to do your own sort with a Linq statement within a Trick.</remarks>
        public List<T> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField)
        {
            List<T> bobby = GetValue(context);
            // One context is reused, with its owner set to each item; items that are not
            // GameObjects give a null owner.
            CATContext newContext = new CATContext();

            // Here the stored list itself is ordered, but ToList makes a new list, so the stored
            // order stays the same.
            if (sortDirection == SortDirection.descending)
            {
                bobby = bobby.OrderByDescending(c =>
                {
                    newContext.owner = c as GameObject;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            else
            {
                bobby = bobby.OrderBy(c =>
                {
                    newContext.owner = c as GameObject;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            // Same bounds rule as GetRange: index 2 with count 3 needs at least 5 items.
            return bobby.GetRange(index, count);
        }

        /// <summary>
        /// Returns the number of objects in this component's list.
        /// </summary>
        /// <param name="context">The <see cref="CATContext"/> to iterate in.</param>
        /// <returns>The number of objects in this component's list.</returns>
        public int Count(CATContext context)
        {
            return GetValue(context).Count;
        }

        public override void SetState(Storage.IStorageService service, Dictionary<string, object> state)
        {
            // Saved data may come back as a typed array or an object array, so both are tried.
            T[] tArray = state["value"] as T[];
            if (tArray != null)
            {
                value = new List<T>(tArray);
                return;
            }
            // Other arrays (numbers in their widest form, saved structs) are turned back item by
            // item; a missing key throws.
            System.Array objArray = state["value"] as System.Array;
            if (objArray != null)
            {
                // Each element is converted, so a wrong element type throws here.
                value = objArray.Cast<object>().Select(item => (T)FromSaved(item, typeof(T))).ToList<T>();
            }
        }
    }
}
