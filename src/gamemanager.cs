/*
 * Holds gravity and planet settings and each Update copies GlobalTimeStepMultiplier into
 * Time.timeScale.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public float BigG;
    public float CurrentPlanetsMass;
    public int CurrentPlanetNumber;
    public float GlobalTimeStepMultiplier = 1f;

    void Update()
    {
        Time.timeScale = GlobalTimeStepMultiplier;
    }
}
