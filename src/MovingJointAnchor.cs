/*
 * Every frame, sets the hinge joint's connectedAnchor to the parent transform's position so the
 * anchor follows it.
 */
using UnityEngine;

public class MovingJointAnchor : MonoBehaviour
{
    public Transform parent;

    public HingeJoint joint;

    private void Awake()
    {
        joint = GetComponent<HingeJoint>();
    }
    void Update()
    {
        joint.connectedAnchor = parent.position;
    }
}
