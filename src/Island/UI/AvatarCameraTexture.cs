using UnityEngine;

namespace Island.UI
{
    /// <summary>
    /// 装備画面のアバター操作用テクスチャー
    /// </summary>
    public class AvatarCameraTexture : MonoBehaviour
    {
        protected AvatarCamera avatarCamera;

        /// <summary>
        /// Inits the.
        /// </summary>
        /// <param name="avatarCamera">Avatar camera.</param>
        public void Init(AvatarCamera avatarCamera)
        {
            this.avatarCamera = avatarCamera;
        }

        /// <summary>
        /// タッチしたとき
        /// </summary>
        /// <param name="delta">Delta.</param>
        protected void OnDrag(Vector2 delta)
        {
            // A horizontal drag turns the character about the vertical axis, opposite to the drag
            // direction.
            avatarCamera.Character.Rotate(new Vector3(0f, -delta.x, 0f));
        }
    }
}
