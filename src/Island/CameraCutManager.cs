/*
 * Takes control of the scene's cameras while a CameraCut is playing. Awake finds a TrackingCamera
 * and a BaseCamera, either of which may be missing; Start reads their transforms and the default
 * field of view. Every Update with a cut playing disables each camera's own behaviour, zeroes its
 * local transforms, sets the cut's field of view and applies the cut; with no cut the cameras are
 * re-enabled and the default field of view restored. ChangeCut, Lerp, Next and NextTemp pick the
 * playing cut.
 */
using UnityEngine;

using Island.Quest;
using Island.Base;

namespace Island
{
    public class CameraCutManager : MonoBehaviour
    {
        [SerializeField]
        private CameraCut playingCut;

        [SerializeField]
        private CameraCut[] cuts;

        private TrackingCamera cam;
		private BaseCamera camBase;

        private Transform camTrans;
        private Transform camBaseTrans;

        private int nextIndex;

        private float defaultFieldOfView;

        void Awake()
        {
            cam = FindObjectOfType<TrackingCamera>();
            camBase = FindObjectOfType<BaseCamera>();
            nextIndex = 0;
        }

        void Start()
        {
            if (cam != null)
            {
                camTrans = cam.Camera.transform;
            }

            if (camBase != null)
            {
                camBaseTrans = camBase.Camera.transform;
            }

            if (cam != null)
            {
                // The tracking camera's field of view wins when both cameras exist.
                defaultFieldOfView = cam.Camera.fieldOfView;
            }

            else if (camBase != null)
            {
                defaultFieldOfView = camBase.Camera.fieldOfView;
            }
        }

        public void ChangeCut(CameraCut cut)
        {
            // The old cut is unbound first; otherwise its Update would keep writing the camera
            // transform alongside the new cut. Passing null returns control to the cameras.
            if (playingCut != null)
            {
                if (camTrans != null) playingCut.UnApply(camTrans);
                if (camBaseTrans != null) playingCut.UnApply(camBaseTrans);
            }
            playingCut = cut;
        }

        public void Lerp(CameraCut cut1, CameraCut cut2, float duration, CameraCut.AnimationType anim = CameraCut.AnimationType.Lerp)
        {
            // Makes cut1 blend from its own pose toward cut2's over duration seconds using the
            // chosen curve.
            cut1.Lerp = cut2;
            cut1.Duration = duration;
            cut1.myAnimatinType = anim;
            ChangeCut(cut1);
        }

        public void Next()
        {
            // Cuts are played in array order without wrapping; calling past the last one throws
            // IndexOutOfRangeException.
            var cut = cuts[nextIndex];

            ChangeCut(cut);

            nextIndex++;
        }

        public void NextTemp()
        {
            var cut = cuts[nextIndex];
            // isTemp stays set on that cut afterwards, so it keeps copying world pose when played
            // again.
            cut.isTemp = true;

            ChangeCut(cut);

            nextIndex++;
        }

        void Update()
        {
            if (playingCut == null)
            {
                if (cam != null)
                {
                    cam.enabled = true;
                    cam.Camera.fieldOfView = defaultFieldOfView;
                }

                if (camBase != null)
                {
                    camBase.enabled = true;
                    // ResetPosition runs on every frame with no cut, not just once when the cut
                    // ends.
                    camBase.ResetPosition();
                    camBase.Camera.fieldOfView = defaultFieldOfView;
                }

                return;
            }

            if (cam != null)
            {
                cam.enabled = false;
                // A cut FieldOfView of 0 keeps the default, e.g. default 60 and cut 0 gives 60,
                // cut 40 gives 40.
                cam.Camera.fieldOfView = playingCut.FieldOfView == 0 ? defaultFieldOfView : playingCut.FieldOfView;
                cam.Transform.localPosition = Vector3.zero;
                cam.Transform.localRotation = Quaternion.identity;

                // Called every frame; CameraCut only restarts its blend when the bound transform
                // changes.
                playingCut.Apply(camTrans);
            }

            if (camBase != null)
            {
                camBase.enabled = false;
                camBase.Camera.fieldOfView = playingCut.FieldOfView == 0 ? defaultFieldOfView : playingCut.FieldOfView;
                camBase.Transform.localPosition = Vector3.zero;
                camBase.Transform.localRotation = Quaternion.identity;
                camBase.PivotTransform.localPosition = Vector3.zero;
                camBase.PivotTransform.localRotation = Quaternion.identity;

                playingCut.Apply(camBaseTrans);
            }
        }
    }
}
