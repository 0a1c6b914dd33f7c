using UnityEngine;

/// <summary>
/// An entity's state; HealthOverride watches its health.
/// </summary>
public class ABC_StateManager : MonoBehaviour {

    public float healthABC;
}
