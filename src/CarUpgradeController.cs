/*
 * Attaches weapons to the car. Touching a fully spawned WeaponBox looks up the prefab for its
 * weapon type and picks a random free attach point whose location suits that type. The new
 * instance is given that point, and the box is smashed whether or not a weapon was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AttachPoint
{
    public AttachPointLocation Location;
    public GameObject Point;
    public Weapon CurrentAttachment;

    public bool HasAttachment()
    {
        // A point counts as free only while CurrentAttachment is null.
        return CurrentAttachment != null;
    }
}

[Serializable]
public class WeaponPrefabHolder
{
    public WeaponType weaponType;
    public GameObject prefab;
}

public class CarUpgradeController : MonoBehaviour
{
    public List<AttachPoint> AttachPoints;
    public List<WeaponPrefabHolder> WeaponPrefabs;

    public void AttachWeapon(WeaponType _type)
    {
        GameObject wepPrefab = WeaponPrefabs.Find(_x => _x.weaponType == _type)?.prefab;

        if (wepPrefab == null)
        {
            Debug.LogError("CarUpgradeController: No prefab found in Weapon Prefabs list for weapon type: " + _type);
            return;
        }

        List<AttachPointLocation> apLocs = _type.GetPossibleAttachLocations();

        // Both filters apply. For example, a Saw with Left free and Right taken can only go Left.
        List<AttachPoint> eligibleLocations = AttachPoints.Where(_x => apLocs.Contains(_x.Location) && _x.HasAttachment() == false).ToList();

        if (eligibleLocations.Count == 0)
        {
            Debug.LogWarning("CarUpgradeController: No eligible attachpoints found to add " + _type);
            return;
        }

        // The integer overload excludes the upper bound, so rand is always a valid index.
        int rand = UnityEngine.Random.Range(0, eligibleLocations.Count);

        var w = Instantiate(wepPrefab, Vector3.zero, Quaternion.identity);

        w.GetComponent<Weapon>().AttachToPoint(eligibleLocations[rand]);
    }

    private void OnTriggerEnter(Collider other)
    {
        var wb = other.GetComponent<WeaponBox>();

        if (wb != null && wb.isFinishedSpawning)
        {
            AttachWeapon(wb.weaponType);
            wb.SmashThisBox();
        }
    }
}

public static class WeaponTypeExtensions
{
	public static List<AttachPointLocation> GetPossibleAttachLocations(this WeaponType _weapon)
    {
		switch(_weapon)
        {
			// Saw fits Left or Right, CowCatcher fits Front and WreckingBall fits Back. Any other
			// type gets an empty list, so AttachWeapon finds no eligible point for it.
			case WeaponType.Saw: return new List<AttachPointLocation>() { AttachPointLocation.Left, AttachPointLocation.Right};
			case WeaponType.CowCatcher: return new List<AttachPointLocation>() { AttachPointLocation.Front };
			case WeaponType.WreckingBall: return new List<AttachPointLocation>() { AttachPointLocation.Back };

        }

		return new List<AttachPointLocation>();
    }
}
