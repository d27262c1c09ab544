/*
 * Component deriving from MyMonoBehaviour; its Awake method has an empty body.
 */
using UnityEngine;

namespace Island.Base
{
    public class TapEffect : MyMonoBehaviour
    {
        void Awake()
        {

        }
    }
}
