/*
 * Maps a server response status to an action: code 1 shows a restart dialog, 2 to 99 throw
 * RefusedException, 200 shows an update dialog, 201 shows a maintenance dialog, and every other
 * code counts as success.
 */
using UnityEngine;
using LitJson;

namespace Island
{
    /// <summary>
    /// Res_statusのハンドラクラス
    /// Res_statusのエラーを自動で処理するためのクラス
    /// ゲームの状態に依存した処理は行わない
    /// ここではゲームの強制終了処理などは各Scene側でやるべき
    /// </summary>
    public static class ResStatusHandler
    {
        /// <summary>
        /// Check Oolongteaのレスポンスエラー
        /// </summary>
        /// <returns>
        /// エラー発生の場合 : False
        /// 問題なしの場合 : True
        /// </returns>
        public static bool CheckResStatus(JsonData json, int res_status)
        {
            if (res_status == 1) {
                DialogManager.Instance.SetLabel("再起動", "再起動", "再起動");
                // The button clears the API request queue, then returns to the starting scene.
                int id = DialogManager.Instance.ShowSubmitDialog(
                    "情報取得エラー", "情報の取得に失敗しました\nゲームを再起動します",
                    (result) => {
                        API.ClearRequestQueue();
                        SceneManager.Instance.ChangeToStartingScene();
                    }
                );
            } else if (0 < res_status && res_status < 100) {
                // 100未満のエラーはエラー分岐へ
                throw new RefusedException(res_status);
            } else if (res_status == 200) {
                // アップデート検知
                DialogManager.Instance.SetLabel("アップデート", "アップデート", "アップデート");
                int id = DialogManager.Instance.ShowSubmitDialog(
                    "アップデートが公開されています\nゲームを起動するにはインストールが必要です",
                    (result) => {
                        // The button opens the app's store page, then quits.
                        Application.OpenURL("https://play.google.com/store/apps/details?id=jp.sydabex.tomorrowisland");
                        Application.Quit();
                    }
                );
            } else if (res_status == 201) {
                // The maintenance dialog reads maintenance_start_date and maintenance_end_date
                // from the response JSON as strings; its button quits the app.
                DialogManager.Instance.SetLabel("終了", "終了", "終了");
                // メンテナンス検知
                int id = DialogManager.Instance.ShowSubmitDialog(
                    string.Format("サーバーメンテナンス中です\n{0} から\n{1} まで",
                                  (string)json["maintenance_start_date"],
                                  (string)json["maintenance_end_date"]),
                    (result) => { Application.Quit(); }
                );
            } else {
                // 正常
                return true;
            }

            // Reached after any dialog is shown. The dialog does not block, so this runs before
            // the user taps.
            return false;
        }
    }
}
