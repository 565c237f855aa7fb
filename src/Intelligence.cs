/*
 * An empty component with only an empty public constructor.
 */
using UnityEngine;

public class Intelligence : MonoBehaviour 
{
	public Intelligence()
	{
	}
}
