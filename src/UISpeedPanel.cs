using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows speed as an integer and as a bar that is full at 200.
/// </summary>
public class UISpeedPanel : MonoBehaviour
{
    [SerializeField] TMP_Text speedText;
    [SerializeField] Image speedImage;

    private void Awake()
    {
        GameManager.OnSpeedChange += UpdateSpeedText;
    }

    private void OnDestroy()
    {
        GameManager.OnSpeedChange -= UpdateSpeedText;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void UpdateSpeedText(float _speed)
    {
        int speed = (int)_speed;
        speedText.text = speed.ToString();

        // A speed above 200 still fills the bar completely; fillAmount is clamped to 1.
        speedImage.fillAmount = _speed / 200;
    }
}
