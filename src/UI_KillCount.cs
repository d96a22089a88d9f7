/*
 * On each OnKillCountUpdate, reads EnemyKillCount from GameManager.Instance, since the event
 * carries no value, and writes it to the text.
 */
using TMPro;
using UnityEngine;

public class UI_KillCount : MonoBehaviour
{
    public TMP_Text Out_KillCount;

    private void Awake()
    {
        GameManager.OnKillCountUpdate += UpdateKillCountText;        
    }

    private void OnDestroy()
    {
        GameManager.OnKillCountUpdate -= UpdateKillCountText;
    }

    private void UpdateKillCountText()
    {
        Out_KillCount.text = GameManager.Instance.EnemyKillCount.ToString();
    }
}
