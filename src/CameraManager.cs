/*
 * Exposes the virtual camera and two impulse sources through a shared instance, so any script can
 * trigger a short bump or a rumble shake.
 */
using UnityEngine;
using Cinemachine;

public class CameraManager : MonoBehaviour
{
    [SerializeField] public CinemachineVirtualCamera vCam;

    public static CameraManager Instance;

    [SerializeField] private CinemachineImpulseSource bumpImpulse;
    [SerializeField] private CinemachineImpulseSource rumbleImpulse;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void Bump()
    {
        bumpImpulse.GenerateImpulse();
    }

    public void Rumble()
    {
        rumbleImpulse.GenerateImpulse();
    }
}
