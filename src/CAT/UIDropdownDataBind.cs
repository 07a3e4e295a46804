using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Used to bind Unity UI dropdown.
    /// </summary>
    [RequireComponent(typeof(Dropdown))]
    public class UIDropdownDataBind : DataBindBase
    {
        /// <summary>
        /// The value for dropdown index.
        /// </summary>
        public Values.IntegerValue dropdownValue;

        /// <summary>
        /// The value for the selected game object.
        /// </summary>
        public Values.GameObjectValue selectedOption;

        /// <summary>
        /// The list of options.
        /// </summary>
        public Values.GameObjectListValue optionList = new Values.GameObjectListValue(CATargetType.None);

        /// <summary>
        /// The Unity UI dropdown.
        /// </summary>
        private Dropdown dropdown;

        /// <summary>
        /// The UIDropdownEvents.
        /// </summary>
        private UIDropdownEvents dropdownEvents;

        /// <summary>
        /// The options.
        /// </summary>
        List<GameObject> options;

        /// <summary>
        /// The modify actions.
        /// </summary>
        List<ModifyDataBindText> modifyActions;

        /// <summary>
        /// Are we updating from data change.
        /// </summary>
        bool updating;

        /// <summary>
        /// Run initial setup.
        /// </summary>
        protected void Awake()
        {
            this.dropdown = GetComponent<Dropdown>();
            this.dropdownEvents = gameObject.GetOrAddComponent<UIDropdownEvents>();
            this.modifyActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            this.dropdownEvents.Subscribe(this.dropdownEvents.EventName, UpdateValues);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();
            // The flag is raised before any value is set, so the dropdown change events raised
            // here are not written back to the data.
            this.updating = true;

            try
            {
                if (this.dropdownValue.IsReference)
                {
                    this.valueSubs.Add(this.dropdownValue.Subscribe(this.context, UpdateDropdown));
                    this.dropdown.value = this.dropdownValue.GetValue(this.context);
                }
                if (this.optionList.IsReference)
                {
                    // The list is filled before selectedOption is resolved, because IndexOf needs
                    // options; a literal optionList is read once below when selectedOption is bound.
                    UpdateList(null);
                    this.valueSubs.Add(this.optionList.Subscribe(this.context, UpdateList));
                }
                else if (this.selectedOption.IsReference)
                {
                    UpdateList(null);
                }
                if (this.selectedOption.IsReference)
                {
                    // If the object is not in the list, IndexOf gives -1, and the Dropdown clamps
                    // the index it is given.
                    this.dropdown.value = this.options.IndexOf(this.selectedOption.GetValue(this.context));
                    this.valueSubs.Add(this.selectedOption.Subscribe(this.context, UpdateDropdownFromOption));
                }
            }
            finally
            {
                this.updating = false;
            }
        }

        /// <summary>
        /// Updates the dropdown list.
        /// </summary>
        /// <param name="evt">The new list.</param>
        void UpdateList(CATEvent evt)
        {
            this.options = this.optionList.GetValue(this.context);
            // A null list leaves the previous options displayed unchanged.
            if (this.options != null)
            {
                this.dropdown.options.Clear();
                for (int ix = 0; ix < this.options.Count; ix++)
                {
                    // Option labels come from the GameObject names, and only the body modifiers
                    // are applied.
                    string body = this.options[ix].name;
                    foreach (ModifyDataBindText modifyText in this.modifyActions)
                    {
                        body = modifyText.ModifyBody(this.context, body);
                    }

                    // Changing options does not refresh the dropdown's shown caption.
                    this.dropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(body));
                }
            }
        }

        /// <summary>
        /// Updates context values with the current widget values.
        /// </summary>
        /// <param name="evt">The Dropdown event.</param>
        private void UpdateValues(CATEvent evt)
        {
            if (this.updating)
            {
                return;
            }

            Dropdown drop = evt.data as Dropdown;

            if (this.dropdownValue.IsReference)
            {
                this.dropdownValue.SetValue(this.context, drop.value);
            }
            if (this.selectedOption.IsReference)
            {
                // Indexing assumes that options still matches the dropdown; if the lists differ,
                // this throws.
                this.selectedOption.SetValue(this.context, this.options[drop.value]);
            }
        }

        /// <summary>
        /// Sets the dropdown option.
        /// </summary>
        /// <param name="dropdownindex">The new index.</param>
        void UpdateDropdown(CATEvent dropdownindex)
        {
            // The updating flag stops the onValueChanged echo from writing the index back into the
            // data.
            this.updating = true;
            try
            {
                this.dropdown.value = CoerceData<int>(dropdownindex.data);
            }
            finally
            {

                this.updating = false;
            }
        }

        /// <summary>
        /// Sets the dropdown from current selected option.
        /// </summary>
        /// <param name="evt">The option.</param>
        void UpdateDropdownFromOption(CATEvent evt)
        {
            this.updating = true;
            try
            {
                this.dropdown.value = this.options.IndexOf(this.selectedOption.GetValue(this.context));
            }
            finally
            {
                this.updating = false;
            }
        }

        /// <summary>
        /// Validate the instance.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("dropdownValue"));
            results.AddRange(ValidateField("selectedOption"));
            results.AddRange(ValidateField("optionList"));

            return results;
        }
    }
}
