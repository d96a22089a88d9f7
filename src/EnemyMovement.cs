/*
 * Steers an enemy body across the horizontal plane on each physics step by adding up steering
 * forces. FixedUpdate first tries obstacle avoidance with two raycast feelers. Only when neither
 * feeler hits does it run the configured behaviour, which seeks, flees or flocks relative to the
 * player car and the enemies listed by EnemySpawnManager. Every steering helper adds its force
 * divided by mass into Acceleration, so several helpers in one step sum together. FixedUpdate then
 * adds that into Velocity, caps and flattens it, moves the body by it and clears Acceleration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyMovement : MonoBehaviour
{
    /// <summary>
    /// Caps Velocity, which is added to the position once per fixed step, so this is distance per
    /// step rather than per second. At a 0.02 s step the default 0.2 means 10 units per second.
    /// </summary>
    [SerializeField]
    private float MaxSpeed = 0.2f;
    /// <summary>
    /// Upper bound on the length of each steering force, applied before weighting and division by
    /// mass.
    /// </summary>
    [SerializeField]
    private float MaxForce = 1.0f;
    [SerializeField]
    private float ArriveSlowingRadius = 1.0f;
    /// <summary>
    /// Other enemies read this through GetSeparationRange in the SEPARATION case, so there it is
    /// each neighbour's own range that decides membership.
    /// </summary>
    [SerializeField]
    private float SeparationRange = 5.0f;
    [SerializeField]
    private float SeparationWeight = 0.6f;
    [SerializeField]
    private float AlignmentRange = 2.0f;
    [SerializeField]
    private float AlignmentWeight = 0.6f;
    [SerializeField]
    private float CohesionRange = 3.0f;
    [SerializeField]
    private float CohesionWeight = 0.8f;
    /// <summary>
    /// A multiplier on the Rigidbody velocity rather than a distance, so the feelers lengthen as
    /// the body speeds up.
    /// </summary>
    [SerializeField]
    private float ObstacleFeelerLength = 2.0f;
    /// <summary>
    /// Radians each feeler is turned to either side of the direction of motion.
    /// </summary>
    [SerializeField]
    private float ObstacleFeelerAngleRad = 0.25f;
    /// <summary>
    /// Scales how far out from the hit point the avoidance target is placed.
    /// </summary>
    [SerializeField]
    private float ObstacleAvoidStrength = 2.0f;

    /// <summary>
    /// Velocity is a per-step displacement that persists between steps. Acceleration is this step's
    /// summed steering, cleared at the end of FixedUpdate.
    /// </summary>
    private Vector3 Velocity;
    private Vector3 Acceleration;

    private Rigidbody RB;
    /// <summary>
    /// Body position with y set to zero. All steering targets are measured from this point.
    /// </summary>
    private Vector3 XZRBPos;

    private Rigidbody CarRB;
    private SphereCollider Collider;

    private int ObstacleAvoidLayer;
    /// <summary>
    /// Set when the two feelers hit surfaces with different normals, and kept until a step in which
    /// neither feeler hits. While it is set, a hit by a single feeler steers along the wall instead
    /// of straight away from it.
    /// </summary>
    private bool InCornerTrap;

    /// <summary>
    /// WANDER and any unlisted value add no force, so the body keeps its current velocity unless
    /// avoidance acts.
    /// </summary>
    [SerializeField]
    private EBEHAVIOUR Behaviour;
    [SerializeField]
    private Vector3 TargetPosition;
    [SerializeField]
    private GameObject Car;

    // Start is called before the first frame update
    void Start()
    {
        RB = GetComponent<Rigidbody>();
        // The player comes from the spawn manager singleton, which sets Instance in its Awake.
        CarRB = EnemySpawnManager.Instance.Player.GetComponent<Rigidbody>();
        Collider = GetComponent<SphereCollider>();
        // Raycast mask for avoidance: the two blocking obstacle layers plus whatever layer is named
        // "Ground".
        ObstacleAvoidLayer = (1 << (int)EObstacleLayerMask.StaticBlocking) | (1 << (int)EObstacleLayerMask.DynamicBlocking) | (1 << LayerMask.NameToLayer("Ground"));
    }

    float GetSeparationRange()
    {
        return SeparationRange;
    }

    void FixedUpdate()
    {
        // Cached for the steering helpers; they read this field, so it is set before avoidance or
        // the chosen behaviour runs.
        XZRBPos = new Vector3(RB.position.x, 0.0f, RB.position.z);

        // Avoidance takes priority. When it reports a hit it has already added a seek force, and
        // the chosen behaviour is skipped for this step.
        if (!AvoidObstacles())
        {
            PerformSetBehaviour();
        }
        
        // Example: with mass 1 and a 0.02 s step, a steering force of 0.2 adds 0.004 to Velocity.
        Velocity += Acceleration * Time.fixedDeltaTime;

        if(Velocity.magnitude > MaxSpeed) 
            Velocity = Truncate(Velocity, MaxSpeed);

        // Flattening after the cap can only shorten Velocity, so the MaxSpeed limit still holds.
        Velocity = new Vector3(Velocity.x, 0, Velocity.z);

        // Velocity is used directly as this step's displacement, with no further time scaling.
        RB.MovePosition(RB.position + Velocity);
        Acceleration = Vector3.zero;
    }

    void PerformSetBehaviour()
    {
        // The car's position and velocity are flattened to y = 0 to match XZRBPos.
        Vector3 TargetPos = new Vector3(CarRB.position.x, 0.0f, CarRB.position.z);
        Vector3 TargetVelocity = new Vector3(CarRB.velocity.x, 0.0f, CarRB.velocity.z);

        List<GameObject> AllEnemies = EnemySpawnManager.Instance.EnemiesInPlay;
        List<GameObject> RelevantEnemies = new List<GameObject>();

        switch(Behaviour)
        {
            case EBEHAVIOUR.SEEK:
                Seek(TargetPos);
                break;
            case EBEHAVIOUR.FLEE:
                Flee(TargetPos);
                break;
            case EBEHAVIOUR.ARRIVE:
                Arrive(TargetPos);
                break;
            case EBEHAVIOUR.PURSUIT:
                // The car's velocity is turned into a per-step displacement so it is in the same
                // units as Velocity and MaxSpeed.
                Pursuit(TargetPos, TargetVelocity * Time.fixedDeltaTime);
                break;
            case EBEHAVIOUR.EVADE:
                Evade(TargetPos, TargetVelocity * Time.fixedDeltaTime);
                break;
            case EBEHAVIOUR.SEPARATION:
                foreach (GameObject enemy in AllEnemies)
                {
                    if(enemy != gameObject)
                    {
                        // Distances here use full 3D positions, while the steering itself works in
                        // the XZ plane.
                        if((enemy.GetComponent<Rigidbody>().position - RB.position).magnitude <= enemy.GetComponent<EnemyMovement>().GetSeparationRange())
                        {
                            RelevantEnemies.Add(enemy);
                        }
                    }
                }
                Separation(RelevantEnemies, SeparationWeight);
                break;
            case EBEHAVIOUR.ALIGNMENT:
                foreach (GameObject enemy in AllEnemies)
                {
                    if (enemy != gameObject)
                    {
                        if ((enemy.GetComponent<Rigidbody>().position - RB.position).magnitude <= AlignmentRange)
                        {
                            RelevantEnemies.Add(enemy);
                        }
                    }
                }
                Alignment(RelevantEnemies, AlignmentWeight);
                break;
            case EBEHAVIOUR.COHESION:
                foreach (GameObject enemy in AllEnemies)
                {
                    if (enemy != gameObject)
                    {
                        if ((enemy.GetComponent<Rigidbody>().position - RB.position).magnitude <= CohesionRange)
                        {
                            RelevantEnemies.Add(enemy);
                        }
                    }
                }
                Cohesion(RelevantEnemies, CohesionWeight);
                break;
            case EBEHAVIOUR.FLOCK:
                Flock(AllEnemies);
                break;
            case EBEHAVIOUR.FOLLOW_LEADER:
                FollowLeader(AllEnemies, TargetPos);
                break;
            case EBEHAVIOUR.WANDER:

                break;
            default:
                break;
        
        }
        
    }

    /// <summary>
    /// Returns the vector unchanged when it is within the limit. Otherwise it keeps the direction
    /// and sets the length exactly to the limit.
    /// </summary>
    Vector3 Truncate(Vector3 _Vector, float _MaxMagnitude)
    {
        if (_Vector.magnitude > _MaxMagnitude)
        {
            return _Vector.normalized * _MaxMagnitude;
        }
        return _Vector;
    }

    /// <summary>
    /// Steering is the gap between full speed toward the target and the current Velocity, capped at
    /// MaxForce, weighted, then divided by mass. Example: at rest with MaxSpeed 0.2 and the target
    /// along +x, the gap (0.2, 0, 0) is under MaxForce 1, so mass 1 adds 0.2 to Acceleration. If
    /// the target is at XZRBPos, the normalized direction is zero and the force only cancels
    /// Velocity.
    /// </summary>
    void Seek(Vector3 _TargetPosition, float _Weight = 1.0f)
    {
        Vector3 DesiredVelocity = Vector3.Normalize(_TargetPosition - XZRBPos) * MaxSpeed - Velocity;
        Vector3 SteeringForce = Truncate(DesiredVelocity, MaxForce) * _Weight;
        Acceleration += SteeringForce / RB.mass; 
    }

    /// <summary>
    /// Same computation as Seek, with the direction reversed to point away from the target and no
    /// weight.
    /// </summary>
    void Flee(Vector3 _TargetPosition)
    {
        Vector3 DesiredVelocity = Vector3.Normalize(XZRBPos - _TargetPosition) * MaxSpeed - Velocity;
        Vector3 SteeringForce = Truncate(DesiredVelocity, MaxForce);
        Acceleration += SteeringForce / RB.mass;
    }

    /// <summary>
    /// Inside ArriveSlowingRadius the desired speed shrinks in step with distance. With radius 1
    /// and distance 0.5 it is half of MaxSpeed, falling to zero at the target. Outside the radius
    /// it matches Seek.
    /// </summary>
    void Arrive(Vector3 _TargetPosition)
    {
        Vector3 DesiredVelocity = _TargetPosition - XZRBPos;
        float Distance = DesiredVelocity.magnitude;
        if (Distance < ArriveSlowingRadius)
        {
            DesiredVelocity = DesiredVelocity.normalized * MaxSpeed * (Distance / ArriveSlowingRadius);
        }
        else
        {
            DesiredVelocity = DesiredVelocity.normalized * MaxSpeed;
        }

        Vector3 SteeringForce = DesiredVelocity - Velocity;
        SteeringForce = Truncate(SteeringForce, MaxForce);
        Acceleration += SteeringForce / RB.mass;
    }

    /// <summary>
    /// Direction points from the target to this body. An angle under 15 degrees between it and the
    /// target's velocity means the target is heading roughly at this body, so it is sought
    /// directly. Otherwise T is the number of steps needed to cover the current distance at
    /// MaxSpeed, and the target is projected that many steps ahead. Example: distance 2 and
    /// MaxSpeed 0.2 give T = 10, so a per-step target velocity of (0.1, 0, 0) moves the aim point 1
    /// unit along x.
    /// </summary>
    void Pursuit(Vector3 _TargetPosition, Vector3 _TargetVelocity)
    {
        Vector3 Direction = Vector3.Normalize(XZRBPos - _TargetPosition);
        Vector3 TargetVelocityNormalized = _TargetVelocity.normalized;
        float Angle = Vector3.Angle(Direction, TargetVelocityNormalized);

        if (Angle < 15.0f)
        {
            Seek(_TargetPosition);
            return;
        }

        float T = Vector3.Magnitude(_TargetPosition - XZRBPos) / MaxSpeed;

        Vector3 PredictedTargetPos = _TargetPosition + _TargetVelocity * T;

        Seek(PredictedTargetPos);
    }

    /// <summary>
    /// Predicts the target the same way as Pursuit, but without the heading check, then flees from
    /// the predicted point.
    /// </summary>
    void Evade(Vector3 _TargetPosition, Vector3 _TargetVelocity)
    {
        float T = Vector3.Magnitude(_TargetPosition - XZRBPos) / MaxSpeed;

        Vector3 PredictedTargetPos = _TargetPosition + _TargetVelocity * T;

        Flee(PredictedTargetPos);
    }

    /// <summary>
    /// Each neighbour adds a unit vector pointing away from it divided by its distance. A neighbour
    /// 2 units off adds length 0.5 and one 4 units off adds 0.25, so closer ones dominate. The
    /// averaged sum is normalized and scaled to MaxSpeed as the desired velocity. With an empty
    /// list Force stays zero, so the steering is the negative of Velocity and the body is slowed.
    /// </summary>
    void Separation(List<GameObject> _Neighbours, float _Weight)
    {
        Vector3 Force = new Vector3(0.0f, 0.0f, 0.0f);
        foreach (GameObject neighbour in _Neighbours)
        {
            Vector3 TargetPos = neighbour.GetComponent<Rigidbody>().position;
            Vector3 NeighbourPos = new Vector3(TargetPos.x, 0.0f, TargetPos.z);

            Vector3 Diff = XZRBPos - NeighbourPos;
            float Dist = Diff.magnitude;

            Diff.Normalize();
            Diff = Diff / Dist;

            Force += Diff;
        }

        if(_Neighbours.Count > 0)
        {
            Force /= _Neighbours.Count;
        }

        Force.Normalize();
        Force *= MaxSpeed;
        
        Vector3 SteeringForce = Force - Velocity;
        SteeringForce = Truncate(SteeringForce, MaxForce) * _Weight;
        Acceleration += SteeringForce / RB.mass;
    }

    /// <summary>
    /// The desired velocity is the average horizontal Rigidbody velocity of the neighbours,
    /// rescaled to MaxSpeed. The loop's local Velocity hides the field only inside the loop. The
    /// steering line after the loop uses this enemy's own Velocity field.
    /// </summary>
    void Alignment(List<GameObject> _Neighbours, float _Weight)
    {
        Vector3 Force = new Vector3(0.0f, 0.0f, 0.0f);
        foreach (GameObject neighbour in _Neighbours)
        {
            Vector3 Velocity = neighbour.GetComponent<Rigidbody>().velocity;
            Force += new Vector3(Velocity.x, 0.0f, Velocity.z);       
        }

        if (_Neighbours.Count > 0)
        {
            Force /= _Neighbours.Count;
        }

        Force.Normalize();
        Force *= MaxSpeed;
        
        Vector3 SteeringForce = Force - Velocity;
        SteeringForce = Truncate(SteeringForce, MaxForce) * _Weight;
        Acceleration += SteeringForce / RB.mass;
    }

    /// <summary>
    /// Seeks the average horizontal position of the neighbours, scaled by the given weight. With no
    /// neighbours it adds nothing.
    /// </summary>
    void Cohesion(List<GameObject> _Neighbours, float _Weight)
    {
        Vector3 Force = new Vector3(0.0f, 0.0f, 0.0f);
        foreach (GameObject neighbour in _Neighbours)
        {
            Vector3 TargetPos = neighbour.GetComponent<Rigidbody>().position;
            Force += new Vector3(TargetPos.x, 0.0f, TargetPos.z);
        }
        if (_Neighbours.Count > 0)
        {
            Force /= _Neighbours.Count;
            Seek(Force, _Weight);
        }
    }


    /// <summary>
    /// One pass over all agents fills three neighbour lists using this enemy's own ranges and 3D
    /// distance. All three forces then add into Acceleration in the same step.
    /// </summary>
    void Flock(List<GameObject> _FlockingAgents)
    {
        List<GameObject> AlignmentAux = new List<GameObject>();
        List<GameObject> CohesionAux = new List<GameObject>();
        List<GameObject> SeparationAux = new List<GameObject>();
        foreach (GameObject agent in _FlockingAgents)
        {
            if(agent != gameObject)
            {
                float Distance = (agent.GetComponent<Rigidbody>().position - RB.position).magnitude;
                if(Distance <= AlignmentRange)
                {
                    AlignmentAux.Add(agent);
                }
                if(Distance <= CohesionRange)
                {
                    CohesionAux.Add(agent);
                }
                if(Distance <= SeparationRange)
                {
                    SeparationAux.Add(agent);
                }
            }
        }

        Alignment(AlignmentAux, AlignmentWeight);
        Cohesion(CohesionAux, CohesionWeight);
        Separation(SeparationAux, SeparationWeight);
    }

    /// <summary>
    /// Seeks the target at full weight, with separation from nearby enemies pushing on top of that.
    /// </summary>
    void FollowLeader(List<GameObject> _FollowAgents, Vector3 _TargetPosition)
    {
        Seek(_TargetPosition);
        List<GameObject> Neighbours = new List<GameObject>();
        foreach (GameObject agent in _FollowAgents)
        {
            if (agent != gameObject)
            {
                float Distance = (agent.GetComponent<Rigidbody>().position - RB.position).magnitude;
                if (Distance <= SeparationRange)
                {
                    Neighbours.Add(agent);
                }
            }
        }
        Separation(Neighbours, SeparationWeight);
    }

    /// <summary>
    /// Casts two feelers from the body and, if either hits, seeks a point off the obstacle. Returns
    /// true whenever a seek force was added. Returns false and clears InCornerTrap when neither
    /// feeler hits.
    /// </summary>
    bool AvoidObstacles()
    {
        Vector3 out_CollisionPoint;
        out_CollisionPoint = new Vector3();

        Vector3 Ahead1 = RB.velocity.normalized;
        // A horizontal direction at right angles to the motion. One feeler turns toward it and the
        // other, through the negative angle, turns away from it.
        Vector3 Perpendicular = Vector3.Cross(Ahead1, Vector3.up);

        // A maxMagnitudeDelta of 0 keeps each feeler's length equal to the scaled velocity, so the
        // ray length grows with speed.
        Vector3 Ahead2 = Vector3.RotateTowards(RB.velocity * ObstacleFeelerLength, Perpendicular, ObstacleFeelerAngleRad, 0.0f);
        Vector3 Ahead3 = Vector3.RotateTowards(RB.velocity * ObstacleFeelerLength, Perpendicular, -ObstacleFeelerAngleRad, 0.0f);

        Vector3 FeelerOrigin = RB.transform.position;

        RaycastHit C1;
        bool Collision1 = Physics.Raycast(FeelerOrigin, Ahead2.normalized, out C1, Ahead2.magnitude, ObstacleAvoidLayer);

        RaycastHit C2;
        bool Collision2 = Physics.Raycast(FeelerOrigin, Ahead3.normalized, out C2, Ahead3.magnitude, ObstacleAvoidLayer);

        if (Collision1 && Collision2)
        {
            // Equal normals mean both rays struck the same flat face.
            if(C1.normal == C2.normal)
            {
                Vector3 OffsetPos;
                float HitDistance1 = (C1.point - FeelerOrigin).magnitude;
                float HitDistance2 = (C2.point - FeelerOrigin).magnitude;
                float Length;
                // The feeler that hit farther away is used. Its tip passes the surface by
                // OffsetPos, and the target is pushed out along the normal by that overshoot times
                // ObstacleAvoidStrength. Example: a 4-unit feeler hitting at 3 overshoots by 1, so
                // with strength 2 the target lies 2 units out from the hit point.
                if (HitDistance1 < HitDistance2)
                {
                    OffsetPos = FeelerOrigin + Ahead3 - C2.point;
                    Length = OffsetPos.magnitude;
                    out_CollisionPoint = C2.point + C2.normal * (Length * ObstacleAvoidStrength);
                    // Targets are flattened to y = 0 because Seek measures from XZRBPos.
                    Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                    Seek(FinalTarget);
                    return true;
                }
                else
                {
                    OffsetPos = FeelerOrigin + Ahead2 - C1.point;
                    Length = OffsetPos.magnitude;
                    out_CollisionPoint = C1.point + C1.normal * (Length * ObstacleAvoidStrength);
                    Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                    Seek(FinalTarget);
                    return true;
                }
            }
            else
            {
                // Different normals mean the feelers struck two faces, as in a corner.
                InCornerTrap = true;
                
                float HitDistance1 = (C1.point - FeelerOrigin).magnitude;
                float HitDistance2 = (C2.point - FeelerOrigin).magnitude;

                // The farther hit is used, and here the push length is the hit distance itself
                // rather than the overshoot. A hit 3 units away with strength 2 puts the target 6
                // units out along that normal.
                if (HitDistance1 >= HitDistance2)
                {
                    float Length;
                    Length = (C1.point - FeelerOrigin).magnitude;
                    out_CollisionPoint = C1.point + C1.normal * (Length * ObstacleAvoidStrength); 
                    Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                    Seek(FinalTarget);
                    return true;
                }
                else
                {
                    float Length;
                    Length = (C2.point - FeelerOrigin).magnitude;
                    out_CollisionPoint = C2.point + C2.normal * (Length * ObstacleAvoidStrength);
                    Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                    Seek(FinalTarget);
                    return true;
                }
            }
        }
        else if(Collision1)
        {
            // Crossing the normal with down gives a direction lying along the struck surface, so
            // the body slides along the wall instead of being pushed straight back.
            if (InCornerTrap)
            {
                Vector3 OffsetPos;
                Vector3 Normal = Vector3.Cross(C1.normal, Vector3.down);
                OffsetPos = (FeelerOrigin + Ahead2) - C1.point;
                out_CollisionPoint = C1.point + Normal * (OffsetPos.magnitude * ObstacleAvoidStrength);
                Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                Seek(FinalTarget);
                return true;
            }
            else
            {
                Vector3 OffsetPos = (FeelerOrigin + Ahead2) - C1.point;
                out_CollisionPoint = C1.point + C1.normal * (OffsetPos.magnitude * ObstacleAvoidStrength);
                Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                Seek(FinalTarget);
                return true;

            }
        }
        else if(Collision2)
        {
            if (InCornerTrap)
            {
                Vector3 OffsetPos;

                // Crossing with up rather than down gives the opposite tangent to the first
                // feeler's case.
                Vector3 Normal = Vector3.Cross(C2.normal, Vector3.up);
                OffsetPos = (FeelerOrigin + Ahead3) - C2.point;
                out_CollisionPoint = C2.point + Normal * (OffsetPos.magnitude * ObstacleAvoidStrength);
                Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                Seek(FinalTarget);
                return true;
            }
            else
            {
                Vector3 OffsetPos = (FeelerOrigin + Ahead3) - C2.point;
                out_CollisionPoint = C2.point + C2.normal * (OffsetPos.magnitude * ObstacleAvoidStrength);
                Vector3 FinalTarget = new Vector3(out_CollisionPoint.x, 0.0f, out_CollisionPoint.z);
                Seek(FinalTarget);
                return true;
            }
        }

        InCornerTrap = false;
        return false;
    }
}
