/*
 * Destroys its own GameObject when a frame animation or a tween reports that it has finished.
 */
using UnityEngine;

public class SimpleVFX : MonoBehaviour {
	
		public void OnAnimationFinished(int data) {
			Destroy(gameObject);
		}
	
		public void OnTweenAnimationFinished() {
			OnAnimationFinished(0);
		}
	
}
