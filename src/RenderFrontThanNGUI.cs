/*
 * Sets renderQueue to _RenderQueue on the material of this object and every descendant that has a
 * renderer, walking the hierarchy depth-first once at Start, so these draw after lower queue
 * values.
 */
using UnityEngine;
using Island;

/// <summary>
/// シェーダーの描画キューを変更するスクリプト
/// <para>UI等と被る時は描画順を指定すると自由に表示が出来る</para>
/// </summary>
public class RenderFrontThanNGUI : MonoBehaviour 
{
    [SerializeField]
    int _RenderQueue = 4000;

    [ExecuteInEditMode()]
    void Start()
    {
        ChangeRenderQueue(this.transform);
    }

    /// <summary>
    /// 再帰的に変更し回る
    /// </summary>
    private void ChangeRenderQueue(Transform parent)
    {
        if (parent.renderer != null)
        {
            parent.renderer.material.renderQueue = _RenderQueue;
        }

        int childCount = parent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            ChangeRenderQueue(parent.GetChild(i));
        }
    }
}
