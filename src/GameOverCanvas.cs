/*
 * Each time the canvas is enabled, copies the banked score and the kill count from GameManager
 * into its text fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class GameOverCanvas : MonoBehaviour
{
    public TMP_Text Out_Score;
    public TMP_Text Out_Kills;

    private void OnEnable()
    {
        Out_Score.text = GameManager.Instance.ScoreCount.ToString();
        Out_Kills.text = GameManager.Instance.EnemyKillCount.ToString();
    }
}
