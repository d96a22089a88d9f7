/*
 * A weapon fixed to an AttachPoint. Each KillEnemies call costs 1 durability, raises the
 * weapon-kill event that refills fuel, and adds to combo and score. At zero durability it frees
 * its point and destroys itself, so the default 30 allows 30 calls.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    public WeaponType weaponType;
    public float Durability = 30f;

    private AttachPoint point;

    public void KillEnemies()
    {
        Durability -= 1;
        GameManager.Instance.WeaponKillEvent();
        GameManager.Instance.UpdateAllStats();

        if(Durability <= 0)
        {
            DetachFromPoint();
        }
    }

    public void AttachToPoint(AttachPoint _point)
    {
        // Zeroing the local transform makes the weapon sit exactly on the point and match its
        // rotation and scale.
        transform.parent = _point.Point.transform;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        point = _point;

        _point.CurrentAttachment = this;
    }

    public void DetachFromPoint()
    {
        // Needs an earlier AttachToPoint call, or point is null here.
        point.CurrentAttachment = null;
        Destroy(gameObject);

    }
}
