/*
 * Keeps the first instance in the static Instance so its ElementImages can be reached from
 * anywhere; any later copy destroys its GameObject.
 */
using UnityEngine;

public class TileStyleHolder : MonoBehaviour {

    static public TileStyleHolder Instance;

    public Sprite[] ElementImages;

    void Awake() {
        if (!Instance)
            Instance = this;
        else
            Destroy(gameObject);
    }

    void Update () {
	
	}

}
