using UnityEngine;

public class TerrainType : MonoBehaviour 
{
	public string Name;

	// We have two possibilities: either we refer to the sprite here
	// and go through the provinces for assignment changes if we need to
	// change of provinces' sprite accordingly, or we reference all sprites through provinces.
	// This way we avoid other high computation. Memory is not too important now because
	// they share the spritesheet.
	public Sprite TerrainSprite;
	public Sprite TerrainSprite75;
	public Sprite TerrainSprite50;
	public Sprite TerrainSprite25;
	public Sprite TerrainSpriteScale1;
	public Sprite TerrainSpriteScale1_75;
	public Sprite TerrainSpriteScale1_50;
	public Sprite TerrainSpriteScale1_25;

	public bool Water;
	public bool Forest;
	public bool Mountains;
	public bool Desert;
	public bool Plane;

	public Sprite GetSprite()
	{
		float zoom = 0;
		Province p = transform.parent.GetComponent<Province> ();
		// Uses the preview camera while it is active, otherwise the main camera.
		if (!PreviewCamera.Instance.gameObject.activeSelf) {
			// Maps orthographicSize 1.5..10 to zoom 0..1. Example: size 7.875 gives 0.75.
			zoom = (MainCamera.CameraInstance.orthographicSize - 1.5f) / 8.5f;
		} else {
			zoom = (PreviewCamera.CameraInstance.orthographicSize - 1.5f) / 8.5f;
		}

		// Thresholds at 0.75, 0.5 and 0.25 choose the sprite set; ScaleLevel 1 uses the Scale1
		// variants.
		if(zoom >= 0.75f)
		{
			if (p.ScaleLevel == 1)
				return TerrainSpriteScale1_25;
			return TerrainSprite25;
		}
		if(zoom >= 0.5f)
		{
			if (p.ScaleLevel == 1)
				return TerrainSpriteScale1_50;
			return TerrainSprite50;
		}
		if(zoom >= 0.25f)
		{
			if (p.ScaleLevel == 1)
				return TerrainSpriteScale1_75;
			return TerrainSprite75;
		}
		if (p.ScaleLevel == 1)
			return TerrainSpriteScale1;
		return TerrainSprite;
	}
}
