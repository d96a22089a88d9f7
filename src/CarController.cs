/*
 * Drives a Rigidbody car on each physics step. It adds engine force within speed limits, damps
 * sideways velocity by driftFactor, turns in proportion to speed, then retunes the drift values.
 * SetInputVector supplies the inputs, and StartDrift and StopDrift switch drift mode and the
 * field-of-view target. Boost spends charges that IncreaseBoostMeter earns from weapon kills or
 * screeching enemy hits.
 */
using Cinemachine;
using UnityEngine;

public class CarController : MonoBehaviour
{
	[Header("Car Settings")]
	public float driftFactor = 0.95f;
	public float accelerationFactor;
	public float turnFactor;
	public float maxSpeed = 20;
	public float boostPower = 20;
	public float slowDownOnEnemyHitAmount = 20.0f;
	public int boostCharges = 0;
	public int boostChargesMax = 1;
	public float boostMeter = 0.0f;
	public float boostMeterLimit = 20.0f;
	private float isBoostingTimer = 1.0f;
  private float driftTarget = 40.0f;
  private float accelerationInput = 0;
	private float steeringInput = 0;
	private float velocityVsForward = 0;
	private bool startedDrift = false;
	private bool isBoosting = false;
	private float rotationAngle = 0;
	private Vector3 engineForceVector;
	private Rigidbody rb;
	private bool isMoving = false;
	public PlayerInput pi;

	[Header("PostProcessing")]
	public PostProcessingControl postProcessingControl;
    public   CinemachineVirtualCamera VirtualCamera;
    public void Awake()
	{
		rb = GetComponent<Rigidbody>();
		pi = GetComponent<PlayerInput>();

		// Subscribed in Awake and removed in OnDestroy, so a destroyed car stops receiving kill
		// events.
		GameManager.OnWeaponKill += IncreaseBoostMeter;

	}

	private void OnDestroy()
	{
		GameManager.OnWeaponKill -= IncreaseBoostMeter;
	}

	void Start()
	{

	}


  private void FixedUpdate()
	{
		// The order matters: force is added first, then the sideways part is trimmed, then the car
		// rotates. Drift then sets the factors used on the next step.
		ApplyEngineForce();

		KillOrthogonalVelocity();

		ApplySteeringForce();

		Drift();

		if (isBoosting)
		{
			// Inside FixedUpdate, deltaTime equals the fixed step, so a boost lasts about one
			// second; while it runs, enemy hits do not slow the car.
			isBoostingTimer -= Time.deltaTime;
		}

		if (isBoostingTimer <= 0) 
		{
			isBoosting = false;
			isBoostingTimer = 1;
		}

		GameManager.Instance.SpeedChangeEvent(rb.velocity.magnitude * 3);
	}

	public bool GetIsMoving()
	{
		return isMoving;
	}

	public void ApplyEngineForce()
	{
		velocityVsForward = Vector3.Dot(transform.forward, rb.velocity);

		if (accelerationInput == 0)
		{
			isMoving = false;
		}
		else
		{
			isMoving = true;
		}

		// Three guards apply. There is no forward push above maxSpeed forward, no reverse push
		// past half maxSpeed backwards, and no forward push when total speed exceeds maxSpeed.
		// With maxSpeed 20, reverse force stops at 10 units/s.
		if (velocityVsForward > maxSpeed && accelerationInput > 0)
		{
			return;
		}

		if (velocityVsForward < -maxSpeed * 0.5f && accelerationInput < 0)
		{
			return;
		}

		if (rb.velocity.sqrMagnitude > maxSpeed * maxSpeed && accelerationInput > 0)
		{
			return;
		}

		engineForceVector = transform.forward * accelerationInput * accelerationFactor;
		rb.AddForce(engineForceVector, ForceMode.Force);
	}

	public void ApplySteeringForce()
	{

		if (accelerationInput == 0)
		{
			// With no throttle, drag eases toward 3 so the car coasts to a stop. Any throttle
			// clears drag at once.
			rb.drag = Mathf.Lerp(rb.drag, 3.0f, Time.fixedDeltaTime * 3);
		}
		else
		{
			rb.drag = 0;
		}

		// Turning scales with speed up to 8 units/s. A car at rest cannot rotate, and one at 4
		// units/s turns at half rate.
		float speedFactor = rb.velocity.magnitude / 8;
		speedFactor = Mathf.Clamp01(speedFactor);

		rotationAngle += steeringInput * turnFactor * speedFactor;	

		Quaternion targetRotation = Quaternion.Euler(0, rotationAngle, 0);

		rb.MoveRotation(targetRotation);
	}
	
	public void KillOrthogonalVelocity()
	{

		Vector3 forwardVelocity = transform.forward * Vector3.Dot(rb.velocity, transform.forward);
		Vector3 rightVelocity = transform.right * Vector3.Dot(rb.velocity, transform.right);

		// Keeps forward velocity and multiplies the sideways part by driftFactor on each step. A
		// value of 0.7 leaves little slide, and 0.99 keeps almost all of it.
		rb.velocity = forwardVelocity + rightVelocity * driftFactor;
	}

	private float GetLateralVelocity()
	{
		return Vector3.Dot(rb.velocity, transform.right);
	}

	public bool IsTireScreeching(out float lateralVelocity, out bool isBraking)
	{
		lateralVelocity = GetLateralVelocity();
		isBraking = false;

		// Braking means reverse input while still moving forward. Without braking, a sideways
		// speed above 16 counts as screeching.
		if (accelerationInput < 0 && velocityVsForward > 0)
		{
			isBraking = true;
			return true;
		}

		if (Mathf.Abs(GetLateralVelocity()) > 16)
		{
			return true;
		}

		return false;
	}

	public void CheckForRamp()
	{
		if (Physics.Raycast(transform.position + new Vector3(0, 0, 1), -transform.up, out RaycastHit rampHit, 1f, LayerMask.GetMask("Ground")))
		{
			Vector3 velocity = rb.velocity;
			Vector3 hitNormal = rampHit.normal;
			float rampAngle = Mathf.Acos(Vector3.Dot(velocity, hitNormal) / velocity.magnitude * hitNormal.magnitude) - 90;


			engineForceVector = transform.forward * accelerationInput * accelerationFactor;
		}
		else
		{
			engineForceVector = transform.forward * accelerationInput * accelerationFactor;
		}
	}

	public void Boost()
	{
        if (boostCharges > 0)
        {
            isBoosting = true;
            rb.AddForce(transform.forward * boostPower, ForceMode.Impulse);
            boostCharges -= 1;
			GameManager.Instance.BoostEvent(boostCharges);

			AudioManager.Instance.Play("Woosh");
			CameraManager.Instance.Rumble();

            postProcessingControl.ChromaticBoost(3.0f);
        }
    }

	public void DoIntroBigDriveIn(float _force)
	{
		rb.AddForce(transform.forward * _force, ForceMode.Force);
	}

	public float GetVelocityMagnitude()
	{
		return rb.velocity.magnitude;
	}

	public void Drift()
	{
		if (startedDrift)
		{
			// While drifting, engine force drops by 0.05 per step down to zero, so 50 runs out
			// after 1000 steps. Leaving drift restores 50 at once.
			accelerationFactor -= 0.05f;
			if (accelerationFactor <= 0)
			{
				accelerationFactor = 0;
			}

			driftFactor = 0.99f;

            
        }
		else
		{
			accelerationFactor = 50f;
			driftFactor = Mathf.Lerp(driftFactor, 0.7f, Time.deltaTime);
		}
	}

	private void Update()
	{
        // The field of view moves 5% of the gap toward 40, or toward 50 while drifting, on each
        // frame.
        VirtualCamera.m_Lens.FieldOfView = Mathf.Lerp(VirtualCamera.m_Lens.FieldOfView, driftTarget, 0.05f);
    }

    public void StartDrift()
	{
		startedDrift = true;
		driftTarget = 50f;
    }

	public void StopDrift()
	{
		driftTarget = 40.0f;

		startedDrift = false;
	}

	public void SetInputVector(Vector2 _input)
	{
		steeringInput = _input.x;
		accelerationInput = _input.y;
	}

	public void HandleEnemyHit()
	{
		// A hit while screeching or braking fills the boost meter and adds fuel. Otherwise, unless
		// boosting, the hit costs speed.
		if (IsTireScreeching(out float lateralVelocity, out bool isBraking))
		{
			IncreaseBoostMeter();
			PlayerManager.Instance.AddFuelPercentage();
			GameManager.Instance.UpdateAllStats();
		}
		else if (!isBoosting)
		{
			DecreaseAcceleration();
		}
	}

	public void DecreaseAcceleration()
	{
		// Removes a fixed amount of speed but keeps the direction. For example, 25 units/s minus
		// 20 leaves 5, and any speed at or under 20 becomes zero.
		rb.velocity = rb.velocity.normalized * Mathf.Max(0f, rb.velocity.magnitude - slowDownOnEnemyHitAmount);
	}

	public void IncreaseBoostMeter()
	{
        // Each call adds 0.5, so a limit of 20 takes 40 calls to fill. A full meter resets even
        // when charges are already at the maximum.
        boostMeter += 0.5f;

        if (boostMeter >= boostMeterLimit)
        {
            if (boostCharges < boostChargesMax)
            {
                boostCharges += 1;
                GameManager.Instance.GainBoostEvent(boostCharges);
            }

            boostMeter = 0;
        }
    }

    public float GetSteeringInput()
    {
        return steeringInput;
    }
}
