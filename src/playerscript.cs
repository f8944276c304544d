/*
 * Drives a networked first-person player who stands on a planet, using Mirror. Each frame, Update
 * turns the player's up axis away from the planet centre and pulls the player inward through
 * DoGravityStuff. For the local player only, it then reads keyboard and mouse input in
 * PlayerControls. Camera pitch and the flashlight flag are mirrored across peers: the host sends
 * them straight to clients with an Rpc, while a pure client sends a Command and the server applies
 * it and relays the same Rpc. IsFalling is shared between the jump key, gravity and collision
 * handling.
 */
using UnityEngine;
using Mirror;

public class PlayerScript : NetworkBehaviour
{

    private void Start()
    {
        // Update retries the planet lookup while it is null, but the GameManager object is not
        // looked up again if this returns null.
        GameManager = GameObject.FindGameObjectWithTag("GameManager");
        CurrentPlanet = GameObject.FindGameObjectWithTag("Planet");
        if (!isLocalPlayer)
        {
            // Every player copy carries its own camera. Untagging and disabling it and its
            // AudioListener on remote copies leaves the local player's camera as the only active
            // MainCamera and listener.
            if (CameraObject.CompareTag("MainCamera"))
            {
                CameraObject.tag = "Untagged";
                CameraObject.GetComponent<Camera>().enabled = false;
                CameraObject.GetComponent<AudioListener>().enabled = false;
            }
        }
    }

    public float Speed = 10f;
    public GameObject CurrentPlanet;

    public float MouseSensitivity = 2f;
    public bool IsMouseLocked;
    private float PreviousMouseX;
    private float PreviousMouseY;
    private float MouseX;
    private float MouseY;

    public GameObject CameraObject;
    public bool IsFlashlightOn = true;
    public GameObject FlashlightObject;

    /// <summary>
    /// Counts down to the next camera rotation broadcast and is reset to 0.1 s, so there are at
    /// most about ten sends per second.
    /// </summary>
    private float NetworkUpdateTimer = 0.1f;

    public GameObject PlayerCube;
    public float PlayerFOV = 90f;

    private GameObject GameManager;

    private GameObject PlayerCameraClone;

    /// <summary>
    /// Runs on every client and overwrites the flashlight flag, which Update then turns into the
    /// flashlight object's active state.
    /// </summary>
    [ClientRpc]
    public void RpcGiveClientsTheAttributes(bool FlashlightOn)
    {
        IsFlashlightOn = FlashlightOn;
    }

    /// <summary>
    /// requiresAuthority = false lets a client invoke this on a player object it does not own. The
    /// server stores the value and rebroadcasts it so every client ends up with the same flag.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdGiveServerTheAttributes(bool FlashlightOn)
    {
        IsFlashlightOn = FlashlightOn;
        RpcGiveClientsTheAttributes(IsFlashlightOn);
    }

    [ClientRpc]
    public void RpcGiveClientCameraRotation(Quaternion Rotation)
    {
        // The owning client skips the echo, so a rotation it sent earlier cannot snap back the
        // camera it is still turning.
        if (!isLocalPlayer)
        {
            CameraObject.transform.localRotation = Rotation;
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdGiveServerCameraRotation(Quaternion Rotation)
    {
        CameraObject.transform.localRotation = Rotation;
        RpcGiveClientCameraRotation(Rotation);
    }

    private void PlayerControls()
    {
        Vector3 forward = PlayerCube.transform.forward;
        Vector3 right = PlayerCube.transform.right;

        if (Input.GetKey(KeyCode.Q))
        {
            // Changing FOV by deltaTime times itself makes zoom proportional. At 60 fps and 90
            // degrees, one frame of Q removes 1.5 degrees; at 9 degrees it removes only 0.15.
            PlayerFOV -= Time.deltaTime * PlayerFOV;
        }
        if (Input.GetKey(KeyCode.E))
        {
            PlayerFOV += Time.deltaTime * PlayerFOV;
        }
        // Clamped to 0.01..90 after input, so the FOV never reaches zero or goes past the unzoomed
        // value.
        if (PlayerFOV < 0.01f)
        {
            PlayerFOV = 0.01f;
        }
        if (PlayerFOV >= 90f)
        {
            PlayerFOV = 90f;
        }
        CameraObject.GetComponent<Camera>().fieldOfView = PlayerFOV;

        // The clone camera copies FOV and world rotation every frame. Until an object tagged
        // PlayerCameraClone exists, the tag search is repeated each frame.
        if (PlayerCameraClone != null)
        {
            PlayerCameraClone.GetComponent<Camera>().fieldOfView = PlayerFOV;
            PlayerCameraClone.transform.rotation = CameraObject.transform.rotation;
        } else
        {
            PlayerCameraClone = GameObject.FindGameObjectWithTag("PlayerCameraClone");
        }

        if (Input.GetKeyDown(KeyCode.Comma))
        {
            // Each Comma press divides the shared time step multiplier by ten and each Period
            // press multiplies it by ten, e.g. 1 becomes 0.1, then 0.01.
            GameManager.GetComponent<GameManager>().GlobalTimeStepMultiplier = GameManager.GetComponent<GameManager>().GlobalTimeStepMultiplier * 0.1f;
        }

        if (Input.GetKeyDown(KeyCode.Period))
        {
            GameManager.GetComponent<GameManager>().GlobalTimeStepMultiplier = GameManager.GetComponent<GameManager>().GlobalTimeStepMultiplier * 10f;
        }

        // Movement uses PlayerCube's axes, which mouse X yaws, so WASD follows the direction the
        // player faces along the surface.
        if (Input.GetKey(KeyCode.W))
        {
            GetComponent<CharacterController>().Move(forward * Time.deltaTime * Speed);
        }
        if (Input.GetKey(KeyCode.S))
        {
            GetComponent<CharacterController>().Move(-forward * Time.deltaTime * Speed);
        }
        if (Input.GetKey(KeyCode.A))
        {
            GetComponent<CharacterController>().Move(-right * Time.deltaTime * Speed);
        }
        if (Input.GetKey(KeyCode.D))
        {
            GetComponent<CharacterController>().Move(right * Time.deltaTime * Speed);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            IsMouseLocked = !IsMouseLocked;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The jump is an instant 10-unit displacement straight away from the planet centre,
            // not a velocity. Setting IsFalling lets gravity pull the player back down.
            Vector3 toward = CurrentPlanet.transform.position - transform.position;
            toward.Normalize();
            IsFalling = true;
            GetComponent<CharacterController>().Move(-toward * 10f);
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            IsFlashlightOn = !IsFlashlightOn;
            // The toggle is synced with the same host-Rpc versus client-Command split that Update
            // uses for camera rotation.
            if (isLocalPlayer)
            {
                if (isServer)
                {
                    RpcGiveClientsTheAttributes(IsFlashlightOn);
                }
                if (isClientOnly)
                {
                    CmdGiveServerTheAttributes(IsFlashlightOn);
                }
            }
        }

        // Keeps CurrentPlanetNumber within 0..4, and SphereMeshEdit uses that number to index its
        // material array.
        if (Input.GetKeyDown(KeyCode.P) && GameManager.GetComponent<GameManager>().CurrentPlanetNumber < 4)
        {
            GameManager.GetComponent<GameManager>().CurrentPlanetNumber++;
        }

        if (Input.GetKeyDown(KeyCode.O) && GameManager.GetComponent<GameManager>().CurrentPlanetNumber > 0)
        {
            GameManager.GetComponent<GameManager>().CurrentPlanetNumber--;
        }

        MouseX = Input.GetAxis("Mouse X");
        MouseY = Input.GetAxis("Mouse Y");

        // Mouse deltas are scaled by PlayerFOV * 0.0111, which is about 1 at 90 degrees and 0.1 at
        // 9 degrees, so turning slows while zoomed in. Yaw turns the body cube, while pitch turns
        // only the camera, whose rotation is the one sent over the network.
        PlayerCube.transform.Rotate(Vector3.up, MouseX * MouseSensitivity * PlayerFOV * 0.0111f);
        CameraObject.GetComponent<Transform>().Rotate(Vector3.right, -MouseY * MouseSensitivity * PlayerFOV * 0.0111f);

        PreviousMouseX = MouseX;
        PreviousMouseY = MouseY;
    }

    private bool IsFalling = true;
    private void DoGravityStuff()
    {
        Vector3 TowardsGravityCenter = CurrentPlanet.transform.position - transform.position;
        // The pull is BigG times the current planet mass divided by the distance, not by its
        // square. For BigG*mass = 100 at distance 50, the player moves 2 units per second toward
        // the centre. The magnitude must be read before Normalize, which sets it to 1.
        float GravForce = GameManager.GetComponent<GameManager>().BigG * (1f * GameManager.GetComponent<GameManager>().CurrentPlanetsMass) / TowardsGravityCenter.magnitude;
        TowardsGravityCenter.Normalize();
        TowardsGravityCenter = TowardsGravityCenter * GravForce;

        // Applied only while IsFalling is true; any collision clears it and the jump key sets it
        // again.
        if (IsFalling == true)
        {
            GetComponent<CharacterController>().Move(TowardsGravityCenter * Time.deltaTime);
        }
    }

    void Update()
    {
        if (CurrentPlanet != null)
        {
            Vector3 TowardsGravityCenter = CurrentPlanet.transform.position - transform.position;
            // Pointing up away from the planet centre keeps the player upright at any point on the
            // sphere.
            transform.up = -TowardsGravityCenter.normalized;

            DoGravityStuff();
        } else
        {
            CurrentPlanet = GameObject.FindGameObjectWithTag("Planet");
        }
        

        NetworkUpdateTimer -= Time.deltaTime;
        if (NetworkUpdateTimer <= 0)
        {
            NetworkUpdateTimer = 0.1f;

            // Only the owning peer broadcasts its camera rotation; the other copies of this player
            // just receive it.
            if (isLocalPlayer)
            {
                if (isServer)
                {
                    RpcGiveClientCameraRotation(CameraObject.transform.localRotation);
                }
                if (isClientOnly)
                {
                    CmdGiveServerCameraRotation(CameraObject.transform.localRotation);
                }
            }
        }

        // Runs on every copy of the player, so a synced flag change shows on all peers.
        if (IsFlashlightOn == true)
        {
            FlashlightObject.SetActive(true);
        } else { 
            FlashlightObject.SetActive(false);
        }

        if (isLocalPlayer)
        {
            PlayerControls();

            // Escape toggles IsMouseLocked inside PlayerControls, and the cursor state is
            // reapplied every frame.
            if (IsMouseLocked)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Any collision stops gravity movement until the next jump sets IsFalling again.
        IsFalling = false;
    }
}
