/*
 * Turns Inspector checkboxes into one-shot triggers that start coroutines on the sibling
 * nk_Island_AvatarCombine component fetched in Start.
 */
using UnityEngine;

public class nk_Island_avatar_test : MonoBehaviour
{
    public bool combine;
    public bool face;
    public bool hair;

    nk_Island_AvatarCombine nk_Island_AvatarCombine;

    private void Start()
    {
        nk_Island_AvatarCombine = GetComponent<nk_Island_AvatarCombine>();
    }

    private void Update()
    {
        if (combine)
        {
            // Reset first so one tick starts one coroutine, not one per frame.
            combine = false;
            StartCoroutine(nk_Island_AvatarCombine.MeshCombine());
        }

        if (face)
        {
            face = false;
            StartCoroutine(nk_Island_AvatarCombine.MakeFaceTexture());
        }
    }
}
