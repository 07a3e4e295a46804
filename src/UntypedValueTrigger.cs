using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Has no behaviour and does not derive from the trigger base.
/// </summary>
public class UntypedValueTrigger : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
