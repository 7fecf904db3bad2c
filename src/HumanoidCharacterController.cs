using UnityEngine;

/// <summary>
/// Empty behaviour; all control comes from AbstractCharacterController.
/// </summary>
public class HumanoidCharacterController : AbstractCharacterController {

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
