/*
 * Resets this object's world rotation to its Start value on every physics step, locking its
 * orientation.
 */
using UnityEngine;
public class ABC_FreezeRotation : MonoBehaviour {

    Transform meTransform;
    Quaternion startRotation;


    void Start() {
        meTransform = transform;
        startRotation = meTransform.rotation;
    }

    void FixedUpdate() {
        meTransform.rotation = startRotation;
    }
}
