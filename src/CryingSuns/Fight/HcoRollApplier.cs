/*
 * Each frame, tilts this object's local Y angle so it banks like a craft turning, based on how a
 * tracked transform moved since the last frame. GetPseudoCentrifugalStrength multiplies the
 * tracked object's linear and angular speed and signs the result by turn direction. GetRollPercent
 * scales that to the range -1..1, and ApplyRoll eases toward it and then stores the current pose
 * for the next frame's comparison.
 */
namespace CryingSuns.Fight
{
using UnityEngine;

public class HcoRollApplier : MonoBehaviour
{
	private const float CENTRIFUGAL_STRENGTH_FOR_MAX_ROLL = 300f;

	[SerializeField]
	private Transform rollingGameObject;

	[SerializeField]
	private float rollSensitivity = 1f;

	private Quaternion previousOrientation;

	private Vector3 previousPosition;

	private float previousRollPercent;

	public float GetPseudoCentrifugalStrength()
	{
		// A zero frame time, as when paused, would otherwise divide by zero.
		if (Time.deltaTime == 0f)
		{
			return 0f;
		}
		float angularSpeed = Quaternion.Angle(rollingGameObject.rotation, previousOrientation) / Time.deltaTime;
		float linearSpeed = Vector3.Distance(rollingGameObject.position, previousPosition) / Time.deltaTime;
		Vector3 currentUp = rollingGameObject.rotation * Vector3.up;
		Vector3 previousUp = previousOrientation * Vector3.up;
		// The z sign of the cross product between the old and new up vectors gives the turn
		// direction, so turns one way bank one way and turns the other way bank the other.
		Vector3 turnAxis = Vector3.Cross(previousUp.normalized, currentUp.normalized);
		return linearSpeed * angularSpeed * Mathf.Sign(turnAxis.z);
	}

	public float GetRollPercent()
	{
		float pseudoCentrifugalStrength = GetPseudoCentrifugalStrength();
		float referenceAngularSpeed = 360f;
		float referenceLinearSpeed = 2f;
		// This is 180 × 1 = 180, so with sensitivity 1 a strength of 90 gives a roll of 0.5, and
		// anything at 180 or above is clamped to full roll.
		float strengthForFullRoll = referenceAngularSpeed / 2f * (referenceLinearSpeed / 2f);
		return Mathf.Clamp(rollSensitivity * pseudoCentrifugalStrength / strengthForFullRoll, -1f, 1f);
	}

	private void ApplyRoll()
	{
		float rollPercent = GetRollPercent();
		float rollDelta = rollPercent - previousRollPercent;
		// The roll moves 10 × deltaTime of the remaining gap each frame. For example, a gap of 0.4
		// at deltaTime 0.02 moves by 0.08. The clamp below stops it from overshooting the target
		// when deltaTime is above 0.1.
		float rollStep = rollDelta * Time.deltaTime * 10f;

		rollStep = rollDelta <= 0 ? Mathf.Max(rollStep, rollDelta) : Mathf.Min(rollStep, rollDelta);
		

		rollPercent = previousRollPercent + rollStep;
		// The pose is stored only after the roll is computed, so the next frame measures movement
		// over exactly one frame.
		previousOrientation = rollingGameObject.rotation;
		previousPosition = rollingGameObject.position;
		Vector3 eulerAngles = base.transform.localRotation.eulerAngles;
		// A roll of ±1 maps to ±90 degrees around the local Y axis; the other Euler angles are
		// kept.
		eulerAngles.y = rollPercent * 90f;
		base.transform.localRotation = Quaternion.Euler(eulerAngles);
		previousRollPercent = rollPercent;
	}

	private void Update()
	{
		ApplyRoll();
	}
}
}
