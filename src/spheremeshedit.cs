/*
 * Deforms a sphere mesh into planet terrain and keeps its collider and material in step with it.
 * Start copies the mesh's starting vertices into NormalisedVectors, and every DoMeshUpdate
 * rebuilds the vertices from that copy, so repeated rebuilds with new PerlinMultipliers do not
 * compound. Update triggers rebuilds on demand or once per second and picks the material from the
 * GameManager's current planet number.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class SphereMeshEdit : MonoBehaviour
{
    private Vector3[] Verticies;
    private GameObject GameManager;

    private void Start()
    {
        GameManager = GameObject.FindGameObjectWithTag("GameManager");
        // Reading MeshFilter.mesh gives this renderer its own mesh instance, so later writes do
        // not change the shared asset.
        Verticies = GetComponent<MeshFilter>().mesh.vertices;
        NormalisedVectors = new Vector3[Verticies.Length];

        for (int i = 0; i < Verticies.Length; i++)
        {
            NormalisedVectors[i] = new Vector3(Verticies[i].x, Verticies[i].y, Verticies[i].z);
        }

        DoMeshUpdate();
    }

    [SerializeField] private float[] PerlinMultipliers;
    [SerializeField] private Material[] PlanetMaterials;

    [SerializeField] private bool DoChange = false;

    private Vector3[] NormalisedVectors;

    /// <summary>
    /// Projects the 3D vertex into a 2D sample point using sign-dependent mixes; for example,
    /// (1,0,0) samples at (1,0). It then sums three Perlin layers, each built from a
    /// frequency/height pair, so PerlinMultipliers needs at least six entries.
    /// </summary>
    float GetNoiseValue(Vector3 v, float[] PerlinMultipliers)
    {
        float x = 0f;
        float y = 0f;

        if (v.x > 0)
        {
            x = v.x;
        } else
        {
            x = v.x + v.y;
        }

        if (v.y > 0)
        {
            y = v.y + v.z - v.x;
        }
        else
        {
            y = v.y + v.z;
        }
        float perlinmult1 = PerlinMultipliers[0];
        float perlinheight1 = PerlinMultipliers[1];

        float perlinmult2 = PerlinMultipliers[2];
        float perlinheight2 = PerlinMultipliers[3];

        float perlinmult3 = PerlinMultipliers[4];
        float perlinheight3 = PerlinMultipliers[5];

        return Mathf.PerlinNoise(x * perlinmult1, y * perlinmult1) * perlinheight1 + Mathf.PerlinNoise(x * perlinmult2, y * perlinmult2) * perlinheight2 + Mathf.PerlinNoise(x * perlinmult3, y * perlinmult3) * perlinheight3;
    }

    void DoMeshUpdate()
    {
        for (int i = 0; i < Verticies.Length; i++)
        {

            float NoiseValue = GetNoiseValue(NormalisedVectors[i], PerlinMultipliers);

            // The noise sum acts as a radius scale: each base vertex is multiplied by it.
            Verticies[i] = NormalisedVectors[i] * NoiseValue;
        }

        GetComponent<MeshFilter>().mesh.vertices = Verticies;
        GetComponent<MeshFilter>().mesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh.RecalculateBounds();

        // Reassigning the mesh to the collider makes physics match the rebuilt surface.
        GetComponent<MeshCollider>().sharedMesh = GetComponent<MeshFilter>().mesh;
    }

    [SerializeField] private bool DoAutoChange;
    private float AutoUpdateTimer = 1f; 

    private int CurrPlanetNumOneUpdateAgo;

    void Update()
    {
        // Auto mode sets DoChange once per second. Without auto mode, the timer never runs down
        // and DoChange fires only when set from the inspector.
        if (DoAutoChange)
        {
            AutoUpdateTimer -= Time.deltaTime;
        }

        if (AutoUpdateTimer < 0f)
        {
            DoChange = true;
            AutoUpdateTimer = 1f;
        }

        if (DoChange)
        {
            DoChange = false;

            DoMeshUpdate();
        }

        // PlanetMaterials needs a material for each planet number the GameManager can hold.
        GetComponent<MeshRenderer>().material = PlanetMaterials[GameManager.GetComponent<GameManager>().CurrentPlanetNumber];

        CurrPlanetNumOneUpdateAgo = GameManager.GetComponent<GameManager>().CurrentPlanetNumber;
    }
}
