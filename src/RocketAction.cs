/*
 * Shows the fire object on StartAction and hides it on StopAction.
 */
using UnityEngine;

public class RocketAction : Fensaro.SpecialAction
{
    [SerializeField]
    private GameObject fire;

    public override void StartAction()
    {
        fire.SetActive(true);
    }

    public override void StopAction()
    {
        fire.SetActive(false);
    }
}
