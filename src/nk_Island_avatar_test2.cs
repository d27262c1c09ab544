/*
 * Inspector checkboxes act as one-shot triggers for the sibling nk_Island_AvatarMake component:
 * Update clears each set flag and either starts an AvatarChange or FaceChange coroutine or calls a
 * color setter directly, passing the colors and ID configured below.
 */
using UnityEngine;

public class nk_Island_avatar_test2 : MonoBehaviour
{
    public bool avatar;
    public bool face;
    public bool eyes;
    public bool hair;
    public bool skin;

    nk_Island_AvatarMake nk_Island_AvatarMake;
    public  Color skinColor = new Color(0.95f, 0.8f, 0.7f, 1.0f);
    public  Color hairColor = new Color(0.4f, 0.3f, 0.2f, 1.0f);
    public Color eyeColor = new Color(0f, 0.5f, 1f, 1f);

    /// <summary>
    /// Passed unchanged as the first argument of AvatarChange and FaceChange.
    /// </summary>
    public string ID = "207000001";

    private void Start()
    {
        nk_Island_AvatarMake = GetComponent<nk_Island_AvatarMake>();
    }

    private void Update()
    {
        if (avatar)
        {
            avatar = false;
            // Unlike FaceChange, this call takes no eye color and a false final flag.
            StartCoroutine(nk_Island_AvatarMake.AvatarChange(ID, skinColor, hairColor, false));
        }
        if (face)
        {
            face = false;
            StartCoroutine(nk_Island_AvatarMake.FaceChange(ID, skinColor, hairColor, eyeColor));
        }
        if (eyes)
        {
            eyes = false;
            nk_Island_AvatarMake.EyesColorChange(eyeColor);
        }
        if (hair)
        {
            hair = false;
            nk_Island_AvatarMake.HairColorChange(hairColor);
        }
        if (skin)
        {
            skin = false;
            nk_Island_AvatarMake.SkinColorChange(skinColor);
        }
    }
}
