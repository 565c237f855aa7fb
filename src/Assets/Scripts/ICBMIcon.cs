/*
 * Pulses a sprite between its starting colour and full transparency, taking about one second each
 * way. The sprite is tinted with the controlling nation's colour when the player controls one.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class ICBMIcon : MonoBehaviour
{

    // Use this for initialization
    private void Awake()
    {
        SpriteR = GetComponent<SpriteRenderer>();

        if (Player.Instance.Controlling != null)
        {
            SpriteR.color = Player.Instance.Controlling.NationColor;
        }

        Direction = 1;
        StartColor = SpriteR.color;
        TransparentColor = new Color(SpriteR.color.r, SpriteR.color.g, SpriteR.color.b, 0);
    }

    // Update is called once per frame
    private void Update()
    {
        SpriteR.color = Color.LerpUnclamped(StartColor, TransparentColor, Lerp);
        // The colour above uses last frame's value. Lerp then moves by deltaTime per second in the
        // current direction, is clamped to 0..1, and flips direction at either end.
        Lerp += 1 * Time.deltaTime * Direction;
        Lerp = Mathf.Clamp01(Lerp);
        if (Lerp >= 1)
        {
            Direction = -1;
        }
        if (Lerp <= 0)
        {
            Direction = 1;
        }
    }
    
    private SpriteRenderer SpriteR;
    private float Lerp;
    private float Direction;
    private Color TransparentColor;
    private Color StartColor;
}
