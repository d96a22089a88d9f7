/*
 * Shows boost charges as images. On either boost event it hides every image, then shows the first
 * _charges of them, so the display always matches the latest count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBoostCharges : MonoBehaviour
{
    [SerializeField] List<Image> charges;

    private void Awake()
    {
        GameManager.OnBoost += UpdateBoostCharges;
        GameManager.OnGainBoostCharge += UpdateBoostCharges;
    }

    private void OnDestroy()
    {
        GameManager.OnBoost -= UpdateBoostCharges;
        GameManager.OnGainBoostCharge -= UpdateBoostCharges;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void UpdateBoostCharges(int _charges)
    {
        foreach(Image chargveImageComponent in charges)
        {
            chargveImageComponent.enabled = false;
        }

        for (int i = 0; i < _charges; i++)
        {
            // Example: 2 charges with three images shows the first two. A count larger than the
            // list indexes past its end and throws.
            charges[i].enabled = true;
        }
    }
}
