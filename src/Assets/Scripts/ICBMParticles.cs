/*
 * Flickers a light along with an ICBM effect. Intensity is random between 5 and 7 while the main
 * particle system plays, and between 1.5 and 3 while the fire system on its first child plays. The
 * light is switched off once both have stopped. Awake places the light 0.3 in front on z with
 * range 2.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class ICBMParticles : MonoBehaviour
{

    // Use this for initialization
    private void Awake()
    {
        EffectLight.transform.localPosition = new Vector3(0, 0f, -0.3f);
        EffectLight.range = 2f;
        MainParticles = GetComponent<ParticleSystem>();
        FireParticles = MainParticles.transform.GetChild(0).GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (MainParticles.isPlaying)
        {
            EffectLight.intensity = UnityEngine.Random.Range(5f, 7f);
        }
        else if (FireParticles.isPlaying)
        {
            EffectLight.intensity = UnityEngine.Random.Range(1.5f, 3.0f);
        }
        else if (EffectLight.gameObject.activeSelf)
        {
            EffectLight.gameObject.SetActive(false);
        }
    }

    public Light EffectLight;
    private ParticleSystem MainParticles;
    private ParticleSystem FireParticles;
    
}
