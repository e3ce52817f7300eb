/*
 * Destroys its own GameObject lifeTime seconds after Start, using a coroutine that waits and then
 * destroys.
 */
using UnityEngine;
using System.Collections;

public class SelfRemoveScript : MonoBehaviour {
	
	public float lifeTime = 1.0f;

	void Start () {
        StartCoroutine(selfRemove());
	}

    private IEnumerator selfRemove() {
        yield return new WaitForSeconds(lifeTime);
        Destroy(gameObject);
    }
}
