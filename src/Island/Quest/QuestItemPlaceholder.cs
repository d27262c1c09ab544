using UnityEngine;
using UniRx;
using LitJson;
using Island.Model.Quest;

namespace Island.Quest
{
    /// <summary>
    /// アイテムの配置位置を管理するクラス
    /// </summary>
    public class QuestItemPlaceholder : MonoBehaviour
    {
        /// <summary>
        /// 範囲
        /// </summary>
        public float Radius = 5.0f;
        /// <summary>
        /// エリアタイプ
        /// </summary>
        public int AreaType = 1;
    }
}
