/*
 * Base component for the AI parts of a nation: Awake caches the sibling Nation and then calls the
 * overridable Init, and subclasses put their per-round work in DoNextRound.
 */
using UnityEngine;

/// <summary>
/// Basis abstract component for different AI parts
/// </summary>
public abstract class AIAbstract : MonoBehaviour {

    private Nation nation;
    private AIMain mainAI;

    private void Awake()
    {
        nation = GetComponent<Nation>();
        Init();
    }

    public virtual void Init()
    { }

    public virtual void DoNextRound()
    { }

    public Nation GetNation()
    {
        return nation;
    }

    public AIMain GetMainAI()
    {
        return GetComponent<AIMain>();
    }
}
