using UnityEngine;

/// <summary>
/// Has no behaviour; the class name differs from the file name.
/// </summary>
public class ScriptableObjectValueTrigger : MonoBehaviour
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
