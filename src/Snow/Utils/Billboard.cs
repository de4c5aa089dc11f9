/*
 * Turns the object each frame to face the position of the GameObject named MainCamera, using world
 * up as up, and does nothing while that camera is missing or disabled.
 */
using UnityEngine;

namespace Snow.Utils
{    
    public class Billboard : MonoBehaviour
    {
        Camera mainCamera;

        void Start()
        {
            mainCamera = GameObject.Find("MainCamera").GetComponent<Camera>();
            if (mainCamera != null && mainCamera.enabled)
            {
                transform.LookAt(mainCamera.transform.position, Vector3.up);
            }
        }

        void Update()
        {
            if (mainCamera != null && mainCamera.enabled)
            {
                transform.LookAt(mainCamera.transform.position, Vector3.up);
            }
        }

    }
}
