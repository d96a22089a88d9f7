/*
 * Shows player one's fuel, which runs from 0 to 100. The text gets the integer part and the fill
 * image gets the fraction: 42.7 shows "42" and a fill of 0.427.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_FuelTracker : MonoBehaviour
{
    public Image FuelSlider;
    public TMP_Text Out_FuelPercent;

    void Awake()
    {
        PlayerManager.OnPlayerOneFuelChange += SetFuelPercent;
    }

    private void OnDestroy()
    {
        PlayerManager.OnPlayerOneFuelChange -= SetFuelPercent;
    }

    private void SetFuelPercent(float _percent)
    {
        Out_FuelPercent.text = ((int)_percent).ToString();
        FuelSlider.fillAmount = _percent/100;
    }


}
