/*
 * Draws a waypoint sprite for a corps. It starts inactive, destroys itself once the corps is gone,
 * and after FadeOut fades toward clear before destroying itself.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour {

    SpriteRenderer spriteRenderer;

    public Sprite SpriteDot;
    public Sprite SpriteArrow;

    public Corps LinkedCorps;

    bool fadingOut = false;
    float fader;

	void Awake ()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        this.gameObject.SetActive(false);
	}
	
    public void SetColor(Color c)
    {
        spriteRenderer.color = c;
    }

	void Update ()
    {
        if(LinkedCorps == null)
        {
            Destroy(this.gameObject);
            return;
        }

	    if(fadingOut)
        {
            // Lerps from the current colour rather than the starting one, so the fade compounds.
            // Since fader grows by 0.1 per second, destruction comes after about 10 seconds.
            spriteRenderer.color = Color.Lerp(spriteRenderer.color, Color.clear, fader);

            if(fader >= 1.0f || Mathf.Approximately(fader, 1.0f))
            {
                Destroy(this.gameObject);
            }

            fader += 0.1f * Time.deltaTime;
        }
	}

    public void FadeOut()
    {
        fadingOut = true;
    }
}
