/*
 * Animates a battle emitter on a fixed 30-per-second InvokeRepeating timer. UpdateX fades the red
 * arrow toward Target in and out, then calls UpdateLight. UpdateLight ramps the light to a random
 * peak and back to zero. SetLight then starts the next flash after a random delay. SetLightActive
 * switches the light object and keeps the parent province on a separate layer while any emitter
 * under it has its light on.
 */
using UnityEngine;

public class BattleParticles : MonoBehaviour
{
	public Province Target;

	public Light EffectLight;

	public ParticleSystem ExFire;

	public GameObject Arrow;

	private SpriteRenderer ArrowSpriteRenderer;

	private bool LightActive;

	private float LightFactor;

	private float ArrowColorFactor;

	private float ArrowColorT;

	private float MaxIntensity;

	private bool CoRunning;

	private void Awake()
	{
		EffectLight.intensity = 0f;
		LightFactor = 1f;
		ArrowColorFactor = 1f;
		// The arrow starts fully opaque, so the first tick reverses the fade.
		ArrowColorT = 1f;
		EffectLight.transform.localPosition = new Vector3(0f, 0f, -0.3f);
		EffectLight.range = 2f;
		ArrowSpriteRenderer = Arrow.GetComponent<SpriteRenderer>();
		Invoke("SetLight", 1.25f);
		InvokeRepeating("UpdateX", 0f, 1f / 30f);
	}

	private void UpdateX()
	{
		if (Target != null)
		{
			if (!Arrow.activeSelf)
			{
				Arrow.SetActive(true);
			}
			// Alpha moves by 1/30 per tick, so a full fade in or out takes one second.
			ArrowColorT += ArrowColorFactor * (1f / 30f);
			ArrowColorT = Mathf.Clamp(ArrowColorT, 0f, 1f);
			ArrowSpriteRenderer.color = new Color(1f, 0f, 0f, ArrowColorT);
			if (ArrowColorT == 1f)
			{
				ArrowColorFactor = -1f;
			}
			if (ArrowColorT == 0f)
			{
				ArrowColorFactor = 1f;
			}
			// Places the arrow halfway to the target and points it there.
			Arrow.transform.localPosition = (Target.transform.position - base.transform.position) * 0.5f;
			Arrow.transform.up = Arrow.transform.localPosition.normalized;
		}
		else if (Arrow.activeSelf)
		{
			Arrow.SetActive(false);
		}
		UpdateLight();
	}

	private void UpdateLight()
	{
		if (EffectLight.gameObject.activeSelf && LightActive)
		{
			// Each tick adds 37.5 × 1/30 = 1.25, so a peak of 5 is reached in 4 ticks.
			EffectLight.intensity += LightFactor * 37.5f * (1f / 30f);
			EffectLight.intensity = Mathf.Clamp(EffectLight.intensity, 0f, MaxIntensity);
			if (EffectLight.intensity == MaxIntensity)
			{
				LightFactor = -1f;
			}
			// Clearing LightActive freezes the light at zero until the delayed SetLight re-arms
			// it.
			if (EffectLight.intensity == 0f)
			{
				LightFactor = 1f;
				LightActive = false;
				Invoke("SetLight", Random.Range(0.75f, 1.5f));
			}
		}
	}

	private void OnEnable()
	{
		if (Target != null)
		{
			Arrow.SetActive(true);
		}
		else
		{
			Arrow.SetActive(false);
		}
	}

	private void SetLight()
	{
		MaxIntensity = Random.Range(2f, 6f);
		EffectLight.transform.localPosition = new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.15f, 0.15f), -0.3f);
		LightActive = true;
	}

	public void SetLightActive(bool active)
	{
		if (active && !EffectLight.gameObject.activeSelf)
		{
			EffectLight.gameObject.SetActive(true);
		}
		if (!active && EffectLight.gameObject.activeSelf)
		{
			EffectLight.gameObject.SetActive(false);
		}
		if (base.gameObject.transform.parent == null)
		{
			return;
		}
		Province source = GetSource();
		if (source == null)
		{
			return;
		}
		if (active)
		{
			source.gameObject.layer = 14;
			return;
		}
		// The province goes back to layer 0 only when no emitter under it still has its light on.
		foreach (BattleParticles battleParticles in source.GetComponentsInChildren<BattleParticles>())
		{
			if (battleParticles.EffectLight.gameObject.activeSelf)
			{
				return;
			}
		}
		source.gameObject.layer = 0;
	}

	public void SetPSActive(bool active)
	{
		// When disabling, particles are stopped and cleared before emission and the renderer are
		// switched off.
		ParticleSystem particles = GetComponent<ParticleSystem>();
		if (!active)
		{
			particles.Stop();
			particles.Clear();
		}
		ParticleSystem.EmissionModule emission = particles.emission;
		emission.enabled = active;
		GetComponent<ParticleSystemRenderer>().enabled = active;
	}

	public Province GetSource()
	{
		return base.transform.parent.GetComponent<Province>();
	}
}
