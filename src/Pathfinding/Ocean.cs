using UnityEngine;
/// <summary>
/// Placeholder for ocean behaviour
/// </summary>
public class Ocean {}
