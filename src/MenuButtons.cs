/*
 * Draws two immediate-mode GUI buttons near the top-left corner; they load scene build index 0 or
 * 1.
 */
using UnityEngine;

public class MenuButtons : MonoBehaviour {
	
	void OnGUI () 
	{
		GUI.backgroundColor = Color.green;
		GUIStyle guiStyle = new GUIStyle ();
		guiStyle.fontSize = 32;
		guiStyle.normal.textColor = Color.white;

		GUILayout.BeginHorizontal ();
		
		// The margin scales with the screen: at 1920 pixels wide it is 67.2 pixels.
		GUILayout.Space (Screen.width*0.035f);
	
		GUILayout.BeginVertical ();
		
		GUILayout.Space (Screen.height*0.035f);
		
		if (GUILayout.Button ("Day Scene", GUILayout.Width (200), GUILayout.Height (40)))
		{
			Application.LoadLevel(0);
		}
		if (GUILayout.Button ("Night Scene", GUILayout.Width (200), GUILayout.Height (40)))
		{
			Application.LoadLevel(1);
		}
		
		GUILayout.EndVertical ();
		GUILayout.EndHorizontal ();

	}
}
