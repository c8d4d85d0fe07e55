/*
 * Swaps the material on one ground renderer, picking it by index from a preset material array.
 */
using UnityEngine;

public class GroundMaterial : MonoBehaviour {
    public MeshRenderer Ground;
    public Material[] Material;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void GroundChange(int id)
    {
        Ground.material = Material[id];
    }
}
