using TMPro;
using UnityEngine;

/// <summary>
/// Holds a text reference only and has no behaviour of its own.
/// </summary>
public class UI_FlashText : MonoBehaviour
{
    public TMP_Text Text;

    void Awake()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
