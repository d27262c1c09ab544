// Stand-ins for MegaPageFlip (MegaFiers page turn), Reporter (log viewer) and JitterMotion (camera shake):
// components that keep what is set; nothing is drawn or moved.
using UnityEngine;

public class MegaPageFlip : MonoBehaviour { public float turn; }

public class Reporter : MonoBehaviour { public void OnGUIDraw() { } }

public class JitterMotion : MonoBehaviour
{
    public int setting;
    public void Setting1() { setting = 1; }
    public void Setting2() { setting = 2; }
}
