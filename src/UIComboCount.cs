using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the combo as "x" followed by the count, and plays an animation every fifth hit.
/// </summary>
public class UIComboCount : MonoBehaviour
{
    [SerializeField] TMP_Text comboText;
    [SerializeField] Animator animator;

    private void Awake()
    {
        GameManager.OnComboCountUpdate += UpdateComboText;
    }

    private void OnDestroy()
    {
        GameManager.OnComboCountUpdate -= UpdateComboText;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void UpdateComboText(int _combo)
    {
        comboText.text = "x" + _combo.ToString();
        // A count of 0 also matches, so banking a combo triggers the animation too.
        if (_combo %5 == 0)
        {
            animator.SetTrigger("ComboHit");
        }
    }
}
