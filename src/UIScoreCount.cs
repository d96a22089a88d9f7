using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mirrors the score value sent by the score event into the text.
/// </summary>
public class UIScoreCount : MonoBehaviour
{
    [SerializeField] TMP_Text scoreText;

    private void Awake()
    {
        GameManager.OnScoreCountUpdate += UpdateScore;
    }

    private void OnDestroy()
    {
        GameManager.OnScoreCountUpdate -= UpdateScore;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Only shows the value it is passed; it never reads GameManager.
    /// </summary>
    public void UpdateScore(int _score)
    {
        scoreText.text = _score.ToString();
    }
}
