/*
 * Turns the assigned propeller by rotationSpeed, as Euler degrees, every frame while enabled. It
 * starts enabled, so it spins before any StartAction call.
 */
using UnityEngine;

public class PropellerAction : Fensaro.SpecialAction
{
    [SerializeField]
    private GameObject propeller;

    [SerializeField]
    private Vector3 rotationSpeed = new Vector3(0, 2f, 0);

    private bool enableRotation = true;

    public override void StartAction()
    {
        enableRotation = true;
    }

    public override void StopAction()
    {
        enableRotation = false;
    }

    private void Update()
    {
        if (enableRotation)
        {
            // The rate depends on frame rate: 2 degrees per frame gives 120 degrees per second at
            // 60 fps.
            propeller.transform.Rotate(rotationSpeed);
        }
    }
}
