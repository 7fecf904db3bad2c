using UnityEngine;

/// <summary>
/// Simple fly camera: the mouse turns it, WASD moves it, holding shift speeds it up, and holding
/// space keeps its height.
/// </summary>
public class FlyCamera : MonoBehaviour
{
    /*
        wasd : basic movement
        shift : Makes camera accelerate
        space : Moves camera on X and Z axis only.  So camera doesn't gain any height*/


    public float mainSpeed = 100f; //regular speed
    public float shiftAdd = 250f; //multiplied by how long shift is held.  Basically running
    private float maxShift = 1000f; //Maximum speed when holdin gshift
    private float camSens = 0.25f; //How sensitive it with mouse
    private Vector3 lastMouse = new Vector3(255, 255, 255); //kind of in the middle of the screen, rather than at the top (play)
    private float totalRun = 1f;

    public bool ShowFps;

    void Update()
    {
        // Mouse movement since last frame, swapped into pitch and yaw and scaled by camSens.
        // lastMouse then holds the cursor position for the next frame.
        lastMouse = Input.mousePosition - lastMouse;
        lastMouse = new Vector3(-lastMouse.y * camSens, lastMouse.x * camSens, 0);
        lastMouse = new Vector3(transform.eulerAngles.x + lastMouse.x, transform.eulerAngles.y + lastMouse.y, 0);
        transform.eulerAngles = lastMouse;
        lastMouse = Input.mousePosition;
        //Mouse  camera angle done.  

        //Keyboard commands
        Vector3 p = GetBaseInput();
        if (Input.GetKey(KeyCode.LeftShift))
        {
            // Held shift ramps up the multiplier; e.g. after 2 s totalRun is 3, so speed is 3 *
            // 250 = 750, and each axis is capped at 1000.
            totalRun += Time.deltaTime;
            p = p * totalRun * shiftAdd;
            p.x = Mathf.Clamp(p.x, -maxShift, maxShift);
            p.y = Mathf.Clamp(p.y, -maxShift, maxShift);
            p.z = Mathf.Clamp(p.z, -maxShift, maxShift);
        }
        else
        {
            // Halving then clamping to 1 resets the ramp within a frame of releasing shift.
            totalRun = Mathf.Clamp(totalRun * 0.5f, 1f, 1000f);
            p = p * mainSpeed;
        }

        p = p * Time.deltaTime;
        Vector3 newPosition = transform.position;
        if (Input.GetKey(KeyCode.Space))
        { //If player wants to move on X and Z axis only
            // The move is made in local space, then the old y is restored so only x and z change.
            transform.Translate(p);
            newPosition.x = transform.position.x;
            newPosition.z = transform.position.z;
            transform.position = newPosition;
        }
        else
        {
            transform.Translate(p);
        }

    }

    private Vector3 GetBaseInput()
    { //returns the basic values, if it's 0 than it's not active.
        Vector3 p_Velocity = new Vector3();
        if (Input.GetKey(KeyCode.W))
        {
            p_Velocity += new Vector3(0, 0, 1);
        }
        if (Input.GetKey(KeyCode.S))
        {
            p_Velocity += new Vector3(0, 0, -1);
        }
        if (Input.GetKey(KeyCode.A))
        {
            p_Velocity += new Vector3(-1, 0, 0);
        }
        if (Input.GetKey(KeyCode.D))
        {
            p_Velocity += new Vector3(1, 0, 0);
        }
        return p_Velocity;
    }


    void OnGUI()
    {
        if (ShowFps)
        {
            // The reading comes from a single frame's deltaTime, so it jumps around, and a zero
            // deltaTime would make it infinite.
            GUI.Label(new Rect(0, 0, 200, 40), "FPS " + (int)(1f / Time.deltaTime));
        }
    }

}
