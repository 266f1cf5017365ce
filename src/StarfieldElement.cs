/*
 * Per-sprite data used by the Starfield pool. poolIndex must equal the element's slot in the pool
 * list, because releasing swaps slots by it.
 */
using UnityEngine;

public class StarfieldElement : MonoBehaviour {

	public Vector3 velocity;
	
	public Starfield starfield { get; set; }
	public int poolIndex { get; set; }
	public float halfWidth {get; set; }
	public SpriteRenderer spriteRenderer { get; set; }
}
