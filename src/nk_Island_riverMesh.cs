/*
 * Turns the skinned river into a static mesh in Awake. It bakes the current pose into a new mesh
 * and adds a MeshFilter and MeshRenderer with the same material and shadow settings. It then
 * removes the SkinnedMeshRenderer, optionally mirrors U, and sets the local height to up.
 */
using UnityEngine;

//河の出す位置を整えるスクリプト

public class nk_Island_riverMesh : MonoBehaviour {

    public bool uvFlip;
    public float up;
    private Mesh mesh;
    private Mesh newMesh;
    private MeshFilter mf;
    private MeshRenderer mr;
    
    private SkinnedMeshRenderer smr;

    void Awake(){
    	smr = gameObject.GetComponent<SkinnedMeshRenderer>();
        mesh = smr.sharedMesh;
        newMesh = new Mesh();
        smr.BakeMesh(newMesh);
        mf = gameObject.AddComponent<MeshFilter>();
        mr = gameObject.AddComponent<MeshRenderer>();
        mf.mesh = newMesh;
        mr.material = smr.material;
        mr.castShadows = smr.castShadows;
        mr.receiveShadows = smr.receiveShadows;
        // Removed immediately, within Awake, so it does not render alongside the new MeshRenderer.
        DestroyImmediate(smr);
        if (uvFlip)
        {
            Vector2[] hoge = newMesh.uv;
            for (int index = 0; index < hoge.Length; index++){
                // Negating U mirrors the texture horizontally. For example, 0.25 becomes -0.25.
                hoge[index].x = hoge[index].x * -1;
            }
            newMesh.uv = hoge;
        } 
        // Also zeroes local x and z, so the object sits directly over its parent's origin.
        this.gameObject.transform.localPosition = new Vector3(0, up, 0);

    }
    void OnDestroy(){
     // newMesh was created here, so it is destroyed here.
     Destroy(newMesh);
     newMesh = null;
    }

}
