/*
 * Component that only holds a border sprite.
 */
using UnityEngine;

public class Border : MonoBehaviour
{
	public Sprite BorderSprite;
}
