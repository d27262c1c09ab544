/*
 * Subclasses a push notification plugin: plugInStatus becomes 1 on start and 2 once the token
 * callback stores deviceToken.
 */
using UnityEngine;
using SydaBex;

public class RemotePushNotification : RemotePushNotificationPlugin
{
    public string deviceToken;
    public int plugInStatus;
        
    /// <summary>
    /// Status 1 is set before the base setup runs and the token is requested.
    /// </summary>
    public override void Start(){
        plugInStatus = 1;

        PROJECT_ID = "YOUR_GCM_PROJECT_ID";

        //親スクリプトを呼び出してShare作成
        base.Start();
            
        //デバイストークン取得
        GetDeviceToken();

    }
        
    public override void OnGetDeviceToken(string _deviceToken)
    {
        plugInStatus = 2;
        Debug.Log("■OnGetDeviceToken:" + _deviceToken);
        deviceToken = _deviceToken;
    }
}
