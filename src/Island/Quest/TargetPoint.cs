/*
 * Exposes the world and local position of its GameObject's transform, which is cached in Awake, so
 * other code can aim at this point.
 */
using UnityEngine;

namespace Island.Quest
{
    public class TargetPoint : MonoBehaviour
    {
        Transform myTransform;

        public Vector3 Position
        {
            get { return myTransform.position; }
        }

        public Vector3 LocalPosition
        {
            get { return myTransform.localPosition; }
        }

        void Awake()
        {
            myTransform = transform;
        }
    }
}
