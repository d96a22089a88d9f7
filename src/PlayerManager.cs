/*
 * Tracks player one's fuel on a 0 to 100 scale. Once the game has started, fuel drains by
 * FuelReductionRate per second. Each OnWeaponKill adds fuelIncreasePercentage, capped at 100, and
 * every change is broadcast. At zero the value is clamped and GameManager is told the player ran
 * out instead.
 */
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance;

    public static event System.Action<float> OnPlayerOneFuelChange;

    public CarController Player;
    public float PlayerOneFuel = 100f;
    public float FuelReductionRate = 0.15f;

    public float fuelIncreasePercentage = 0.1f;

    void Awake()
    {
        Instance = this;
        GameManager.OnWeaponKill += AddFuelPercentage;
    }

    private void OnDestroy()
    {
        GameManager.OnWeaponKill -= AddFuelPercentage;
    }

    private void Update()
    {
        if (GameManager.Instance._gameStarted)
        {
            ReduceFuelPercentage(FuelReductionRate);
        }
    }

    public void AddFuelPercentage()
    {
        PlayerOneFuel += fuelIncreasePercentage;
        if (PlayerOneFuel >= 100)
        {
            PlayerOneFuel = 100f;
        }
        OnPlayerOneFuelChange?.Invoke(PlayerOneFuel);
    }

    public void ReduceFuelPercentage(float _reduceAmount)
    {
        // Example: at 0.15 per second, a full 100 lasts about 667 seconds with no kills.
        PlayerOneFuel -= _reduceAmount*Time.deltaTime;
       
        if (PlayerOneFuel <= 0)
        {
            // No change event is sent on this path, so fuel displays keep the last value they got
            // above zero.
            PlayerOneFuel = 0;
            GameManager.Instance.PlayerOneRanOutOfFuel();
        }
        else
        {
            OnPlayerOneFuelChange?.Invoke(PlayerOneFuel);
        }
    }
}
