/// <summary>
/// Unlocks the owner's ICBM prefab for production once this technology reaches its maximum level.
/// </summary>
public class TechICBM : Technology
{
	public override void Init()
	{
		base.Init ();
		ActivateEffects ();
	}

	public override void ActivateEffects()
	{
		base.ActivateEffects ();

		if (Level == MaxLevel) 
		{
			GetOwner ().Production.PrefabICBM.GetComponent<Buildable> ().Locked = false;
		}
	}
}
