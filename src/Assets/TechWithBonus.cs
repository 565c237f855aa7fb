/*
 * Unity component that holds a single public float bonus value.
 */
using UnityEngine;

public class TechWithBonus : MonoBehaviour
{
    public float Bonus;
}
