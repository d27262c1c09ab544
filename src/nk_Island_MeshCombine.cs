/*
 * Merges the children into one mesh on this object at start. Each child contributes its placement,
 * every copy uses the first child's mesh and material, and the children are then destroyed.
 */
using UnityEngine;

public class nk_Island_MeshCombine : MonoBehaviour {
	
	
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	Mesh mesh;
	Material material;
	
	void Awake () {
	}

	void Start () {
		
		//child にあるメッシュをCombineInstance配列に代入して一つの大きなメッシュに合成する
		int num = gameObject.transform.childCount;
		int i = 0;
		CombineInstance[] combine = new CombineInstance[num];
		for( i = 0; i < num; i++){
			GameObject childObj = gameObject.transform.GetChild(i).gameObject;
			
			meshFilter = childObj.GetComponent<MeshFilter>();
			
			if(i == 0){
				mesh = meshFilter.mesh;
				meshRenderer = childObj.GetComponent<MeshRenderer>();
				material = meshRenderer.material;
			}
			
			// Only child 0's mesh is used, so every entry places the same geometry and only the
			// matrix differs.
			combine[i].mesh = mesh;	//現在のメッシュ
            // The matrix takes the child from its own space into this object's local space, where
            // the merged mesh is drawn.
            combine[i].transform = transform.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix;	//matrix メッシュ状態を一時的に記憶、保存、一次ストレージ
			
			// Destroy is deferred to the end of the frame, so GetChild(i) still finds the later
			// children in this loop.
			Destroy(childObj);
		}
		
		//新たなMesh
		mesh = new Mesh();
		
		//mergeSubMeshes;最終結果のメッシュを得るために、すべてのメッシュの結合を含むトライアングルを全て結合。
		//メッシュごとの素材情報を省く
		mesh.CombineMeshes(combine, true, true);
		
		//親にメッシュ投下
		meshFilter = gameObject.AddComponent<MeshFilter>();
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		
		meshRenderer.material = material;
		
		meshFilter.mesh = mesh;
	}
	
	
}
