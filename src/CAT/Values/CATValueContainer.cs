using UnityEngine;
using System.Collections.Generic;
using System;

namespace EldeVia.CAT.Values
{
	/** A serializable class used for storing variables loaded from a collection or scene
	  * This explicitly references all Data types for use within the editor and CAT; for example, CATVariablePicker's can only 
	  * select from the list of serialized properties defined here. (If you implement a custom Data type in derived code, you may
	  * want to add a child CATVariableSerialized.)
	  **/
	[System.Serializable]
	public class CATValueContainer
	{
		/// <summary>
		/// Key used to look up this entry; Has compares it together with the value reference, so
		/// one value may appear under several names.
		/// </summary>
		public string name;
        public CATValueBase value;
		/// <summary>
		/// Holds one of the PropertyNames entries after a successful Init, naming which typed field
		/// below carries the value.
		/// </summary>
		public string type;

		public IntegerValue IntegerValue;
		public FloatValue FloatValue;
		public BoolValue BoolValue;
		public StringValue StringValue;
		public Vector3Value Vector3Value;
		public Vector2Value Vector2Value;
		public ColorValue ColorValue;
		public QuaternionValue quaternionValue;
		public GameObjectValue GameObjectValue;
		public TextureValue TextureValue;
		public SpriteValue SpriteValue;
		public LayerMaskValue LayerMaskValue;
		public KeyCodeValue KeyCodeValue;
		public PressTypeValue PressTypeValue;
		public MouseButtonValue MouseButtonValue;
		public SwipeDirectionValue SwipeDirectionValue;
		public GameObjectListValue GameObjectListValue;
		public StringListValue StringListValue;

		/** Add additional variable types here: */

		/// <summary> The names of each property explicitly. (If you iplement additional types above, please add a reference to the name here.)
		/// </summary>
		public static string[] PropertyNames = new string[]
		{
			"IntegerValue",
			"FloatValue",
			"BoolValue",
			"StringValue",
			"Vector3Value",
			"Vector2Value",
			"ColorValue",
			"QuaternionValue", //<- notice different use of capitalization (which is required for the Reflection library from editor to function properly)
			"GameObjectValue",
			"TextureValue",
			"SpriteValue",
			"LayerMaskValue",
			"KeyCodeValue",
			"PressTypeValue",
			"MouseButtonValue",
			"SwipeDirectionValue",
			"GameObjectListValue",
			"StringListValue",
		};

		/** Create a container from the variable name and its CATVariable reference */
		public CATValueContainer(string name, CATValueBase value)
		{
			this.name = name;
			this.value = value;
		}

		/** Initialize the serializable class; "type" defines the type of Data of the serializable class, [don't confuse with the "name" variable] 
		 * and should be the name of the reference used within this class.  (See inherited classes for more examples.) Returns true if successful.
		 **/
		public bool Init()
		{
			// The branches are exclusive and the first generic match wins, so each typed field is
			// set at most once per Init.
			type = string.Empty; //empty string/null signifies failure
            if (value is CATValue<int>)
			{
				IntegerValue = value as IntegerValue;
				type = "IntegerValue";
			} else if (value is CATValue<float>) {
				FloatValue = value as FloatValue;
				type = "FloatValue";
			} else if (value is CATValue<bool>) {
				BoolValue = value as BoolValue;
				type = "BoolValue";
			} else if (value is CATValue<string>) {
				StringValue = value as StringValue;
				type = "StringValue";
			} else if (value is CATValue<Vector3>) {
				Vector3Value = value as Vector3Value;
				type = "Vector3Value";
			} else if (value is CATValue<Vector2>) {
				Vector2Value = value as Vector2Value;
				type = "Vector2Value";
			} else if (value is CATValue<Quaternion>) {
				// The field is lower-case but the stored type string is upper-case, matching the
				// PropertyNames entry rather than the field name.
				quaternionValue = value as QuaternionValue;
				type = "QuaternionValue";
			} else if (value is CATValue<KeyCode>) {
				KeyCodeValue = value as KeyCodeValue;
				type = "KeyCodeValue";
			} else if (value is CATValue<PressType>) {
				PressTypeValue = value as PressTypeValue;
				type = "PressTypeValue";
			} else if (value is CATValue<MouseButton>) {
				MouseButtonValue = value as MouseButtonValue;
				type = "MouseButtonValue";
			} else if (value is CATValue<SwipeDirection>) {
				SwipeDirectionValue = value as SwipeDirectionValue;
				type = "SwipeDirectionValue";
            }
            else if (value is CATValue<GameObject>) {
				GameObjectValue = value as GameObjectValue;
				type = "GameObjectValue";
			} else if (value is CATValue<Color>) {
				ColorValue = value as ColorValue;
				type = "ColorValue";
			} else if (value is CATValue<Texture>) {
				TextureValue = value as TextureValue;		
				type = "TextureValue";
			} else if (value is CATValue<LayerMask>) {
				LayerMaskValue = value as LayerMaskValue;
				type = "LayerMaskValue";
			} else if (value is CATValue<Sprite>) {
				SpriteValue = value as SpriteValue;
				type = "SpriteValue";
			} else if (value is CATValue<List<GameObject>>) {
				GameObjectListValue = value as GameObjectListValue;
				type = "GameObjectListValue";
			} else if (value is CATValue<List<string>>) {
				StringListValue = value as StringListValue;
				type = "StringListValue";
			}

			/** Add more explicit types here (on new else / if); the pattern is the same.  You should ALWAYS
			 *  specify explicit type names so that the CATEditorTools can create corresponding drop-down menus
			 *  for CRL values (see the CATVariablePicker's name list definition above and reference it there too! */

			return !string.IsNullOrEmpty(type);
		}

		/** Check if a value / name pair exists in a list of CATVariableSerializable's. **/
		protected static bool Has(string name, CATValueBase value, List<CATValueContainer> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				// Duplicates are matched by reference identity of the value plus an exact,
				// case-sensitive name match.
				if (list[i].value == value && list[i].name.Equals(name)) return true;
			}

			return false;
		}

		/** Create a new CATSerializable variable; if one exists, do not add.  Returns true if one was added. **/
		public static bool Create(string name, ICATValue value, List<CATValueContainer> list)
		{
			// Returns false and adds nothing when the value is not a CATValueBase, is already
			// listed under this name, or is of a type Init does not recognise.
			CATValueBase variable = value as CATValueBase;
			if (variable == null) return false;
			if (Has(name, variable, list)) return false;

			var temp = new CATValueContainer(name, variable);
			if (temp.Init())
			{
				list.Add(temp);
				return true;
			}
			return false;
		}

	}

}
