/*
 * Keeps the camera framed on the hop between blocks. MoveCamera places it at a fixed offset from
 * the midpoint of the current and next block positions, with x and z averaged and y taken from the
 * next block. It also snaps the rotation to a fixed angle, then moves instantly when init is true
 * and glides over 0.5 s otherwise.
 */
namespace Snow.Main
{
    using DG.Tweening;
    using Snow.Utils;
    using UnityEngine;

    public class CameraManager : Singleton<CameraManager>
    {
        private Vector3 offset;
        private Camera mainCamera;
        private Vector3 centerPosition;
        private readonly Vector3 shopRotation = new Vector3(90f, 180f, 0f);
        private readonly Vector3 shopPosition = new Vector3(-17f, 17f, -17.5f);
        private readonly Vector3 initRotation = new Vector3(32.67f, 42.291f, 0.122f);

        protected override void Awake()
        {
            base.Awake();
            this.mainCamera = base.GetComponent<Camera>();
            this.offset = new Vector3(-17f, 17f, -18.5f);
        }

        public void MoveCamera(bool init = false)
        {
            Vector3 nextPosition = Singleton<BlockGenerator>.Instance.NextPosition;
            Vector3 currentPositon = Singleton<BlockGenerator>.Instance.CurrentPositon;
            // Example: current (0,1,0) and next (4,1,0) give a center of (2,1,0), so the camera
            // goes to (-15,18,-18.5).
            this.centerPosition = new Vector3((nextPosition.x + currentPositon.x) / 2f, nextPosition.y, (nextPosition.z + currentPositon.z) / 2f);
            base.transform.DORotate(this.initRotation, 0f, RotateMode.Fast);
            if (init)
            {
                base.transform.DOMove(this.centerPosition + this.offset, 0f, false);
            }
            else
            {
                base.transform.DOMove(this.centerPosition + this.offset, 0.5f, false);
            }
        }

        public Camera MainCamera =>
            this.mainCamera;
    }
}
