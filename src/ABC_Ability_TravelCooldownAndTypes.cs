/*
 * Sets up a launched ability object: its colliders are switched off and then back on, either at
 * once, after a set time, or on a key press. Its travel component gets the ability's settings and
 * a target chosen by travel type, and its projectile component is attached and filled in. It also
 * runs the recast cooldown and finds live objects in the ability pool. Shared fields on the
 * ability instance link these steps, such as target, tagTargets, abilityPool,
 * preActivatedProjectiles and the cooldown fields. Also declares the settings class for an extra
 * starting position and the enums used across the class.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TiltFive;
using UnityEngine;

public partial class ABC_Ability
{
    private IEnumerator ActivateAbilityColliders(GameObject AbilityObj)
    {
        if (!addAbilityCollider)
        {
            yield break;
        }

        // Colliders always start off, so the object cannot collide until one of the enable paths
        // below runs.
        ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(AbilityObj, false, 0));

        if (!colliderTimeDelay && !colliderKeyPressDelay)
        {
            ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(AbilityObj, true, 0));
            yield break;
        }

        // The timed enable is kept in a variable so that a key press can stop it and take its
        // place.
        IEnumerator toggleCollidersCoroutine = null;
        if (colliderTimeDelay)
        {
            toggleCollidersCoroutine = ToggleObjectColliders(AbilityObj, true, colliderDelayTime, true);
            ABC_Utilities.mbSurrogate.StartCoroutine(toggleCollidersCoroutine);
        }

        if (colliderKeyPressDelay)
        {
            // The short wait means the press that launched the ability is not read at once as the
            // collider trigger.
            yield return new WaitForSeconds(0.3f);
            Collider abilityCollider = AbilityObj.GetComponent<Collider>();
            // Checks once per frame until the collider is on, whether the timed coroutine or a key
            // press turned it on. Only the first Collider on the object is checked.
            while(!abilityCollider.enabled)
            {
                yield return null;
                if (ButtonPressed(AbilityButtonPressState.ColliderDelayTrigger, AbillityButtonPressType.Press, PlayerIndex.One))
                {
                    if (toggleCollidersCoroutine != null)
                    {
                        // Stops the timed enable so only the key-press path enables the colliders,
                        // 0.1 seconds after the press.
                        ABC_Utilities.mbSurrogate.StopCoroutine(toggleCollidersCoroutine);
                    }
                    ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(AbilityObj, true, 0.1f, true));
                }
            }
        }
    }

    private void ActivateTravelScript(GameObject AbilityObj, ABC_IEntity Originator, GameObject StartingPositionObject, Vector3 StartingPositionOffset, float StartingPositionForwardOffset, float StartingPositionRightOffset)
    {
        // Without an ABC_ProjectileTravel component nothing is set up, and that includes the
        // custom travel script case further down.
        ABC_ProjectileTravel projectileTravel = AbilityObj.GetComponent<ABC_ProjectileTravel>();
        if (projectileTravel == null) { return; }
        projectileTravel.travelType = travelType;
        projectileTravel.travelSpeed = travelSpeed;
        projectileTravel.travelPhysics = travelPhysics.ToString();
        projectileTravel.applyTravelDuration = applyTravelDuration;
        projectileTravel.travelDurationOriginatorTagsRequired = ABC_Utilities.ConvertTags(Originator, travelDurationOriginatorTagsRequired);
        projectileTravel.travelDurationTime = travelDurationTime;
        projectileTravel.travelDurationStopSuddenly = travelDurationStopSuddenly;
        projectileTravel.travelDelay = travelDelay;
        projectileTravel.originator = Originator.gameObject;
        projectileTravel.startingPositionObject = StartingPositionObject;
        projectileTravel.startingPositionOffset = StartingPositionOffset;
        projectileTravel.startingPositionForwardOffset = StartingPositionForwardOffset;
        projectileTravel.startingPositionRightOffset = StartingPositionRightOffset;
        projectileTravel.boomerangMode = boomerangMode;
        projectileTravel.boomerangDelay = boomerangDelay;
        projectileTravel.continuouslyTurnToDestination = continuouslyTurnToDestination;
        projectileTravel.seekTargetDelay = seekTargetDelay;
        // The miss-chance offset is added to the chosen offset, so a miss shifts where the
        // projectile aims.
        projectileTravel.targetOffset = selectedTargetOffset + GetMissChancePositionOffset(Originator);
        projectileTravel.targetForwardOffset = selectedTargetForwardOffset;
        projectileTravel.targetRightOffset = selectedTargetRightOffset;
        switch (travelType)
        {
            case TravelType.Crosshair:
                projectileTravel.targetPosition = rayCastTargetPosition;
                break;
            case TravelType.MouseTarget:
                projectileTravel.targetObject = null;
                projectileTravel.targetPosition = GetMousePosition(Originator);
                break;
            case TravelType.Mouse2D:
                projectileTravel.targetObject = null;
                Vector3 mousePosition = GetMousePosition(Originator);
                // Keeps the ability's own z so a 2D projectile stays in its plane and does not
                // move toward the mouse's depth.
                mousePosition.z = AbilityObj.transform.position.z;
                projectileTravel.targetPosition = mousePosition;
                break;
            case TravelType.SelectedTarget:
                projectileTravel.targetObject = target;
                // For the object-based travel types the position is zeroed and the target object
                // is what the travel component follows.
                projectileTravel.targetPosition = new Vector3(0, 0, 0);
                break;
            case TravelType.NearestTag:
                projectileTravel.targetObject = tagTargets.FirstOrDefault();
                projectileTravel.targetPosition = new Vector3(0, 0, 0);
                break;
            case TravelType.Self:
                projectileTravel.targetObject = Originator.gameObject;
                projectileTravel.targetPosition = new Vector3(0, 0, 0);
                break;
            case TravelType.ToWorld:
                projectileTravel.targetObject = worldTarget;
                projectileTravel.targetPosition = worldTargetPosition;
                break;
            case TravelType.CustomScript:
                ((AbilityObj.GetComponent(System.Type.GetType(customTravelScript.Object.name))) as MonoBehaviour).enabled = true;
                break;
        }
        // The travel component is enabled last, after every setting and target above has been
        // assigned.
        projectileTravel.enabled = true;
    }

    private void DisableTravelScripts(GameObject AbilityObj)
    {
        if (AbilityObj.GetComponent<ABC_ProjectileTravel>() != null)
        {
            AbilityObj.GetComponent<ABC_ProjectileTravel>().enabled = false;
        }
        if (travelType == TravelType.CustomScript)
        {
            // Here the custom script is found by name string, whereas activation looks it up by
            // resolved type.
            MonoBehaviour customScript = (AbilityObj.GetComponent(customTravelScript.Object.name)) as MonoBehaviour;
            if(customScript != null)
            {
                customScript.enabled = false;
            }
        }
    }

    private void ActivateProjectileScript(GameObject AbilityObj, ABC_IEntity Originator)
    {
        ABC_Projectile projectile = AbilityObj.GetComponent<ABC_Projectile>();
        // Projectile target order is originator for Self travel, then the first tag target, then
        // the selected target. If none applies, targetObj is left as it was.
        if (projectile == null) // Ability may already have added component so only add it if it is not already on the object
        {
            projectile = AbilityObj.AddComponent<ABC_Projectile>();
        }
        projectile.ability = this;
        projectile.originator = Originator;
        if (travelType == TravelType.Self)
        {
            projectile.targetObj = Originator.gameObject;
        }
        else if (tagTargets.Count > 0)
        {
            projectile.targetObj = tagTargets.FirstOrDefault();
        }
        else if (target != null)
        {
            projectile.targetObj = target;
        }
        // The activation time is what GetLongestActive compares to find the oldest live object.
        projectile.timeActivated = Time.time;
        projectile.surroundingObjects = surroundingObjects;
        // Only melee abilities pass on the current initiation speed adjustments. Other types get a
        // neutral 100.
        if (abilityType != AbilityType.Melee)
        {
            projectile.initiationBaseSpeedAdjustment = 100f;
            projectile.initiationGlobalSpeedAdjustment = 100f;
        }
        else
        {
            projectile.initiationBaseSpeedAdjustment = abilityInitiatingBaseSpeedAdjustment;
            projectile.initiationGlobalSpeedAdjustment = abilityCurrentInitiationSpeedAdjustment;
        }
        projectile.enabled = true;
    }

    /// <summary>
    /// The recast is scaled by the originator's global cooldown adjustment as a percentage, and the
    /// adjustment is also stored in abilityCurrentCooldownAdjustment. For example, recast 4 with
    /// adjustment 50 gives 4 / 100 * 50 = 2 seconds.
    /// </summary>
    private float GetAbilityRecast(ABC_IEntity Originator)
    {
        abilityCurrentCooldownAdjustment = Originator.GetAbilityGlobalCooldownAdjustment();
        return (abilityRecast / 100f) * abilityCurrentCooldownAdjustment;
    }

    private IEnumerator StartCooldown(ABC_IEntity Originator)
    {
        // The start time is recorded before waiting, so the time passed in the cooldown can be
        // worked out from it.
        abilityCooldownStartTime = Time.time;
        yield return new WaitForSeconds(GetAbilityRecast(Originator));
        // The ability can be cast again once the flag is cleared after the scaled recast wait.
        abilityOnCooldown = false;
        if ((Originator != null) && Originator.LogInformationAbout(LoggingType.ReadyToCastAgain))
        {
            Originator.AddToAbilityLog(name + " is ready to cast again");
        }
        Originator.AddToDiagnosticLog(name + " is ready to cast again");
    }

    /// <summary>
    /// Counts pool objects that are active in the hierarchy and not in preActivatedProjectiles. An
    /// empty pool gives 0.
    /// </summary>
    private int GetActiveCount(ABC_IEntity Originator)
    {
        int activeCount = 0;
        if(abilityPool.Count > 0)
        {
            foreach(GameObject projectile in abilityPool)
            {
                if(projectile.activeInHierarchy && !preActivatedProjectiles.Contains(projectile))
                {
                    activeCount++;
                }
            }
        }
        return activeCount;
    }

    /// <summary>
    /// Returns the live, non-pre-activated pool object from this originator with the earliest
    /// timeActivated, or null if there is none. For times 5.0, 3.2 and 7.1 it returns the object at
    /// 3.2.
    /// </summary>
    private GameObject GetLongestActive(ABC_IEntity Originator)
    {
        if (abilityPool.Count > 0)
        {
            GameObject ability = null;
            float abilityTime = 0f;
            foreach (GameObject projectile in abilityPool)
            {
                ABC_Projectile projectileScript = projectile.GetComponent<ABC_Projectile>();
                // The ability == null test lets the first match in, since abilityTime starts at 0
                // and no time would be below it.
                if (projectile.activeInHierarchy && !preActivatedProjectiles.Contains(projectile) && (projectileScript.originator == Originator) && ((projectileScript.timeActivated < abilityTime) || (ability == null)))
                {
                    ability = projectile;
                    abilityTime = projectileScript.timeActivated;
                }
            }
            return ability;
        }
        return null;
    }

    private void DestroyLongestActive(ABC_IEntity Originator)
    {
        // Whatever GetLongestActive returns is passed straight on, including null when nothing
        // matches.
        DestroyAbility(GetLongestActive(Originator));
    }

    /// <summary>
    /// Settings for one extra spawn point of the ability, with its own delay, position source,
    /// offsets and rotation.
    /// </summary>
    [System.Serializable]
    public class AdditionalStartingPosition
    {
        [Tooltip("The type determining when the additional ability appears either after a delay or at a defined initiating animation percentage (0-100%)")]
        public ABC_Ability.AbilityInitiationDelayType startingDelayType;
        public float startingDelay;
        [Range(0,100)]
        [Tooltip(" the additional ability will apper in game when the initiating animation reaches the percentage defined in this settings")]
        public float startingDelayInitiatingAnimationPercentage = 50;

        public StartingPosition startingPosition;
        [Tooltip("Starting position of the Ability")]
        public ABC_GameObjectReference startingPositionOnObject;
        [Tooltip("Tag to start from")]
        public string startingPositionOnTag;
        [Tooltip("Offset on the starting position")]
        public Vector3 startingPositionOffset;
        [Tooltip("Forward offset from starting position")]
        public float startingPositionForwardOffset;
        [Tooltip("Right offset from starting position")]
        public float startingPositionRightOffset;

        [Tooltip("When initialised what way is the object facing")]
        public Vector3 startingRotation;

        [Tooltip("If true then the euler rotation of the ability will be set to the starting points euler rotation")]
        public bool setEulerRotation;
    }

    public enum AbilityActivationCompleteEventType
    {
        AbilityInitiated,
        AbilityDestroyed
    }

    private enum AbilityAnimationState
    {
        Preparation,
        Initiate,
        ScrollActivate,
        ScrollDeactivate,
        Reload
    }

    /// <summary>
    /// Names the button purposes checked by ButtonPressed, for example ColliderDelayTrigger in the
    /// collider key-press path.
    /// </summary>
    private enum AbilityButtonPressState
    {
        AbilityTrigger,
        AdditionalAbilityTrigger,
        ColliderDelayTrigger,
        WaitBeforeInitiating,
        ScrollQuickKey,
        CollisionEnabledAfterTrigger,
    }

    private enum AbilityGraphicType
    {
        Preparing,
        Initiating,
        Reloading,
        ScrollAbilityActivation,
        ScrollAbilityDeactivation,
    }

    /// <summary>
    /// AfterDelay uses a time value, and AtAnimationPercentage uses a 0 to 100 point in the
    /// initiating animation.
    /// </summary>
    public enum AbilityInitiationDelayType
    {
        AfterDelay,
        AtAnimationPercentage
    }

    public enum AbilityLandOrAir
    {
        LandOrAir,
        Land,
        Air
    }

    public enum AbilityNoTargetRotateBehaviour
    {
        CurrentDirection,
        CameraCenter,
        MousePosition
    }

    private enum AbilityStartPositionType
    {
        StartPosition,
        ProjectileToStartPosition,
        AdditionalStartPosition,
    }

    public enum AbilityToggle
    {
        Off,
        OnOff,
        Hold
    }

    /// <summary>
    /// Press is the type used for the collider delay trigger check.
    /// </summary>
    private enum AbillityButtonPressType
    {
        Press,
        Hold,
    }

    public enum Direction
    {
        Forward,
        Behind,
        Right,
        Left,
        Up,
        Down,
        ForwardUp,
        BehindUp
    }

    public enum DurationType
    {
        Duration,
        Persistant
    }

    private enum NoTargetStillTravelPreviousType
    {
        None,
        SelectedTarget,
        NearestTag
    }

    /// <summary>
    /// Passed to the travel component as a string through ToString.
    /// </summary>
    public enum TravelPhysics
    {
        Velocity,
        Force
    }
}
