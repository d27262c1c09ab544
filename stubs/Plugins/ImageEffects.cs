// Stand-ins for Unity 4's Standard Assets image effects: components keeping their settings; nothing is drawn.
using UnityEngine;

public class PostEffectsBase : MonoBehaviour
{
    protected bool isSupported = true;

    /// <summary>
    /// Always reports support here, while the Standard Assets version checks the platform for image
    /// effect and render texture support.
    /// </summary>
    protected bool CheckSupport(bool needDepth) { isSupported = true; return isSupported; }

    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (s == null) { enabled = false; return null; }
        return m2Create != null ? m2Create : new Material(s);
    }

    protected void ReportAutoDisable() { Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform."); }
}

public class GlobalFog : MonoBehaviour
{
    public float startDistance, globalDensity, heightScale, height;
    public Color globalFogColor;
    public Shader fogShader;
}

public class GrayscaleEffect : MonoBehaviour { }
public class NoiseEffect : MonoBehaviour { }
public class DepthOfField34 : MonoBehaviour { }
public class VortexEffect : MonoBehaviour { public float angle; }
