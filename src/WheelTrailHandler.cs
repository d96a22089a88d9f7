/*
 * Drives tire trails and wheel dirt particles each frame from the sibling CarController's screech
 * query. It also plays a boost effect when the static GameManager.OnBoost event fires, and swaps
 * both trails to a blood material for about one second. Awake must run before Update, because it
 * caches the emission modules and subscribes to the event.
 */
using UnityEngine;

public class WheelTrailHandler : MonoBehaviour
{
    private CarController carController;

    [SerializeField] private TrailRenderer leftTrailRenderer;
    [SerializeField] private TrailRenderer rightTrailRenderer;
    [SerializeField] private ParticleSystem leftSmoke;
    [SerializeField] private ParticleSystem rightSmoke;
    [SerializeField] private ParticleSystem rightWheelDirt;
    [SerializeField] private ParticleSystem leftWheelDirt;
    [SerializeField] private ParticleSystem boostVFX;

    private float smokeEmissionRate;
    /// <summary>
    /// Set from the screech state and decayed toward zero every frame, then written to both dirt
    /// emission modules.
    /// </summary>
    private float wheelDirtEmissionRate;
    /// <summary>
    /// Unity emission modules are handles, so setting rateOverTime on these cached copies changes
    /// the particle systems themselves.
    /// </summary>
    private ParticleSystem.EmissionModule leftSmokeEmissionModule;
    private ParticleSystem.EmissionModule rightSmokeEmissionModule;
    private ParticleSystem.EmissionModule leftWheelDirtEmissionModule;
    private ParticleSystem.EmissionModule rightWheelDirtEmissionModule;

    [SerializeField] private Material startColor;
    [SerializeField] private Material bloodColor;
    /// <summary>
    /// Counts down from one second only while the bloody trail is on, and is reset to 1 on each hit
    /// and when it reaches zero.
    /// </summary>
    private float bloodyTrailTimer = 1;
    private bool bloodyTrailEnabled = false;

    void Awake()
    {
        // GetComponent only searches this GameObject, so the CarController must sit beside this
        // component, and Update uses it every frame.
        carController = GetComponent<CarController>();
        leftTrailRenderer.emitting = false;
        rightTrailRenderer.emitting = false;

        leftSmokeEmissionModule = leftSmoke.emission;
        rightSmokeEmissionModule = rightSmoke.emission;
        leftSmokeEmissionModule.rateOverTime = 0;
        rightSmokeEmissionModule.rateOverTime = 0;

        leftWheelDirtEmissionModule = leftWheelDirt.emission;
        rightWheelDirtEmissionModule = rightWheelDirt.emission;
        leftWheelDirtEmissionModule.rateOverTime = 0;
        rightWheelDirtEmissionModule.rateOverTime = 0;

        // Starting stopped means the isPlaying checks in Update call Play only when the first
        // screech begins.
        leftWheelDirt.Stop();
        rightWheelDirt.Stop();

        // Subscribes to a static event, so OnDestroy must unsubscribe or the event keeps calling a
        // destroyed handler.
        GameManager.OnBoost += BoostVFX;
    }

    private void OnDestroy()
    {
        GameManager.OnBoost -= BoostVFX;
    }

    /// <summary>
    /// The boost amount is ignored, so every boost event plays the effect.
    /// </summary>
    public void BoostVFX(int _boost)
    {
        boostVFX.Play();
    }

    void Update()
    {
        // The rate eases by deltaTime*5: at 60 fps a rate of 30 falls to about 27.5 in one frame.
        // Because the rate is applied before the screech check, a newly set rate takes effect on
        // the next frame.
        wheelDirtEmissionRate = Mathf.Lerp(wheelDirtEmissionRate, 0, Time.deltaTime * 5);

        leftSmokeEmissionModule.rateOverTime = smokeEmissionRate;
        rightSmokeEmissionModule.rateOverTime = smokeEmissionRate;

        leftWheelDirtEmissionModule.rateOverTime = wheelDirtEmissionRate;
        rightWheelDirtEmissionModule.rateOverTime = wheelDirtEmissionRate;
        if (carController.IsTireScreeching(out float lateralVelocity, out bool isBraking))
        {
            leftTrailRenderer.emitting = true;
            rightTrailRenderer.emitting = true;

            if (!leftWheelDirt.isPlaying)
                leftWheelDirt.Play();
            if (!rightWheelDirt.isPlaying)
                rightWheelDirt.Play();


            // Braking always gives 30; otherwise the rate scales with slide, so a lateral velocity
            // of -4 gives 8.
            if (isBraking)
                wheelDirtEmissionRate = 30f;
            else
                wheelDirtEmissionRate = Mathf.Abs(lateralVelocity) * 2f;
        }
        else
        {
            leftTrailRenderer.emitting = false;
            rightTrailRenderer.emitting = false;
            leftWheelDirt.Stop();
            rightWheelDirt.Stop();
        }


        // The timer only counts down while the bloody trail is on, so the check below fires about
        // one second after the last hit.
        if (bloodyTrailEnabled)
        {
            bloodyTrailTimer -= Time.deltaTime;
        }
        if (bloodyTrailTimer <= 0)
        {
            bloodyTrailTimer = 1;
            ChangeTrailColorOriginal();
        }

    }
    /// <summary>
    /// Each call restarts the one-second window, so repeated hits keep the trail bloody.
    /// </summary>
    public void ChangeTrailColorBloody()
    {
        bloodyTrailEnabled = true;
        bloodyTrailTimer = 1;
        leftTrailRenderer.material = bloodColor;
        rightTrailRenderer.material = bloodColor;
    }
    /// <summary>
    /// This is also called from Update when the timer runs out, and Update resets the timer itself.
    /// </summary>
    public void ChangeTrailColorOriginal()
    {
        bloodyTrailEnabled = false;
        leftTrailRenderer.material = startColor;
        rightTrailRenderer.material = startColor;
    }

}
