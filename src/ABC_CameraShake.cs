/*
 * Shakes the camera's position and field of view with Perlin noise for a set time, the strength
 * easing from full to zero. A shake starts through ActivateCameraShake or the shake flag.
 * LateUpdate then moves the camera by each frame's change in offset, and ResetCam removes whatever
 * offset remains.
 */
using UnityEngine;

public class ABC_CameraShake : MonoBehaviour {

	public float			shakeDuration = 2;
	public Vector3			shakeAmount = new Vector3(1, 1, 0);
	public float			shakeSpeed = 2;

	AnimationCurve			Curve = AnimationCurve.EaseInOut(0, 1, 1, 0);

	bool					DeltaMovement = true;

	public bool				shake;


	Transform				meTransform;
	Camera					meCamera;


	bool					isShaking;
	float					shakeTimeLeft;

	Vector3 				lastPos;
	Vector3 				nextPos;
	float					lastFoV;
	float					nextFoV;


	void Shake(float Duration, float Amount, float Speed) {

		if(isShaking)
			return;

		ResetCam();

		// Both axes take one Amount and z, which scales field of view, becomes 0, so these shakes
		// never change field of view.
		shakeAmount = new Vector3(Amount, Amount, 0);
		shakeSpeed = Speed;
		shakeDuration = Duration;
		shakeTimeLeft = Duration;
		isShaking = true;
	}

	void ResetCam() {

		// Undoes the offset applied last frame, putting the camera back at its base pose.
		meTransform.Translate(DeltaMovement ? -lastPos : Vector3.zero, Space.World);
		meCamera.fieldOfView -= lastFoV;
		lastPos = nextPos = Vector3.zero;
		lastFoV = nextFoV = 0;
	}

	public void ActivateCameraShake() {

		if(!this.isActiveAndEnabled)
			return;

		if(isShaking)
			return;

		Shake(shakeDuration, shakeAmount.x, shakeSpeed);
	}

	public void ActivateCameraShake (float Duration, float Amount, float Speed) {
		if (!this.isActiveAndEnabled)
			return;

		if (isShaking)
			return;

		Shake(Duration, Amount, Speed);
	}

	void Awake() {
		meTransform = transform;
		meCamera = GetComponent<Camera>();
	}

	void Update() {

		if(shake) {
			ActivateCameraShake();
			// Cleared so the flag starts only one shake.
			shake = false;
		}
	}

	void LateUpdate() {

		// A started shake runs for shakeDuration seconds, its strength easing out along Curve.
		if(shakeTimeLeft > 0) {

			shakeTimeLeft -= Time.deltaTime;

			if(shakeTimeLeft > 0) {

				// Noise minus 0.5 gives a signed offset. The curve input runs 0 to 1 over the
				// shake, so the weight falls from 1 to 0; for example, with 2 s duration and 0.5 s
				// left, Evaluate(0.75).
				nextPos =	(Mathf.PerlinNoise(shakeTimeLeft * shakeSpeed, shakeTimeLeft * shakeSpeed * 2) - 0.5f) * shakeAmount.x * transform.right * Curve.Evaluate(1 - (shakeTimeLeft/shakeDuration)) +
							(Mathf.PerlinNoise(shakeTimeLeft * shakeSpeed * 2, shakeTimeLeft * shakeSpeed) - 0.5f) * shakeAmount.y * transform.up * Curve.Evaluate(1 - (shakeTimeLeft/shakeDuration));
				nextFoV = (Mathf.PerlinNoise(shakeTimeLeft * shakeSpeed * 2, shakeTimeLeft * shakeSpeed * 2) - 0.5f) * shakeAmount.z * Curve.Evaluate(1 - (shakeTimeLeft/shakeDuration));

				meCamera.fieldOfView += nextFoV - lastFoV;
				// Moving by the change in offset keeps only one frame's offset applied.
				meCamera.transform.Translate(DeltaMovement ? nextPos - lastPos : nextPos, Space.World);

				lastPos = nextPos;
				lastFoV = nextFoV;
			} else {

				ResetCam();

				isShaking = false;
			}
		}
	}
}
