/*
 * Receives Input System callbacks and forwards driving actions to the CarController on the same
 * object. InputActivated blocks move, brake and boost only. Start and quit always reach
 * GameManager, so the menus still work while the intro or game over has locked driving.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class PlayerInput : MonoBehaviour
{
    //private binds
    Vector2 input = Vector2.zero;
    [System.NonSerialized] public CarController carController;

    public bool InputActivated = true;

    void Awake()
    {
        carController = GetComponent<CarController>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnMove(InputAction.CallbackContext _callback)
    {
        if (!InputActivated)
        {
            return;
        }

        // The value is passed on as read, so the car gets whatever vector the callback reports.
        input = _callback.ReadValue<Vector2>();
        
        carController.SetInputVector(input);
    }
    public void OnBrake(InputAction.CallbackContext _callback)
    {
        if (!InputActivated)
        {
            return;
        }

        // A performed phase on press starts the drift, and the canceled phase on release stops it.
        if (_callback.performed)
        {
            carController.StartDrift();
        }
        else if (_callback.canceled)
        {
            carController.StopDrift();
        }

    }

    public void OnBoost(InputAction.CallbackContext _callback)
    {
        if (!InputActivated)
        {
            return;
        }

        if (_callback.performed)
        {
            carController.Boost();
        }

    }
    public void OnStart(InputAction.CallbackContext _callback)
    {
        if ( _callback.performed)
        {
            GameManager.Instance.StartPressed();
        }
    }

    public void OnQuit(InputAction.CallbackContext _callback)
    {
        if (_callback.performed)
        {
            GameManager.Instance.QuitPressed();
        }
    }
}
