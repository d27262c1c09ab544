/*
 * Turns touch input on or off. SetEnabledAll switches both the UI touch guard and EasyTouch, while
 * SetEnableEasyTouch switches only EasyTouch. Both skip EasyTouch when its instance does not
 * exist.
 */
using UnityEngine;

namespace Island {
	public static class TouchManager {
		public static void SetEnabledAll(bool enabled) {
			if (enabled) {
				Island.UI.UITouchGuard.EnableTouch ();
				if (EasyTouch.instance != null) {
					EasyTouch.SetEnabled(true);
				}
			} else {
				Island.UI.UITouchGuard.DisableTouch ();
				if (EasyTouch.instance != null) {
					EasyTouch.SetEnabled(false);
				}
			}
		}
			
		public static void SetEnableEasyTouch(bool enabled){
			if (enabled) {
				if (EasyTouch.instance != null) {
					EasyTouch.SetEnabled(true);
				}
			}else {
				if (EasyTouch.instance != null) {
					EasyTouch.SetEnabled(false);
				}
			}
		}
	}
}
