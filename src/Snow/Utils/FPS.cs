/*
 * Shows the average frames per second, scaled by Time.timeScale, in the Text component on the same
 * object, refreshing every 0.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Utils
{    
    public class FPS : MonoBehaviour
    {
        private int frames;
        private float timeLeft;

        private float updateInterval = 0.5f;
        private float accum = 0.5f;

        void Start()
        {
            timeLeft = updateInterval;

        }

        void Update()
        {
            timeLeft -= Time.deltaTime;
            // Sums per-frame rates and divides by the frame count at each refresh; e.g. 30 frames
            // of deltaTime 1/60 at timeScale 1 sum to 1800, shown as "60.00".
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            if (timeLeft <= 0.0)
            {
                GetComponent<Text>().text = (accum / frames).ToString("f2");
                timeLeft = updateInterval;
                accum = 0.0f;
                frames = 0;
            }

        }
    }
}
