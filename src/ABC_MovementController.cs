using UnityEngine;

/// <summary>
/// Moves an entity for one player; the game's scripts read which player it belongs to.
/// </summary>
public class ABC_MovementController : MonoBehaviour {

    public TiltFive.PlayerIndex playerNumber;
}
