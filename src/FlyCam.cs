/*
 * Drives a camera that the R key switches between a free-fly mode and an RTS mode. Free-fly mode
 * has a locked cursor, god-power selection and a cinematic toggle that hides the order panel. RTS
 * mode has a visible cursor, a height that follows the ground, drag selection and right-click
 * orders. Update reads keys and the mouse each frame, moves and rotates the transform, and holds
 * order flags on Army.AiCompute over several frames. OnGUI draws hints and the selection box,
 * starts selections and arms the order check. The button methods set primary and secondary orders,
 * recolour the buttons and raise CheckSubOrder for Update to hold.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FlyCam : MonoBehaviour {
	public bool RtsControls;
	public bool DisableRts;
	/// <summary>
	/// Static copy of RtsControls, refreshed at the top of every Update.
	/// </summary>
	public static bool Rts;

	[Serializable]
	public class Buttons{
		public Image HoldGround;
		public Image Defend;
		public Image Charge;
		public Image Goto;
		public Image GotoAttack;
	}
	public Buttons RtsButtons;

	public int PrimaryOrder;
	/// <summary>
	/// Static copy of PrimaryOrder, written each Update. PrimaryOrder is 0 for Goto and 1 for
	/// GotoAttack.
	/// </summary>
	public static int primaryOrder;

	/// <summary>
	/// Secondary order codes as used below: 1 is Defend, 2 is Charge and 3 is HoldGround.
	/// </summary>
	public int SecondaryOrder;
	public int CurrentTeamSelect;
	public static int currentTeamSelect;

	#region Vars
	/// <summary>
	/// curmove is the current speed, eased toward a goal each frame. stimer counts unscaled seconds
	/// since the last LeftShift press.
	/// </summary>
	private float curmove, Current, stimer;
	private bool doubleshift;
	#endregion

	#region Variables
		public float MoveSpeed = 12f;
		public float MoveAccel = 8f;
		
		public float speed = 3.0f;
		public float Smooth = 6.0f;
		public float ShiftMult = 6;
		
		public float GoalHeight;
		/// <summary>
		/// Per-frame yaw and pitch step, smoothed from the mouse axes and stored in the same
		/// divided-by-speed units as rotation.
		/// </summary>
		private Vector2 RotAdd;
		
		/// <summary>
		/// CurDir keeps the last input direction, so with no keys held the camera glides along it
		/// while curmove decays.
		/// </summary>
		public Vector3 CurDir, nd;
		/// <summary>
		/// Screen position in pixels, bottom-up, where the left button was last pressed. This is
		/// one corner of the drag box.
		/// </summary>
		private Vector2 mousestart;
		private float doubleclick;
		public bool DisableMove;
		public static bool OrderUsed;
		/// <summary>
		/// Holds pitch and yaw already divided by speed. Update writes rotation * speed into
		/// eulerAngles.
		/// </summary>
		private Vector2 rotation = new Vector2(0, 0);
		private bool CheckOrder;
		private bool CheckSubOrder;
		/// <summary>
		/// chkcount and chkscount count the Updates since CheckOrder or CheckSubOrder was raised.
		/// </summary>
		private int chkcount;
		private int chkscount;
		public static Vector3 SelectCenter;
		public Transform OrderMenu;
		public Transform TeamOrderMenu;

		public Text SelectedAmountText;
		public Text AverageHpText;
		public bool NoDragSelect;
        public Text TeamText;

		public static bool CinematicMode;

		/// <summary>
		/// One-shot request: the next Start moves the camera to ArmyPosition and then clears this
		/// flag.
		/// </summary>
		public static bool PositionToArmy = false;
		public static Vector3 ArmyPosition;

	#endregion

	#region Start
	// Use this for initialization
	void Start () {
		if (Application.isPlaying){
            // The camera is detached from its parent only in play mode, so later world-space moves
            // are not affected by a parent.
            transform.parent = null;
		}

		CinematicMode = false;

		// -10 lies below the -1 that this script uses for no power, so the first Update always
		// runs the projectile refresh.
		lastgod = -10;

		DisableRts = NavGrid.DisableRts;


		if (PositionToArmy){
			Debug.Log("CAAAAAAMMMMMMMMMMMMMERAAAA POSITION CHAAAANGE"+ArmyPosition);

			transform.position = ArmyPosition;
			PositionToArmy = false;

			Vector3 pos = transform.position;
			// The ray is cast down from y = 2000 and the camera is placed 20 units above the first
			// hit. With no hit, the camera stays at ArmyPosition.
			pos.y = 2000;
			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(pos, Vector3.down * 10000, out hit)){
				pos.y = hit.point.y + 20;
				transform.position = pos;
			}
		}

		DefaultButtonColors();

		GoalHeight = 34f;

		if (!RtsControls){
			Cursor.visible = false;
			Cursor.lockState = CursorLockMode.Locked;
		}

		else{
			transform.eulerAngles = new Vector3(30, 0, 0);
			// Syncs rotation from the 30° pitch just set, so the first mouse look starts from that
			// angle instead of snapping.
			GetRotation();
			// A lerp factor of 0.99 makes RotAdd almost exactly half the current mouse axis.
			RotAdd.x = Mathf.Lerp(RotAdd.x, Input.GetAxis("Mouse X") * 0.5f, 0.99f);
			RotAdd.y = Mathf.Lerp(RotAdd.y, -Input.GetAxis("Mouse Y") * 0.5f, 0.99f);
		}

        TeamText.text = "" + (CurrentTeamSelect + 1);

		if (Army.AiCompute != null) {
			Army.AiCompute.SetInt ("suborder", 1);
		}

		TeamOrderMenu.gameObject.SetActive(RtsControls);
        OrderMenu.gameObject.SetActive(RtsControls);
	}

	public void GetRotation () {
	   // Pitch is the signed angle from the flattened forward to the real forward about the right
	   // axis. Yaw is the signed angle from world forward to the flattened forward. Both are
	   // divided by speed; with speed 3, a 30° pitch is stored as 10.
	   float pitch = Vector3.SignedAngle(Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized, transform.forward, transform.right) / speed;
	   float yaw = Vector3.SignedAngle(Vector3.forward, Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized, Vector3.up) / speed;
	   rotation = new Vector2(pitch,yaw);
	}

	private void EnterCinematic(){
		CinematicMode = true;
		// Hides the parent of OrderMenu, so everything under that parent disappears, not only the
		// order menu.
		OrderMenu.transform.parent.gameObject.SetActive(false);
	}

	private void ExitCinematic(){
		CinematicMode = false;
		OrderMenu.transform.parent.gameObject.SetActive(true);
	}


	#endregion

    #region MainUpdate
	private int lastgod;
    public void Update(){


		Rts = RtsControls;

        // This toggle runs in Update before OnGUI, so the R check in OnGUI already sees the new
        // mode.
        if (Input.GetKeyUp(KeyCode.R) && !DisableRts){
            RtsControls = !RtsControls;
			if (RtsControls){
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
			}
			else{
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}

			TeamOrderMenu.gameObject.SetActive(RtsControls);
			GoalHeight = 34f;
        }
			
		if (!RtsControls){
			if (Input.GetKeyUp(KeyCode.C)){
				CinematicMode = !CinematicMode;
				if (CinematicMode){
					EnterCinematic();
				}
				else{
					ExitCinematic();
				}
			}
		}
		else{
			// In RTS mode, an active cinematic mode is turned off on every frame.
			if (CinematicMode){
				ExitCinematic();
			}
		}

		if (!RtsControls && !ThirdPersoncam.AiPossesed){
			if (Input.GetAxis("Mouse ScrollWheel") > 0f){
				// Scrolling up steps through the powers and wraps from the last one to -1. With
				// three powers the order is 0, 1, 2, -1, 0.
				if (ThreadManager.CurrentActivePower < ThreadManager.ActivePowers.Count-1){
					ThreadManager.CurrentActivePower++;
				}
				else{
					ThreadManager.CurrentActivePower = -1;
				}
			}
			
			if (Input.GetAxis("Mouse ScrollWheel") < 0f){
				// Scrolling down stops at -1 and does not wrap.
				if (ThreadManager.CurrentActivePower > -1){
					ThreadManager.CurrentActivePower--;
				}
				else{
					ThreadManager.CurrentActivePower = -1;
				}
			}
			if (Input.GetKeyUp(KeyCode.Alpha0)){
				ThreadManager.CurrentActivePower = -1;
			}
			if (Input.GetKeyUp(KeyCode.Alpha1)){
				ThreadManager.CurrentActivePower = 0;
			}
			if (Input.GetKeyUp(KeyCode.Alpha2)){
				ThreadManager.CurrentActivePower = 1;
			}
			if (Input.GetKeyUp(KeyCode.Alpha3)){
				ThreadManager.CurrentActivePower = 2;
			}
			if (Input.GetKeyUp(KeyCode.Alpha4)){
				ThreadManager.CurrentActivePower = 3;
			}
			if (Input.GetKeyUp(KeyCode.Alpha5)){
				ThreadManager.CurrentActivePower = 4;
			}
			if (Input.GetKeyUp(KeyCode.Alpha6)){
				ThreadManager.CurrentActivePower = 5;
			}
			if (Input.GetKeyUp(KeyCode.Alpha7)){
				ThreadManager.CurrentActivePower = 6;
			}
			if (Input.GetKeyUp(KeyCode.Alpha8)){
				ThreadManager.CurrentActivePower = 7;
			}
			if (Input.GetKeyUp(KeyCode.Alpha9)){
				ThreadManager.CurrentActivePower = 8;
			}

			// Caps number-key picks at the last power. With three powers, pressing 9 selects index
			// 8, which is cut to 2.
			ThreadManager.CurrentActivePower = Mathf.Min(ThreadManager.CurrentActivePower, ThreadManager.ActivePowers.Count-1);
		}
		else{
			ThreadManager.CurrentActivePower = -1;
		}

		if (lastgod != ThreadManager.CurrentActivePower){
			
			// Only the selected power's projectile gets CameraFireTest true; every other
			// projectile gets false. Entries without a projectile are skipped.
			for (int i = 0; i < ThreadManager.ActivePowers.Count; i++){
				if (i == ThreadManager.CurrentActivePower){
					if (ThreadManager.ActivePowers[i].Projectile != null){
						ThreadManager.ActivePowers[i].Projectile.CameraFireTest = true;
					}
				}
				else{
					if (ThreadManager.ActivePowers[i].Projectile != null){		
						ThreadManager.ActivePowers[i].Projectile.CameraFireTest = false;
					}
				}
			}
		}

		primaryOrder = PrimaryOrder;

		// After a sub-order button, "CheckSubOrder" stays true for 11 Updates (chkscount 1 to 11)
		// and is then cleared.
		if (CheckSubOrder){
			chkscount++;
			Army.AiCompute.SetBool("CheckSubOrder", true);
			if (chkscount > 10){
				CheckSubOrder = false;
				chkscount = 0;
			}
		}
		else{
			Army.AiCompute.SetBool("CheckSubOrder", false);
		}

		// A right-click order places one Target at the ground point, once a frame (OnGUI runs more often).
		if (RtsControls && !NoDragSelect && Input.GetKeyUp(KeyCode.Mouse1)){
			RaycastHit ground;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out ground, Mathf.Infinity)) {
				new GameObject("Target").AddComponent<Target>().transform.position = ground.point;
			}
		}

		if (CheckOrder){
			// The order check is armed in OnGUI with chkcount 0. The first Update only counts, the
			// second cancels Target.LatestTarg, and the third to eleventh push it as CurrentOrder.
			// chkcount is reset only by the next right-click.
			if (chkcount == 1){
				Army.CancelOrder(Target.LatestTarg);
			}

			chkcount++;
			if (chkcount > 2){
				Army.AiCompute.SetInt("CurrentOrder", Target.LatestTarg);
				Army.AiCompute.SetBool("CheckOrder", true);
				Army.AiCompute.SetInt("CurrentOrder", Target.LatestTarg);
			}

			if (chkcount > 10){
				CheckOrder = false;
			}
		}
		else{
			Army.AiCompute.SetBool("CheckOrder", false);
		}

		float TimeUsed = Time.unscaledDeltaTime;
		stimer += TimeUsed;

		if (Input.GetKeyDown(KeyCode.LeftShift)){
            // A second LeftShift press within 0.4 unscaled seconds turns on boost. Any slower
            // press turns it off again.
            if (stimer <= 0.4f){
                doubleshift = true;
            }
            else{
                doubleshift = false;
            }
			stimer = 0;
		}

		doubleclick += TimeUsed;
			
		if (!RtsControls){
		    if (Input.GetKeyDown(KeyCode.Mouse0)){
				// In free mode, two left presses within 0.3 s lock and hide the cursor again.
				if (doubleclick < 0.3f){
					Cursor.visible = false;
					Cursor.lockState = CursorLockMode.Locked;
				}
				doubleclick = 0;
		    }
		}

		if (Input.GetKeyDown(KeyCode.Mouse0)){
			mousestart.x = Input.mousePosition.x;
			mousestart.y = Input.mousePosition.y;
		}

		Current = curmove;

		nd = new Vector3();

	    bool BaseInput = false;

	    if (Input.GetKey(KeyCode.W)){
	    	BaseInput = true;
	        // Assigning here equals adding, because nd was just zeroed. Opposite keys cancel out.
	        // Diagonals are longer than 1 in free mode.
	        nd = transform.forward;
	    }
	    
	    if (Input.GetKey(KeyCode.S)){
	    	BaseInput = true;
	        nd -= transform.forward;
	    }
	    
	    if (Input.GetKey(KeyCode.D)){
	    	BaseInput = true;
	        nd += transform.right;
	    }
	    
	    if (Input.GetKey(KeyCode.A)){
	    	BaseInput = true;
	        nd -= transform.right;
	    }

	    if (Input.GetKey(KeyCode.Q)){
	    	BaseInput = true;
	        nd += transform.up;
	    }
	    
	    if (Input.GetKey(KeyCode.E)){
	    	BaseInput = true;
	        nd -= transform.up;
	    }

		Vector3 LastPos = transform.position;

	    if (BaseInput && !DisableMove){
	    	if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl)){
			    if (doubleshift && !Input.GetKey(KeyCode.LeftControl)){
			        // With the defaults, boost eases toward 12 × 6 × 4 = 288, plain shift toward
			        // 72 and control toward 3.6. The lerp factor is capped at 0.999 so a long
			        // frame cannot overshoot.
			        curmove = Mathf.Lerp(curmove, MoveSpeed  * ShiftMult * 4f, Mathf.Min(0.999f,MoveAccel * 0.25f * TimeUsed));
			    }
			    else if (Input.GetKey(KeyCode.LeftControl)){
			        curmove = Mathf.Lerp(curmove, MoveSpeed  * 0.3f, Mathf.Min(0.999f,MoveAccel * 0.5f * TimeUsed));
			    }
			    else{	
			        curmove = Mathf.Lerp(curmove, MoveSpeed  * ShiftMult, Mathf.Min(0.999f,MoveAccel * 0.5f * TimeUsed));
			    }
	    	}
		    else if (curmove > MoveSpeed){
		       	curmove = Mathf.Lerp(curmove, MoveSpeed, Mathf.Min(0.999f,MoveAccel * 2 * TimeUsed));
		    }
		    
		    else{
		        curmove = Mathf.Lerp(curmove, MoveSpeed, Mathf.Min(0.999f,MoveAccel * TimeUsed));
		    }

		    CurDir = nd;
	    }

	    else{
	    	// With no input, speed falls four times as fast as normal acceleration. With 8 and a
	    	// 16 ms frame, the factor is 0.512.
	    	curmove = Mathf.Lerp(curmove, 0f, Mathf.Min(0.999f,MoveAccel * 4 * TimeUsed));
	    }
		
		float FreeMove = 1f;
		if (RtsControls){
			// RTS movement is flattened to the ground plane and normalized, so W+D is no faster
			// than W. It then moves at four times the free speed.
			CurDir.y = 0;
			CurDir = CurDir.normalized;
			FreeMove = 4f;
		}

	    transform.position += CurDir * curmove * FreeMove * TimeUsed;

	    RaycastHit hit = new RaycastHit();

	    // The ray starts 500 units above the predicted next position (current position plus last
	    // frame's step), so the height adjusts ahead of slopes.
	    if (Physics.Raycast(transform.position + (transform.position - LastPos) + Vector3.up * 500, Vector3.down * 100000, out hit)){
			float CurrentHeight = GoalHeight;

			if (RtsControls){
				if (Input.GetAxis("Mouse ScrollWheel") < 0){
					// Each scroll notch changes the RTS height goal by 10% plus 0.5. Out takes 34
					// to 37.9 and in takes 34 to 30.1. Zooming in stops once the goal is 2 or
					// lower.
					GoalHeight += GoalHeight * 0.1f + 0.5f;
				}
				
				if (GoalHeight > 2 && Input.GetAxis("Mouse ScrollWheel") > 0){
					GoalHeight -= GoalHeight * 0.1f + 0.5f;
				}
			}
			else{
				// In free mode the goal is the current clearance, so height holds steady unless
				// the camera is less than 1 unit above the ground.
				CurrentHeight = Mathf.Max(1, transform.position.y - hit.point.y);
			}

			// This simplifies to ground height plus the goal. With ground at 10 and a goal of 34,
			// the target is 44.
			float	targetHeight = transform.position.y + (CurrentHeight - (transform.position.y - hit.point.y));

			float ChosenSmooth = 5f;
			if (transform.position.y < hit.point.y + 1f){
				// Below 1 unit of clearance the factor becomes TimeUsed × 100. Mathf.Lerp clamps
				// it to 1, so the camera snaps back up.
				ChosenSmooth = 100;
			}

		    // Smooth the transition
		    float currentHeight = Mathf.Lerp(transform.position.y, targetHeight, TimeUsed * ChosenSmooth);
	
		    // Control camera height
		    transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
	  	}

	   	// Free mode always looks with the mouse; RTS mode looks only while the middle button is
	   	// held.
	   	if (!RtsControls || Input.GetKey(KeyCode.Mouse2)){  
	        RotAdd.x = Mathf.Lerp(RotAdd.x, Input.GetAxis("Mouse X") * 0.5f, TimeUsed * Smooth);
			RotAdd.y = Mathf.Lerp(RotAdd.y, -Input.GetAxis("Mouse Y") * 0.5f,TimeUsed * Smooth);
			
	        rotation.y += RotAdd.x;
			Vector2 checkrot = rotation;
	        checkrot.x += RotAdd.y;
	        checkrot.x = (checkrot.x) * speed;
	       
	        // The next pitch is tested in degrees. With speed 3, once rotation.x passes about 28.3
	        // (85°), further steps past ±85° are zeroed. Steps back toward level still apply.
	        if (checkrot.x > 0){
	        	if (checkrot.x > 85 && RotAdd.y > 0)
	        	{
	        		RotAdd.y = 0;
	        	}
	        }
	        else
	        {
	        	if (checkrot.x < -85 && RotAdd.y < 0)
	        	{
	        		RotAdd.y = 0;
	        	}
	        }
			rotation.x += RotAdd.y;
	
	        transform.eulerAngles = rotation * speed;
		}
    }
    #endregion

    #region RTS
    void OnGUI(){
		if (RtsControls){
			ThreadManager.ShadowLabel(new Rect(8, Screen.height/2, 1000, 60), "-Use WASD To Move Camera", 16);
            ThreadManager.ShadowLabel(new Rect(8, Screen.height/2 + 20, 1000, 60), "-Hold Middle Mouse To Look Around", 16);
            ThreadManager.ShadowLabel(new Rect(8, Screen.height/2 + 40, 1000, 60), "-Left Click & Drag Mouse To Select Units", 16);
            ThreadManager.ShadowLabel(new Rect(8, Screen.height/2 + 60, 1000, 60), "-Right Click To Order Selected Units To Location", 16);
		}

		if (!RtsControls && !ThirdPersoncam.AiPossesed){
			string PowerName = "None";
			if (ThreadManager.CurrentActivePower >= 0){
                PowerName = ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].GodPowerName;
			}
			if (!CinematicMode){
				ThreadManager.ShadowLabel(new Rect((Screen.width/2)-300, 20, 1000, 60), "God Power Selected: " +PowerName +" (Num keys or mouse wheel to switch)", 16);
			}
		}

		if (OrderMenu != null){
			// The menu is shown only while units are selected, so the average-health division
			// never divides by zero here.
			if (Army.SelectionState > 0){

				if (!OrderMenu.gameObject.activeInHierarchy){
					OrderMenu.gameObject.SetActive(true);
				}

				SelectedAmountText.text = "Units Selected: " +Army.SelectionState;
				AverageHpText.text = "Average Health: " +(Army.SelectionHp/Army.SelectionState);	
			}
			else{
				if (OrderMenu.gameObject.activeInHierarchy){
					OrderMenu.gameObject.SetActive(false);
				}
			}
		}


		currentTeamSelect = CurrentTeamSelect;

		if (RtsControls && !NoDragSelect){
			int dragThreshold = 4;
		    float widthgui = 0;
		    float heightgui = 0;
		     
		    if (Input.GetKey(KeyCode.Mouse0)){
		        widthgui = Input.mousePosition.x-mousestart.x;
		        // Input.mousePosition counts y from the bottom and GUI rects count from the top.
		        // The height is therefore start minus current, and the rect top is Screen.height
		        // minus start y.
		        heightgui = mousestart.y - Input.mousePosition.y;
		        // The box is drawn only after the drag exceeds 4 pixels on either axis.
		        if (Mathf.Abs(widthgui) > dragThreshold || Mathf.Abs(heightgui) > dragThreshold) {
		            GUI.Box(new Rect(mousestart.x, -mousestart.y+Screen.height, widthgui, heightgui),"");
		        }
		    }

			if (Input.GetKeyUp(KeyCode.R) && !DisableRts){
			    // Runs only on entering RTS mode, because Update has already toggled the mode. The
			    // selection below then uses a zero-size area at the cursor.
			    mousestart = Input.mousePosition; 
			}
		     
		    if (Input.GetKeyUp(KeyCode.Mouse0) || (Input.GetKeyUp(KeyCode.R) && !DisableRts)){
				Army.AiCompute.SetInt("suborder", 1);
				DefaultButtonColors();
		        widthgui = Input.mousePosition.x-mousestart.x;
		        heightgui = mousestart.y - Input.mousePosition.y;

				// Passes the drag centre and half-extents in screen pixels. For a drag from
				// (100,100) to (300,200), the centre is (200,150) and the half-extents are
				// (100,50).
				Army.SelectAi(CurrentTeamSelect, Target.LatestTarg,(mousestart + new Vector2(Input.mousePosition.x, Input.mousePosition.y)) * 0.5f
			        		 , new Vector2(Mathf.Abs(widthgui * 0.5f), Mathf.Abs(heightgui * 0.5f)));

				RaycastHit hit = new RaycastHit();
				// SelectCenter becomes the average of the ground points under both drag corners.
				// If only one ray hits, its point alone is used.
				bool starthit = false;
				if (Physics.Raycast(Camera.main.ScreenPointToRay((Vector3)mousestart), out hit, Mathf.Infinity)) {
					SelectCenter = hit.point;
					starthit = true;
				}

				hit = new RaycastHit();
				if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
					SelectCenter = starthit ? (SelectCenter + hit.point) * 0.5f : hit.point;
				}
			}	
			
		    if (Input.GetKeyUp(KeyCode.Mouse1)){
		    	//Check order to see if it is a distant order

		    	CheckOrder = true;
				chkcount = 0;
		    }
		}
    }
	#endregion

	#region Buttons

	public void ChangeTeam(int plus){

	    // A step is dropped when the current team is already at either end of ThreadManager.Teams.
	    // The label shows the team 1-based.
	    if (plus > 0 && CurrentTeamSelect >= ThreadManager.Teams.Count-1){
	    	plus = 0;
	    }
	    if (plus < 0 && CurrentTeamSelect <= 0){
	        plus = 0;
	    }

	    CurrentTeamSelect += plus;

        TeamText.text = "" + (CurrentTeamSelect + 1);
	}

	private void ResetPrimaryButtonColors(){
		RtsButtons.Goto.color  = Color.white;
		RtsButtons.GotoAttack.color = Color.white;
	}

	private void ResetSecondaryButtonColors(){
		RtsButtons.HoldGround.color = Color.white;
		RtsButtons.Defend.color = Color.white;
		RtsButtons.Charge.color = Color.white;
	}

	private void DefaultButtonColors(){
		ResetPrimaryButtonColors();
		ResetSecondaryButtonColors();

		RtsButtons.Goto.color  = Color.green;
		RtsButtons.Defend.color = Color.green;

		// The defaults match the green buttons: primary 0 (Goto) and secondary 1 (Defend).
		PrimaryOrder = 0;
		SecondaryOrder = 1;
	}

	public void SetPrimary(int prim){
		PrimaryOrder = prim;

		ResetPrimaryButtonColors();

		if (prim == 0){
			RtsButtons.Goto.color = Color.green;
		}

		if (prim == 1){
			RtsButtons.GotoAttack.color = Color.green;
		}

		// Sends the current secondary order as "suborder". The new primary order leaves through
		// primaryOrder on the next Update.
		Army.AiCompute.SetInt("suborder", SecondaryOrder);
	}

	public void MouseInPanel(){
		// Blocks drag selection and right-click orders, except on the frame the left button is
		// released.
		if (!Input.GetKeyUp(KeyCode.Mouse0)){
			NoDragSelect = true;
		}
	}
	
	public void MouseOutPanel(){
		NoDragSelect = false;
	}

	public void Cancel(){

		CheckSubOrder = true;
		chkscount = 0;
		Army.AiCompute.SetBool("CheckSubOrder", true);
		// Sends suborder -1 and resets the buttons to Goto and HoldGround. SecondaryOrder becomes
		// 3, the same code that HoldGround uses.
		Army.AiCompute.SetInt("suborder", -1);

		ResetPrimaryButtonColors();
		ResetSecondaryButtonColors();		
		RtsButtons.Goto.color = Color.green;
		RtsButtons.HoldGround.color = Color.green;

		PrimaryOrder = 0;
		SecondaryOrder = 3;
	}

	public void HoldGround(){
		// Each secondary button raises CheckSubOrder and resets chkscount, so Update holds the
		// flag for the next 11 frames.
		CheckSubOrder = true;
		chkscount = 0;
		Army.AiCompute.SetBool("CheckSubOrder", true);
		Army.AiCompute.SetInt("suborder", 3);

		SecondaryOrder = 3;

		ResetSecondaryButtonColors();
		RtsButtons.HoldGround.color = Color.green;
	}

	public void Defend(){
		CheckSubOrder = true;
		chkscount = 0;
		Army.AiCompute.SetBool("CheckSubOrder", true);
		Army.AiCompute.SetInt("suborder", 1);
		
		SecondaryOrder = 1;

		ResetSecondaryButtonColors();
		RtsButtons.Defend.color = Color.green;
	}

	public void Charge(){
		CheckSubOrder = true;
		chkscount = 0;
		Army.AiCompute.SetBool("CheckSubOrder", true);
		Army.AiCompute.SetInt("suborder", 2);

		SecondaryOrder = 2;

   		ResetSecondaryButtonColors();
		RtsButtons.Charge.color = Color.green;
	}
	#endregion

	public static float ClampAngle (float angle, float min, float max) {
		// min and max are not read. Angles below 200 are capped at 70, and angles of 200 or more
		// are raised to at least 300. So 80 becomes 70, 250 becomes 300 and 350 stays 350.
		if (angle < 200)
		{
			if (angle > 70)
			{
				angle = 70;
			}
		}
		else
		{
			if (angle < 300)
			{
				angle = 300;
			}
		}
		return angle;
	}


}
