using System;
using UnityEngine;
using UnityEngine.Audio;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// A string value.
	/// </summary>
	[Serializable]
	public class StringValue : CATValue<string>
	{
		public StringValue() : base() {}
		public StringValue(string val) : base(val) {}
		public StringValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A float value.
	/// </summary>
	[Serializable]
	public class FloatValue : CATValue<float>
	{
		public FloatValue() : base() {}
		public FloatValue(float val) : base(val) {}
		public FloatValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A bool value.
	/// </summary>
	[Serializable]
	public class BoolValue : CATValue<bool>
	{
		public BoolValue() : base() {}
		public BoolValue(bool val) : base(val) {}
		public BoolValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// An integer value.
	/// </summary>
	[Serializable]
	public class IntegerValue : CATValue<int>
	{
		public IntegerValue() : base() {}
		public IntegerValue(int val) : base(val) {}
		public IntegerValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A GameObject value.
	/// </summary>
	[Serializable]
	public class GameObjectValue : CATValue<GameObject>
	{
		public GameObjectValue() : base() {}
		public GameObjectValue(GameObject val) : base(val) {}
		public GameObjectValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A Vector2 value.
	/// </summary>
	[Serializable]
	public class Vector2Value : CATValue<Vector2>
	{
		public Vector2Value() : base() {}
		public Vector2Value(Vector2 val) : base(val) {}
		public Vector2Value(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A Vector3 value.
	/// </summary>
	[Serializable]
	public class Vector3Value : CATValue<Vector3>
	{
		public Vector3Value() : base() {}
		public Vector3Value(Vector3 val) : base(val) {}
		public Vector3Value(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A color value.
	/// </summary>
	[Serializable]
	public class ColorValue : CATValue<Color>
	{
		public ColorValue() : base() {}
		public ColorValue(Color val) : base(val) {}
		public ColorValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A sprite value.
	/// </summary>
	[Serializable]
	public class SpriteValue : CATValue<Sprite>
	{
		public SpriteValue() : base() {}
		public SpriteValue(Sprite val) : base(val) {}
		public SpriteValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// An audio clip value.
	/// </summary>
	[Serializable]
	public class AudioClipValue : CATValue<AudioClip>
	{
		public AudioClipValue() : base() {}
		public AudioClipValue(AudioClip val) : base(val) {}
		public AudioClipValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A scriptable object value.
	/// </summary>
	[Serializable]
	public class ScriptableObjectValue : CATValue<ScriptableObject>
	{
		public ScriptableObjectValue() : base() {}
		public ScriptableObjectValue(ScriptableObject val) : base(val) {}
		public ScriptableObjectValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A value of any type.
	/// </summary>
	[Serializable]
	public class UntypedValue : CATValue<object>
	{
		public UntypedValue() : base() {}
		public UntypedValue(object val) : base(val) {}
		public UntypedValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A quaternion value.
	/// </summary>
	[Serializable]
	public class QuaternionValue : CATValue<Quaternion>
	{
		public QuaternionValue() : base() {}
		public QuaternionValue(Quaternion val) : base(val) {}
		public QuaternionValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A texture value.
	/// </summary>
	[Serializable]
	public class TextureValue : CATValue<Texture>
	{
		public TextureValue() : base() {}
		public TextureValue(Texture val) : base(val) {}
		public TextureValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A layer mask value.
	/// </summary>
	[Serializable]
	public class LayerMaskValue : CATValue<LayerMask>
	{
		public LayerMaskValue() : base() {}
		public LayerMaskValue(LayerMask val) : base(val) {}
		public LayerMaskValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A key code value.
	/// </summary>
	[Serializable]
	public class KeyCodeValue : CATValue<KeyCode>
	{
		public KeyCodeValue() : base() {}
		public KeyCodeValue(KeyCode val) : base(val) {}
		public KeyCodeValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A press type value.
	/// </summary>
	[Serializable]
	public class PressTypeValue : CATValue<PressType>
	{
		public PressTypeValue() : base() {}
		public PressTypeValue(PressType val) : base(val) {}
		public PressTypeValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A mouse button value.
	/// </summary>
	[Serializable]
	public class MouseButtonValue : CATValue<MouseButton>
	{
		public MouseButtonValue() : base() {}
		public MouseButtonValue(MouseButton val) : base(val) {}
		public MouseButtonValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A swipe direction value.
	/// </summary>
	[Serializable]
	public class SwipeDirectionValue : CATValue<SwipeDirection>
	{
		public SwipeDirectionValue() : base() {}
		public SwipeDirectionValue(SwipeDirection val) : base(val) {}
		public SwipeDirectionValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A material value.
	/// </summary>
	[Serializable]
	public class MaterialValue : CATValue<Material>
	{
		public MaterialValue() : base() {}
		public MaterialValue(Material val) : base(val) {}
		public MaterialValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A date and time value.
	/// </summary>
	[Serializable]
	public class DateTimeValue : CATValue<DateTime>
	{
		public DateTimeValue() : base() {}
		public DateTimeValue(DateTime val) : base(val) {}
		public DateTimeValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// An audio mixer group value.
	/// </summary>
	[Serializable]
	public class AudioMixerGroupValue : CATValue<AudioMixerGroup>
	{
		public AudioMixerGroupValue() : base() {}
		public AudioMixerGroupValue(AudioMixerGroup val) : base(val) {}
		public AudioMixerGroupValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// The name of an asset bundle.
	/// </summary>
	[Serializable]
	public class AssetBundleNameValue : CATValue<string>
	{
		public AssetBundleNameValue() : base() {}
		public AssetBundleNameValue(string val) : base(val) {}
		public AssetBundleNameValue(CATargetType targetType) : base(targetType) {}
	}
}
