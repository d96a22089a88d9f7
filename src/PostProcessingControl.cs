/*
 * Finds the chromatic aberration override in this object's Volume profile. ChromaticBoost sets its
 * intensity, and Update lowers it by 5 per second until it is at or below 0.1, so a boost of 3
 * fades in about 0.6 seconds.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostProcessingControl : MonoBehaviour
{

	private Volume _volume;
	private ChromaticAberration myChromaticAberration;

    void Awake()
    {
        _volume = GetComponent<Volume>();
        _volume.profile.TryGet<ChromaticAberration>(out myChromaticAberration);
    }

    void Update()
    {
        if (myChromaticAberration.intensity.value > 0.1f)
        {
            myChromaticAberration.intensity.Override(myChromaticAberration.intensity.value - Time.deltaTime * 5.0f);
        }
    }

    public void ChromaticBoost(float amount)
    {
        myChromaticAberration.intensity.Override(amount);
    }
}
