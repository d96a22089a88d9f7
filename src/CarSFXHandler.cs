/*
 * On each frame, reads speed and screech state from the CarController on the same object to set
 * engine volume, engine pitch and tire screech volume. It also plays a hit sound with randomised
 * pitch when colliding with the Obstacles layer.
 */
using UnityEngine;

public class CarSFXHandler : MonoBehaviour
{
    private CarController carController;

    public AudioSource carEngineSource;
    public AudioSource tireScreechSource;
    public AudioSource carHitSource;

    private float desiredEnginePitch = 0.5f;

    private void Awake()
    {
        carController = GetComponent<CarController>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        UpdateEngineSFX();
        UpdateTireScreechSFX();
    }

    private void UpdateEngineSFX()
    {
        float velocityMagnitude = carController.GetVelocityMagnitude();

        // Volume follows speed at 0.025 per unit, clamped to 0.2–1, so it peaks at 40 units/s.
        // Pitch uses the same slope clamped to 0.2–0.7, so it peaks at 28 units/s.
        float tragetEngineVolume = velocityMagnitude * 0.025f;
        tragetEngineVolume = Mathf.Clamp(tragetEngineVolume, 0.2f, 1f);

        carEngineSource.volume = Mathf.Lerp(carEngineSource.volume, tragetEngineVolume, Time.deltaTime * 10f);

        desiredEnginePitch = velocityMagnitude * 0.025f;
        desiredEnginePitch = Mathf.Clamp(desiredEnginePitch, 0.2f, 0.7f);

        carEngineSource.pitch = Mathf.Lerp(carEngineSource.pitch, desiredEnginePitch, Time.deltaTime * 3f);
    }

    void UpdateTireScreechSFX()
    {
        if (carController.IsTireScreeching(out float lateralVelocity, out bool isBraking))
        {
            if (isBraking)
            {
                tireScreechSource.volume = Mathf.Lerp(tireScreechSource.volume, 1.0f, Time.deltaTime * 10.0f);
            }
            else
            {
                // Sideways screech volume tracks lateral speed directly, so just over the
                // threshold of 16 it is about 0.8.
                tireScreechSource.volume = Mathf.Abs(lateralVelocity) * 0.05f;
            }
        }
        else
        {
            tireScreechSource.volume = Mathf.Lerp(tireScreechSource.volume, 0f, Time.deltaTime * 10.0f);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacles"))
        {
            Debug.Log("Crash");

            float hitVol = collision.relativeVelocity.magnitude * 0.1f;

            carHitSource.pitch = Random.Range(0.95f, 1.05f);
            carHitSource.volume = hitVol;

            // A hit while the clip is already playing only retunes it and does not restart it.
            if (!carHitSource.isPlaying)
            {
                carHitSource.Play();
            }
        }
    }
}
