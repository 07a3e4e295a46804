/*
 * Empty Unity component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class LootTableValueComponent : MonoBehaviour
{
	void Start ()
	{
	}

	void Update ()
	{
	}
}
