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
		if (Time.deltaTime == 0f)
		{
			return 0f;
		}
		float num = Quaternion.Angle(rollingGameObject.rotation, previousOrientation) / Time.deltaTime;
		float num2 = Vector3.Distance(rollingGameObject.position, previousPosition) / Time.deltaTime;
		Vector3 vector = rollingGameObject.rotation * Vector3.up;
		Vector3 vector2 = previousOrientation * Vector3.up;
		Vector3 p = Vector3.Cross(vector2.normalized, vector.normalized);
		return num2 * num * Mathf.Sign(p.z);
	}

	public float GetRollPercent()
	{
		float pseudoCentrifugalStrength = GetPseudoCentrifugalStrength();
		float num = 360f;
		float num2 = 2f;
		float f = num / 2f * (num2 / 2f);
		return Mathf.Clamp(rollSensitivity * pseudoCentrifugalStrength / f, -1f, 1f);
	}

	private void ApplyRoll()
	{
		float rollPercent = GetRollPercent();
		float num = rollPercent - previousRollPercent;
		float num2 = num * Time.deltaTime * 10f;

		num2 = num <= 0 ? Mathf.Max(num2, num) : Mathf.Min(num2, num);
		

		rollPercent = previousRollPercent + num2;
		previousOrientation = rollingGameObject.rotation;
		previousPosition = rollingGameObject.position;
		Vector3 eulerAngles = base.transform.localRotation.eulerAngles;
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
