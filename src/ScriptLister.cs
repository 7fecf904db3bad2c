/*
 * At Start, logs how many MonoBehaviour components sit on this object, then logs each one's full
 * type name, short name and base type.
 */
using UnityEngine;

public class ScriptLister : MonoBehaviour {

	// Use this for initialization
	void Start () {
		MonoBehaviour[] scripts = GetComponents<MonoBehaviour>();
		Debug.Log ("scripts.length = " + scripts.Length);
		for( int i=0;i<scripts.Length;i++)
		{
			Debug.Log(
				"mono[" + i + "] fullName = " + scripts[i].GetType().FullName+ 
				", name = "+scripts[i].GetType().Name + 
				", base type name = "+scripts[i].GetType().BaseType.FullName);
			// Compares exact types, so a script derived from MonoBehaviour does not match.
			if( scripts[i].GetType() == typeof(MonoBehaviour) )
				Debug.Log ("mono["+i+"] is a monoBehaviour type");
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
