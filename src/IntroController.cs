/*
 * Runs the opening sequence. PrimeIntro gives the intro camera priority and locks the car's input.
 * StartPlayIntro plays the ignition sound, hides the UI and, three seconds later, sets DriveTheCar
 * so Update pushes the car forward every frame. When the player enters this object's trigger, the
 * cameras swap and two seconds later StartGame hands control to the player, tells GameManager the
 * game has started and destroys the start area and this object. SkipIntro goes straight to the
 * playing setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroController : MonoBehaviour
{
    public GameObject StartHouseArea;

    public Cinemachine.CinemachineVirtualCamera mainCam;
    public Cinemachine.CinemachineVirtualCamera introCam;
    public PlayerInput Car;
    public float CarIntroForce = 1000f;
    public bool DriveTheCar;

    public void SkipIntro()
    {
        Destroy(StartHouseArea);
        // Cinemachine shows the virtual camera with the highest Priority, so setting 100 against 0
        // picks the main camera.
        mainCam.Priority = 100;
        introCam.Priority = 0;
        Car.InputActivated = true;
        GameManager.Instance.SetCanvas(E_GameState.Playing);
    }

    public void PrimeIntro()
    {
        introCam.Priority = 100;
        mainCam.Priority = 0;
        Car.InputActivated = false;
        GameManager.Instance.SetCanvas(E_GameState.Intro);
    }

    public void StartPlayIntro()
    {
        StartCoroutine(PlayIntro());
    }
    
    public IEnumerator PlayIntro()
    {
        AudioManager.Instance.Play("Ignition");
        GameManager.Instance.SetCanvas(E_GameState.NoUI);
        yield return new WaitForSeconds(3);
        DriveTheCar = true;


    }

    private void Update()
    {
        if (DriveTheCar)
        {
            // The push is scaled by deltaTime so it is per second, not per frame. It keeps going
            // until StartGame destroys this object.
            Car.carController.DoIntroBigDriveIn(CarIntroForce * Time.deltaTime);
        }
    }

    public void StartCameraMove()
    {
        StartCoroutine(RunCameraMove());
    }

    public void StartGame()
    {
        Car.InputActivated = true;
        GameManager.Instance.IntroComplete();
        GameManager.Instance.SetCanvas(E_GameState.Playing);
        AudioManager.Instance.Play("Theme");
        Destroy(StartHouseArea);
        Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("TrggerWas Entered by object");
        if(other.gameObject.CompareTag("Player"))
        {
            StartCameraMove();
        }
    }

    IEnumerator RunCameraMove()
    {
        introCam.Priority = 0;
        mainCam.Priority = 100;
        yield return new WaitForSeconds(2);
        StartGame();

    }
}
