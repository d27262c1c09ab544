/*
 * Extension methods for tutorial setup: one sets a FanIcon's IsEnabled flag and passes the same
 * flag to Extention.Enable and Extention.EnableLabelToo on its transform, the other writes fixed
 * values into a GlobalFog.
 */
using UnityEngine;
using Island.UI.Quest;

namespace Island.Tutorial {
public static class Extention2
{
    public static void EnableWithListner(this FanIcon icon, bool isenable) {
        icon.IsEnabled = isenable;
        Extention.Enable(icon.transform, isenable);
        Extention.EnableLabelToo(icon.transform, isenable);
    }

    public static void Setting(this GlobalFog fog) {
        fog.startDistance = 5f;
        fog.globalDensity = 0.1f;
        fog.heightScale = 4f;
        fog.height = 1.5f;
        fog.globalFogColor = new Color(0.36078432f, 0.36078432f, 0.36078432f, 0.2f);
    }
}
}
