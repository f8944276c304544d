/*
 * Simulates a submarine whose ballast fill level drives its vertical motion, moving the
 * surrounding scene rather than the sub itself. Each frame, Update syncs fill and velocity, clamps
 * the fill, derives vertical speed from it and shifts AllThatsNotTheSubObject by the velocity. It
 * also updates the ballast and leak water visuals and the particle flow, and computes depth and
 * pressure from the ocean surface height. Input is read last, only on a peer whose
 * IsControllingSub is set, and is sent at the next sync tick: the host broadcasts by Rpc, while a
 * pure client goes through a server Command that relays the same Rpc.
 */
using UnityEngine;
using Mirror;

public class SubmarineScript : NetworkBehaviour
{
    public GameObject OceanSurfaceObject;
    public GameObject AllThatsNotTheSubObject;
    public float OceanStartPosY;
    [SerializeField] private float Depth;
    [SerializeField] private Vector3 Velocity;
    public float SubmarinePressureKpa;
    [SerializeField] private float SubmarinePressureAtm;
    public GameObject CubeCenter;
    public GameObject CubeVelocityIndicator;

    public GameObject BallastWaterObject;
    public GameObject BallastWaterStartPosObject;
    public GameObject BallastWaterEndPosObject;
    public GameObject LeakWaterObject;
    public GameObject LeakWaterStartPosObject;
    public GameObject LeakWaterEndPosObject;

    [SerializeField] public bool IsControllingSub = true;

    [Header("WaterParticles")]
    public GameObject[] WaterParticlesObjects;

    float StartingAtmosphericPressureKpa = 101.325f; //atmospheric pressure is 101.325 Kpa at sea level, 1 atm


    [Header("SubmarineWaterParameters")]
    [SerializeField, Range(0f, 1f)] private float SubmarineWaterFilled = 0.25f;

    private float NetworkUpdateTimer = 0.05f;

    [ClientRpc]
    public void RpcGiveClientsTheAttributes(float subwaterfilled, Vector3 Vel)
    {
        SubmarineWaterFilled = subwaterfilled;
        Velocity = Vel;
    }

    /// <summary>
    /// Any client may call this. The server takes the controller's values and rebroadcasts them,
    /// which also overwrites them on the sending client.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdGiveServerTheAttributes(float subwaterfilled, Vector3 Vel)
    {
        SubmarineWaterFilled = subwaterfilled;
        Velocity = Vel;
        RpcGiveClientsTheAttributes(SubmarineWaterFilled, Velocity);
    }


    private void Start()
    {
        // Only the host starts in control, and G toggles control locally on any peer.
        IsControllingSub = isServer;
    }

    private void SubControls()
    {
        if (Input.GetKey(KeyCode.W))
        {
            Velocity.x += Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.S))
        {
            Velocity.x -= Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.A))
        {
            Velocity.z += Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.D))
        {
            Velocity.z -= Time.deltaTime;
        }
        // X stops the sub and resets the fill to neutral.
        if (Input.GetKey(KeyCode.X))
        {
            Velocity = new Vector3(0f, 0f, 0f);
            SubmarineWaterFilled = 0.25f;
        }

        // Shift fills and Space empties at one full range per second, before Update clamps the
        // value.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            SubmarineWaterFilled += Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.Space))
        {
            SubmarineWaterFilled -= Time.deltaTime;
        }
    }

    void Update()
    {
        NetworkUpdateTimer -= Time.deltaTime;

        if (NetworkUpdateTimer <= 0f)
        {
            NetworkUpdateTimer = 0.05f;

            // The controlling peer sends its values every 0.05 s; the other peers just receive
            // them.
            if (IsControllingSub)
            {
                if (isClientOnly)
                {
                    CmdGiveServerTheAttributes(SubmarineWaterFilled, Velocity);
                }

                if (isServer)
                {
                    RpcGiveClientsTheAttributes(SubmarineWaterFilled, Velocity);
                }
            }
        }


        if (SubmarineWaterFilled <= 0)
        {
            SubmarineWaterFilled = 0f;
        }

        if (SubmarineWaterFilled >= 1)
        {
            SubmarineWaterFilled = 1f;
        }

        // Places the indicator on the opposite side of the cube centre from the velocity.
        CubeVelocityIndicator.transform.position = CubeCenter.transform.position - Velocity;

        // Lerp clamps t to 0..1, so the ballast water moves over fill 0..0.5 and the leak water
        // over 0.5..1. At fill 0.75, ballast t is 1.5 (held at the end) and leak t is 0.5
        // (midway).
        BallastWaterObject.transform.position = Vector3.Lerp(BallastWaterStartPosObject.transform.position, BallastWaterEndPosObject.transform.position, SubmarineWaterFilled * 2f); //moves the ballast water upon water level changes
        LeakWaterObject.transform.position = Vector3.Lerp(LeakWaterStartPosObject.transform.position, LeakWaterEndPosObject.transform.position, (SubmarineWaterFilled * 2) - 1f);
        if (SubmarineWaterFilled < 0.5f)
        {
            LeakWaterObject.SetActive(false);
            BallastWaterObject.SetActive(true);
        } else
        {
            LeakWaterObject.SetActive(true);
            BallastWaterObject.SetActive(false);
        }

        // Vertical speed comes only from the fill and replaces any synced value: a fill of 0.25
        // gives 0, 1 gives 18.75 and 0 gives -6.25.
        Velocity.y = (SubmarineWaterFilled - 0.25f) * 25f; //changes velocity based on mass of submarine


        Vector3 DeltaPosition = new Vector3((Velocity.x * Time.deltaTime), (Velocity.y * Time.deltaTime), (Velocity.z * Time.deltaTime));
        // The surroundings, not the sub, are translated, and the translation is in their local
        // axes.
        AllThatsNotTheSubObject.transform.Translate(DeltaPosition);

        for (int i = 0; i < WaterParticlesObjects.Length; i++)
        {
            // velocityOverLifetime is a module handle, so assigning its fields changes the
            // particle system directly. The axes are remapped, and z is offset by 1 so particles
            // still move at neutral buoyancy.
            var velocityOverLifetime = WaterParticlesObjects[i].GetComponent<ParticleSystem>().velocityOverLifetime;
            velocityOverLifetime.x = Velocity.x;
            velocityOverLifetime.y = -Velocity.z;
            velocityOverLifetime.z = 1 + Velocity.y;

        }
        OceanStartPosY = OceanSurfaceObject.GetComponent<Transform>().position.y;

        // Depth is how far the sub sits below the ocean surface, floored at 0 when it is above the
        // surface.
        Depth = (OceanStartPosY + (-transform.position.y));

        if (Depth < 0)
        {
            Depth = 0f;
        }

        // Adds about 10 kPa per unit of depth to sea-level pressure. At depth 10 this gives
        // 201.325 kPa, or about 1.99 atm.
        SubmarinePressureKpa = StartingAtmosphericPressureKpa + (Depth * 9.999997f);
        SubmarinePressureAtm = (SubmarinePressureKpa / StartingAtmosphericPressureKpa);



        if (Input.GetKeyDown(KeyCode.G))
        {
            IsControllingSub = !IsControllingSub;
        }

        if (IsControllingSub == true)
        {
            SubControls();
        }

    }


}
