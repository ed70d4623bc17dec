using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Shows cash, score and the result screen.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        [Header("Texts")]
        public Text CashText;                       // Current cash
        public Text ScoreText;                      // Current score
        public Text ResultText;                     // Score and best score when the round ends

        [Header("Result Screen")]
        public GameObject ResultScreen;             // Hidden until the round ends
        public float ResultScreenDelay = 1f;        // Time to wait before the result screen shows

        public static UIManager instance;

        void Awake()
        {
            instance = this;

            ResultScreen.SetActive(false);
        }

        public void SetCash(string cash)
        {
            CashText.text = cash;
        }

        public void SetScore(string score)
        {
            ScoreText.text = score;
        }

        public IEnumerator ShowResultScreen(string result)
        {
            yield return new WaitForSeconds(ResultScreenDelay);

            ResultText.text = result;
            ResultScreen.SetActive(true);
        }
    }
}
