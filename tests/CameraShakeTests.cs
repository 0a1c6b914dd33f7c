using UnityEngine;
using Xunit;

public class CameraShakeTests {

    static ABC_CameraShake StartCamera() {
        Game.Start();
        return Game.Find<ABC_CameraShake>("MainCamera");
    }

    /// <summary>
    /// Runs the given seconds and tells whether the camera left its start, only along right and up.
    /// </summary>
    static bool Shook(Transform camera, Vector3 start, float seconds) {
        bool moved = false;
        // Stops a tenth of a millisecond early, so that float drift in the summed Time.time cannot
        // add one more frame past the wanted span.
        for (float end = Time.time + seconds; Time.time < end - 1e-4f;) {
            PlayerLoop.RunFrame();
            Vector3 offset = camera.position - start, forward = camera.rotation * new Vector3(0f, 0f, 1f);
            moved |= offset != Vector3.zero;
            // The dot product of offset and forward must be zero to five decimal places; any drift
            // along the view axis fails the test at once.
            Assert.Equal(0f, offset.x * forward.x + offset.y * forward.y + offset.z * forward.z, 5);
        }
        return moved;
    }

    [Fact]
    public void ShakeToggleShakesForShakeDurationThenReturnsExactly() {
        ABC_CameraShake shake = StartCamera();
        Transform camera = shake.transform;
        Vector3 start = camera.position;
        // Before any shake is asked for, a full second of frames must leave the camera exactly
        // where it was.
        Assert.False(Shook(camera, start, 1f));

        // Two rounds prove that a finished shake can be started again and that each one returns
        // the camera to the same exact point.
        for (int round = 0; round < 2; round++) {
            shake.shake = true;
            Assert.True(Shook(camera, start, 1.9f));
            // By 1.9 seconds the shake must have run its course and cleared the flag by itself.
            Assert.False(shake.shake);
            PlayerLoop.RunFor(0.2f);
            Assert.Equal(start, camera.position);
            // Once the shake is over, the field of view must be back at the camera's default of
            // 60.
            Assert.Equal(60f, camera.GetComponent<Camera>().fieldOfView);
        }
    }

    [Fact]
    public void ShakeWithValuesUsesThem() {
        ABC_CameraShake shake = StartCamera();
        Vector3 start = shake.transform.position;
        shake.ActivateCameraShake(0.5f, 4f, 3f);
        Assert.Equal(0.5f, shake.shakeDuration);
        Assert.Equal(new Vector3(4f, 4f, 0f), shake.shakeAmount);
        Assert.True(Shook(shake.transform, start, 0.45f));
        PlayerLoop.RunFor(0.1f);
        Assert.Equal(start, shake.transform.position);
    }

    [Fact]
    public void TurnedCameraShakesAlongItsOwnRightAndUpAndFadesOut() {
        ABC_CameraShake shake = StartCamera();
        Transform camera = shake.transform;
        // A yaw of 90 degrees turns forward onto the world x axis, so Shook forbids any x movement
        // and the loop below measures only y and z.
        camera.rotation = Quaternion.Euler(0f, 90f, 0f);
        Vector3 start = camera.position;
        shake.ActivateCameraShake(2f, 10f, 20f);
        Assert.True(Shook(camera, start, 1.8f));
        float largest = 0f;
        // These ten frames fall near the end of the 2 second shake, and no offset in them may
        // exceed 0.2, although the amount passed in was 10.
        for (int frame = 0; frame < 10; frame++) {
            PlayerLoop.RunFrame();
            Vector3 offset = camera.position - start;
            largest = System.Math.Max(largest, System.Math.Max(System.Math.Abs(offset.y), System.Math.Abs(offset.z)));
        }
        Assert.InRange(largest, 0f, 0.2f);
    }

    [Fact]
    public void CallsWhileShakingOrDisabledDoNothing() {
        ABC_CameraShake shake = StartCamera();
        shake.ActivateCameraShake(1f, 1f, 1f);
        PlayerLoop.RunFor(0.5f);
        // Both calls come while the first shake is still running, so duration and speed must stay
        // at 1.
        shake.ActivateCameraShake(5f, 10f, 10f);
        shake.ActivateCameraShake();
        Assert.Equal(1f, shake.shakeDuration);
        Assert.Equal(1f, shake.shakeSpeed);

        PlayerLoop.RunFor(1f);
        Vector3 start = shake.transform.position;
        // While the component is disabled, both kinds of call are ignored, so re-enabling it must
        // not start a shake.
        shake.enabled = false;
        shake.ActivateCameraShake();
        shake.ActivateCameraShake(1f, 1f, 1f);
        shake.enabled = true;
        Assert.False(Shook(shake.transform, start, 1f));
    }

    [Fact]
    public void FreezeRotationRestoresStartRotationEachPhysicsStep() {
        Game.Start();
        Transform board = Game.Find("Board").transform;
        Quaternion start = board.rotation;
        board.rotation = Quaternion.Euler(10f, 20f, 30f);
        Assert.True(board.rotation != start);
        // A single fixed physics step is enough to put the board back to its start rotation.
        PlayerLoop.RunFor(Time.fixedDeltaTime);
        Assert.True(board.rotation == start);
    }
}
