/*
 * Shows GameManager's current score as text. UpdateScore must be called after each score change,
 * since nothing here watches the score. The static instance is whichever one woke last.
 */
using Snow.Utils;
using TMPro;
using UnityEngine;

namespace Snow.Main
{
    public class ScoreController : MonoBehaviour
    {
        public static ScoreController instance;
        void Awake()
        {
            instance = this;
        }

        [SerializeField] TextMeshProUGUI scoreText;
        public void UpdateScore()
        {
            var temp = GameManager.Instance.Score;
            scoreText.text = temp.ToString();
        }
    }
}
