/*
 * Methods of the ABC_Ability partial class that handle the originator and the objects it acts on.
 * They turn the originator toward its aim, freeze its movement or gravity through timed
 * coroutines, check range and facing before activation, find tagged entities and take projectile
 * objects from pools. Projectiles sent to the start position are kept in preActivatedProjectiles,
 * which GetAbilityObject can take over and RemovePreActivatedProjectile destroys or forgets.
 * Surrounding objects are gathered by GetSurroundingObjects, made children of an ability object by
 * ConvertToSurroundingObject with their physics state saved on their entity, and put back by
 * RevertFromSurroundingObject. Coroutines are started on ABC_Utilities.mbSurrogate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Ability
/// </summary>
public partial class ABC_Ability
{
    /// <summary>
    /// Rotates Originator towards target
    /// </summary>
    /// <param name="Originator">Ability's Originator</param>
    private void RotateOriginatorToTarget(ABC_IEntity Originator)
    {
        // MouseForward travel turns the originator toward the mouse even when
        // rotateToSelectedTarget is off; every other travel type needs that flag to enter this
        // block.
        if (rotateToSelectedTarget || travelType == TravelType.MouseForward)
        {
            // Each travel type has its own aim point. A travel type not listed here causes no turn
            // in this switch.
            switch (travelType)
            {
                case (TravelType.SelectedTarget):
                case (TravelType.NearestTag):
                    // Without a target the originator keeps its current facing rather than turning
                    // toward a stale position.
                    if (target != null)
                        Originator.LookAt(target.transform.position);
                    break;
                case (TravelType.ToWorld):
                    Originator.LookAt(worldTargetPosition);
                    break;
                case (TravelType.Crosshair):
                    // Crosshair uses TurnTo on the raycast hit point, where the other cases use
                    // LookAt.
                    Originator.TurnTo(rayCastTargetPosition);
                    break;
                case (TravelType.Mouse2D):
                case (TravelType.MouseForward):
                case (TravelType.MouseTarget):
                    // The mouse position is resolved relative to the originator by
                    // GetMousePosition, so the aim depends on that originator's camera setup.
                    Originator.LookAt(GetMousePosition(Originator));
                    break;
            }

            // Melee gets a second turn after the switch. When both apply, this TurnTo on the
            // target runs after any LookAt above.
            if (abilityType == AbilityType.Melee)
                if (target != null)
                {
                    // With a miss offset the originator turns toward the target's position plus
                    // the offset; an ability that cannot miss turns straight to the target.
                    if (GetMissChancePositionOffset(Originator) == Vector3.zero)
                        Originator.TurnTo(target);
                    else
                        Originator.TurnTo(target.transform.position + GetMissChancePositionOffset(Originator));
                }
        }

        // By C# precedence this reads ((Melee && noTargetStillTravel) || SelectedTarget) && (not
        // rotating to target, or no target) || Forward. Forward travel always enters. A melee or
        // selected-target ability enters only when it has not already turned toward a live target
        // above.
        if ((abilityType == AbilityType.Melee && noTargetStillTravel || travelType == TravelType.SelectedTarget) && (!rotateToSelectedTarget || (rotateToSelectedTarget && target == null)) || (travelType == TravelType.Forward))
        {
            // noTargetRotateBehaviour decides how to face when there is no target to rotate to.
            // CurrentDirection leaves the rotation untouched.
            switch (noTargetRotateBehaviour)
            {
                case (AbilityNoTargetRotateBehaviour.CurrentDirection):
                    break;
                case (AbilityNoTargetRotateBehaviour.CameraCenter):
                    Vector3 centerDirection = Originator.Camera.transform.forward;
                    // Zeroing y keeps the turn horizontal, so a camera pitched down does not tilt
                    // the originator.
                    centerDirection.y = 0f;
                    // A camera looking straight up or down flattens to a zero vector. Normalize
                    // would give no direction, so the turn is skipped.
                    if (centerDirection.sqrMagnitude != 0)
                    {
                        centerDirection.Normalize();
                        // The turn point is one unit ahead of the originator along the flattened
                        // camera direction, shifted by the miss offset. For example, an originator
                        // at (0,0,0) with a camera forward of (0,-0.5,2) flattens to (0,0,2),
                        // normalises to (0,0,1), and turns toward (0,0,1) plus the offset.
                        Originator.TurnTo(Originator.transform.position + centerDirection + GetMissChancePositionOffset(Originator));
                    }
                    break;
                case (AbilityNoTargetRotateBehaviour.MousePosition):
                    // The miss offset is added here too, so an ability that can miss may turn
                    // slightly off the mouse point.
                    Originator.TurnTo(GetMousePosition(Originator) + GetMissChancePositionOffset(Originator));
                    break;
            }
        }
    }

    /// <summary>
    /// Toggles Originator's Movement State from a Coroutine (Freezing Position, or Freezing Movement) - Can Only be Used Inside a Currently Running Coroutine
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="Enable"></param>
    /// <param name="FreezePosition"></param>
    /// <param name="DisableComponents"></param>
    /// <param name="Duration"></param>
    private IEnumerator ToggleOriginatorsMovement(ABC_IEntity Originator, bool Enable = true, bool FreezePosition = true, bool DisableComponents = false, float Duration = 0f)
    {
        // The same request time goes to the first call and to the reversing call below, so both
        // toggles carry one timestamp for the originator to match.
        float functionRequestTime = Time.time;
        Originator.ToggleMovement(functionRequestTime, Enable, FreezePosition, DisableComponents);
        // With Duration zero or less the toggle is left in place and nothing is reversed. With a
        // positive Duration the opposite state is applied once the wait ends.
        if (Duration > 0)
        {
            yield return new WaitForSeconds(Duration);
            // The reversal flips Enable. A timed freeze therefore ends in re-enabling, and a timed
            // enable ends in disabling.
            if (Enable == false)
                Originator.ToggleMovement(functionRequestTime, true, FreezePosition, DisableComponents);
            else
                Originator.ToggleMovement(functionRequestTime, false, FreezePosition, DisableComponents);
        }
    }

    /// <summary>
    /// Toggles Originator's Movement State (Freezing Position, or Freezing Movement, Optionally Raising the Associated Event Together) - Can Only be Used Inside a Currently Running Coroutine
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="Enable"></param>
    /// <param name="Duration"></param>
    private IEnumerator RaiseOriginatorsToggleMovementEvent(ABC_IEntity Originator, bool Enable = true, float Duration = 0f)
    {
        // The same request time is passed to the first event and to its reversal, in the same way
        // as ToggleOriginatorsMovement.
        float functionRequestTime = Time.time;

        if (Enable)
        {
            Originator.ToggleMovementRaiseEvent(functionRequestTime, true);
        }
        else
        {
            Originator.ToggleMovementRaiseEvent(functionRequestTime, false);
        }

        // Only a positive Duration schedules the opposite event. Otherwise the first event stands
        // alone.
        if (Duration > 0)
        {
            yield return new WaitForSeconds(Duration);
            if (Enable == false)
                Originator.ToggleMovementRaiseEvent(functionRequestTime, true);
            else
                Originator.ToggleMovementRaiseEvent(functionRequestTime, false);
        }
    }

    /// <summary>
    /// Defies Originator's Gravity Permanently or over a period of time using a Coroutine.
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="Duration"></param>
    /// <param name="RaiseEvent"></param>
    private IEnumerator DefyOriginatorGravity(ABC_IEntity Originator, float Duration, bool RaiseEvent = false)
    {
        // Velocity is cleared before gravity is switched off, so the originator holds its place
        // instead of carrying its fall or jump momentum.
        Originator.StopVelocity();
        Originator.UseGravity(false);
        if (RaiseEvent)
        {
            Originator.RaiseDisableGravityEvent();
        }
        // There is no check on Duration, so gravity is switched back on after the wait even when
        // Duration is zero.
        yield return new WaitForSeconds(Duration);
        Originator.UseGravity(true);
        if (RaiseEvent)
        {
            Originator.RaiseEnableGravityEvent();
        }
    }

    /// <summary>
    /// Raises Defy Gravity Event - Used to Allow over the Network
    /// </summary>
    private void RaiseOriginatorsDefyGravityEvent(ABC_IEntity Originator, bool Enable = true)
    {
        // Enable true raises the enable-gravity event and false raises the disable event. Only the
        // events are raised; UseGravity is not called here.
        if (Enable)
        {
            Originator.RaiseEnableGravityEvent();
        }
        else
        {
            Originator.RaiseDisableGravityEvent();
        }
    }

    /// <summary>
    /// Gets the first object in range which has one of the tags provided
    /// </summary>
    /// <param name="Position"></param>
    /// <param name="Range"></param>
    /// <param name="Tags"></param>
    private GameObject GetObjectWithNearestTag(Vector3 Position, float Range, List<string> Tags, GameObject IgnoreObject = null, bool RandomiseSearch = false)
    {
        // An empty tag list returns null at once, so the range query is skipped.
        if (Tags.Count == 0)
            return null;

        // The false argument is passed straight through to GetAllABCEntitiesInRange. Results are
        // checked in the order that call returns them, not sorted by distance here.
        List<ABC_IEntity> foundObjects = ABC_Utilities.GetAllABCEntitiesInRange(Position, Range, false).ToList();

        // This is an in-place Fisher–Yates shuffle. The integer Random.Range excludes its upper
        // bound, so each slot i swaps with an index from i to Count-1. With 3 entities, slot 0
        // swaps with 0, 1 or 2, and slot 2 can only swap with itself.
        if (RandomiseSearch && foundObjects.Count > 1)
        {
            for (int i = 0; i < foundObjects.Count; i++)
            {
                ABC_IEntity objectOne = foundObjects[i];
                int rnd = UnityEngine.Random.Range(i, foundObjects.Count);
                foundObjects[i] = foundObjects[rnd];
                foundObjects[rnd] = objectOne;
            }
        }

        // Tags are the outer loop, so an entity with an earlier tag in the list wins over any
        // entity that matches only later tags, whatever the entity order.
        foreach (string tag in Tags)
        {
            foreach (ABC_IEntity targetableObject in foundObjects)
            {
                // The ignored object and objects already carried as surrounding objects (marked by
                // the name suffix that ConvertToSurroundingObject adds) are never returned.
                if (targetableObject.gameObject == IgnoreObject ||
                    targetableObject.gameObject.name.Contains("*_ABCSurroundingObject"))
                    continue;

                // Entities without an ABC state manager are passed over even when their tag
                // matches.
                if (targetableObject.HasABCStateManager())
                {
                    if (ABC_Utilities.ObjectHasTag(targetableObject.gameObject, tag))
                    {
                        return targetableObject.gameObject;
                    }
                }
            }
        }

        // Null means no entity in range met the tag and state-manager tests.
        return null;
    }

    /// <summary>
    /// Gets The object with Nearest Tag and returns a list of all matching objects
    /// </summary>
    /// <param name="Position"></param>
    /// <param name="Range"></param>
    /// <param name="Tags"></param>
    /// <param name="IgnoreObject"></param>
    /// <returns></returns>
    private List<GameObject> GetAllObjectsWithNearestTag(Vector3 Position, float Range, List<string> Tags, GameObject IgnoreObject = null, bool RandomiseSearch = false)
    {
        // An empty tag list returns null rather than an empty list, so callers must handle both
        // results.
        if (Tags.Count == 0)
            return null;

        List<GameObject> targetedObjects = new List<GameObject>();
        List<ABC_IEntity> foundObjects = ABC_Utilities.GetAllABCEntitiesInRange(Position, Range, false).ToList();

        if (RandomiseSearch && foundObjects.Count > 1)
        {
            for (int i = 0; i < foundObjects.Count; i++)
            {
                ABC_IEntity objectOne = foundObjects[i];
                int rnd = UnityEngine.Random.Range(i, foundObjects.Count);
                foundObjects[i] = foundObjects[rnd];
                foundObjects[rnd] = objectOne;
            }
        }

        // Matches are gathered per tag, so the list is grouped by tag order. An entity that
        // matches two tags is added once for each.
        foreach (string tag in Tags)
        {
            foreach (ABC_IEntity targetableObject in foundObjects)
            {
                // The same exclusions as GetObjectWithNearestTag apply: the ignored object and
                // objects already marked as surrounding objects.
                if (targetableObject.gameObject == IgnoreObject ||
                    targetableObject.gameObject.name.Contains("*_ABCSurroundingObject"))
                    continue;

                if (targetableObject.HasABCStateManager())
                {
                    if (ABC_Utilities.ObjectHasTag(targetableObject.gameObject, tag))
                    {
                        targetedObjects.Add(targetableObject.gameObject);
                    }
                }
            }
        }

        // An empty list means the query found nothing that matched, as distinct from the null
        // returned for an empty tag list.
        return targetedObjects;
    }

    /// <summary>
    /// Randomizes Tag Targets in the list of Tag Targets for this Ability
    /// </summary>
    private void RandomiseTagTargets()
    {
        // The same in-place Fisher–Yates shuffle as the tag searches, applied to the ability's
        // stored tagTargets. A list of zero or one item is left alone.
        if (tagTargets.Count > 1)
        {
            for (int i = 0; i < tagTargets.Count; i++)
            {
                GameObject objectOne = tagTargets[i];
                int rnd = UnityEngine.Random.Range(i, tagTargets.Count);
                tagTargets[i] = tagTargets[rnd];
                tagTargets[rnd] = objectOne;
            }
        }
    }

    /// <summary>
    /// Returns whether is Originator is in Range to Cast this Ability on the Target
    /// </summary>
    /// <param name="Originator"></param>
    private bool OriginatorInRangeOfTarget(ABC_IEntity Originator)
    {
        // With useRange off the method returns true, so range never blocks activation.
        if (useRange)
        {
            // Range is measured only when the ability starts at, travels to, or acts on something
            // away from the originator. This includes melee that has a target and does not travel
            // without one. Other setups pass.
            if (startingPosition == StartingPosition.Target || startingPosition == StartingPosition.OnWorld || travelType == TravelType.SelectedTarget || travelType == TravelType.ToWorld || travelType == TravelType.Self || (abilityType == AbilityType.Melee && target != null && noTargetStillTravel == false))
            {
                Vector3 startingPositionForRange = Vector3.zero;
                Vector3 targetPositionForRange = Vector3.zero;

                // The travel type chooses the first reference point. Self measures the originator
                // against itself, which gives a distance of zero.
                switch (travelType)
                {
                    case TravelType.Self:
                        startingPositionForRange = Originator.transform.position;
                        break;
                    case (TravelType.ToWorld):
                        startingPositionForRange = worldTargetPosition;
                        break;
                    // MouseTarget leaves the reference point at Vector3.zero unless the starting
                    // position setting below replaces it.
                    case (TravelType.MouseTarget):
                        break;
                    default:
                        // Travel types that reach the default branch need a live target. Without
                        // one the check fails, and nothing is logged.
                        if (!target)
                            return false;

                        startingPositionForRange = target.transform.position;
                        break;
                }

                // The starting position setting overrides the travel type's position; starting at
                // the target needs a live target too.
                if (startingPosition == StartingPosition.Target)
                {
                    if (!target)
                        return false;

                    startingPositionForRange = target.transform.position;
                }
                else if (startingPosition == StartingPosition.OnWorld)
                    startingPositionForRange = worldTargetPosition;

                float calculatedDistance = Vector3.Distance(Originator.transform.position, startingPositionForRange);
                // Both bounds are inclusive. With selectedTargetRangeGreaterThan 2 and
                // selectedTargetRangeLessThan 10, a distance of 10 passes, while 1.5 or 12 fails
                // and is logged.
                if (calculatedDistance >= selectedTargetRangeGreaterThan && calculatedDistance <= selectedTargetRangeLessThan)
                {
                    return true;
                }

                // The diagnostic log always receives the measured distance. The ability log gets a
                // shorter message only when the originator logs range information.
                Originator.AddToDiagnosticLog("Not in range to activate " + name + ". Current Range: " + calculatedDistance);
                if (Originator.LogInformationAbout(LoggingType.Range))
                    Originator.AddToAbilityLog("Not in range to activate " + name);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns whether is Originator is Facing the Target to Cast this Ability on the Target
    /// </summary>
    /// <param name="Originator"></param>
    private bool OriginatorFacingTarget(ABC_IEntity Originator)
    {
        // With targetFacing off the method returns true, so facing never blocks activation.
        if (targetFacing)
        {
            // The test applies when the ability works on a target other than the originator
            // itself. It also applies to Self travel that starts somewhere away from the
            // originator, such as on an object that is not one of the originator's children.
            if ((startingPosition == StartingPosition.Target || travelType == TravelType.SelectedTarget || travelType == TravelType.NearestTag || (abilityType == AbilityType.Melee && target != null)) && target.gameObject != Originator.transform.gameObject || (targetFacing && travelType == TravelType.Self && startingPosition != StartingPosition.OnWorld && startingPosition != StartingPosition.Self && (startingPosition != StartingPosition.OnObject || (startingPositionOnObject.GameObject.transform.IsChildOf(Originator.transform) == false))))
            {
                Vector3 dirToTarget = (target.transform.position - Originator.transform.position).normalized;
                // The dot product of two unit vectors is the cosine of the angle between them.
                float dirFacingDot = Vector3.Dot(dirToTarget, Originator.transform.forward);
                // A threshold of 0.3 accepts targets up to about 72.5 degrees either side of the
                // originator's forward. A target directly to the side gives 0 and fails.
                if (dirFacingDot >= 0.3)
                {
                    return true;
                }
                Originator.AddToDiagnosticLog("Not facing target so unable to activate " + name);
                if (Originator.LogInformationAbout(LoggingType.FacingTarget))
                    Originator.AddToAbilityLog("Not facing target");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Remove Pre-Activated Projectile - Called by Ability Return Travel Type which is activated on Ability Interrupt
    /// </summary>
    private void RemovePreActivatedProjectile(bool DeleteObj = true, GameObject ObjectToRemove = null)
    {
        // With nothing pre-activated there is nothing to destroy or untrack.
        if (preActivatedProjectiles.Count == 0)
            return;

        if (DeleteObj)
        {
            // Objects are destroyed when the original projectile is in use, or when PTS clones are
            // in use and either activation was interrupted or no timed destroy coroutine was set.
            // Clones with a duration are left to their own timed destroy.
            if (useOriginalProjectilePTS || useOriginalProjectilePTS == false && (AbilityActivationInterrupted() || projToStartPosDuration == 0))
            {
                if (ObjectToRemove == null)
                {
                    // Timed destroy coroutines started by SendProjectileToStartPosition are
                    // stopped first, so they cannot run later on objects destroyed here.
                    if (!useOriginalProjectilePTS && preActivatedProjectileDisableCoroutines.Count > 0)
                    {
                        foreach (IEnumerator coroutine in preActivatedProjectileDisableCoroutines)
                        {
                            ABC_Utilities.mbSurrogate.StopCoroutine(coroutine);
                        }
                    }

                    foreach (GameObject preActivatedProjectile in preActivatedProjectiles)
                    {
                        // Each object is destroyed through the DestroyObject coroutine with no
                        // delay rather than inline.
                        ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(preActivatedProjectile, 0f));
                    }
                }
                else
                {
                    if (!useOriginalProjectilePTS && preActivatedProjectileDisableCoroutines.Count > 0)
                    {
                        ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(ObjectToRemove, 0f));
                    }
                    ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(ObjectToRemove, 0f));
                }
            }
        }

        // Tracking is updated even when DeleteObj is false. GetAbilityObject relies on this to
        // take over a pre-activated projectile without destroying it.
        if (ObjectToRemove == null)
            preActivatedProjectiles.Clear();
        else
            preActivatedProjectiles.Remove(ObjectToRemove);

    }

    /// <summary>
    /// Returns whether the Target can be used to Affect the Surrounding Objects
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="Target"></param>
    private bool CanBeUsedAsSurroundingTarget(ABC_IEntity Originator, GameObject Target)
    {
        // Nothing can be a surrounding target unless the ability includes surrounding objects.
        if (!includeSurroundingObject)
            return false;

        // Inactive objects are rejected, including pooled or already disabled ones.
        if (Target == null || !Target.activeInHierarchy)
            return false;

        ABC_IEntity targetEntity = ABC_Utilities.GetStaticABCEntity(Target);

        // The target must have a state manager, must not be locked by another ability, and must
        // lie within surroundingObjectTargetRange of the originator. For example, with a range of
        // 5, an object 6 units away is rejected.
        if (!targetEntity.HasABCStateManager() || targetEntity.blockSurroundingObjectStatus ||
            Vector3.Distance(Originator.transform.position, Target.transform.position) >
            surroundingObjectTargetRange)
            return false;

        if (surroundingObjectTargetRestrict)
        {
            // ConvertTags resolves the configured tags against the originator before matching.
            if (ABC_Utilities.ObjectHasTag(Target, 
                ABC_Utilities.ConvertTags(Originator, surroundingObjectTargetAffectTag))) 
                return true; 
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns The GameObject to use as a Surrounding Ability, or null
    /// </summary>
    /// <param name="Originator"></param>
    private GameObject GetSurroundingTarget(ABC_IEntity Originator)
    {
        GameObject returnObj;

        // The originator's main target is tried first. The soft target is used only when it is
        // enabled as an auxiliary and the main target fails or is missing.
        if (surroundingObjectTarget && Originator.target != null && CanBeUsedAsSurroundingTarget(Originator, Originator.target))
        {
            returnObj = Originator.target;
        }
        else if (surroundingObjectTarget && surroundingObjectAuxiliarySoftTarget && Originator.softTarget != null && CanBeUsedAsSurroundingTarget(Originator, Originator.softTarget))
        {
            returnObj = Originator.softTarget;
        }
        else
        {
            // Null tells GetSurroundingObjects that no target-based surrounding object is
            // available.
            returnObj = null;
        }

        return returnObj;
    }

    /// <summary>
    /// Returns The list of GameObjects to use as surrounding Tag Objects or an empty list.
    /// </summary>
    /// <param name="Originator"></param>
    private List<GameObject> GetSurroundingTags(ABC_IEntity Originator)
    {
        List<GameObject> returnObjs = new List<GameObject>();
        // An empty list, never null, is returned when surrounding objects or the tag mode are off,
        // so callers can AddRange without checks.
        if (!includeSurroundingObject)
            return returnObjs;

        if (!surroundingObjectTags)
            return returnObjs;

        // The search is centred on the ability's start position, not on the originator, within
        // surroundingObjectTagsRange.
        List<ABC_IEntity> tags = ABC_Utilities.GetAllABCEntitiesInRange(GetStartingPosition(Originator, ABC_Ability.AbilityStartPositionType.StartPosition, null), surroundingObjectTagsRange, false).ToList();

        foreach (ABC_IEntity tag in tags)
        {
            if (tag.HasABCStateManager())
            {
                if (!tag.blockSurroundingObjectStatus)
                {
                    // Objects are kept in the order the range query returns them until
                    // surroundingObjectTagLimit is reached. With a limit of 3 and five matches,
                    // only the first three are used.
                    if (ABC_Utilities.ObjectHasTag(tag.gameObject, ABC_Utilities.ConvertTags(Originator, surroundingObjectTagAffectTag)) && returnObjs.Count < surroundingObjectTagLimit)
                    {
                        returnObjs.Add(tag.gameObject);
                    }
                }
            }
        }
        return returnObjs;
    }

    /// <summary>
    /// Returns a list of all objects to be used for Surrounding Objects (Tags, and Target combined)
    /// </summary>
    /// <param name="Originator"></param>
    private List<GameObject> GetSurroundingObjects(ABC_IEntity Originator)
    {
        List<GameObject> returnObjs = new List<GameObject>();

        //Get Surrounding Tag Objects
        returnObjs.AddRange(GetSurroundingTags(Originator));
        // The check is skipped if activation is already interrupted, so the error is not raised
        // twice.
        if (surroundingObjectTags && surroundingObjectTagRequired && returnObjs.Count == 0 && AbilityActivationInterrupted() == false)
        {
            Originator.AddToDiagnosticLog("Tag Surrounding Object(s) required for activating " + name + " and none are avaliable");
            InterruptAbilityActivation(Originator);
            if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                Originator.AddToAbilityLog("tag Surrounding Object required and none are avaliable");
        }

        //Get Ability Target
        GameObject insertedSurroundingTarget = GetSurroundingTarget(Originator);
        // As with tags, a missing required target interrupts activation only if it is not already
        // interrupted. This call passes false as InterruptAbilityActivation's second argument.
        if (insertedSurroundingTarget == null && surroundingObjectTargetRequired && AbilityActivationInterrupted() == false)
        {
            Originator.AddToDiagnosticLog("Target Surrounding Object required for activating " + name + " and none are avaliable");
            if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                Originator.AddToAbilityLog("Target Surrounding Object required and none are avaliable");
            InterruptAbilityActivation(Originator, false);
        }
        // Objects are still returned after an interrupt, so callers need to check the interrupted
        // state themselves.
        if (insertedSurroundingTarget != null)
        {
            returnObjs.Add(insertedSurroundingTarget);
        }
        return returnObjs;
    }

    /// <summary>
    /// Creates Projectile to Start Position Object (PTS)
    /// </summary>
    /// <param name="StartingPosition"></param>
    private GameObject GetProjectileToStartObject(Vector3 StartingPosition)
    {
        // The first inactive pooled object is reused. A new one is created only when all pool
        // members are active.
        GameObject ptsObj = projectileToStartPool.Where(obj => !obj.activeInHierarchy).FirstOrDefault();
        if (ptsObj == null)
        {
            ptsObj = CreateProjectileToStartObjects(true);
        }
        // The object is detached from any previous parent before it is placed, so the new position
        // is in world space.
        ptsObj.transform.parent = null;
        ptsObj.transform.position = StartingPosition;
        ptsObj.name = "ABC*_PTS_" + name;
        ptsObj.GetComponent<ABC_Hover>().enabled = false;
        // The object is returned inactive. SendProjectileToStartPosition configures it and
        // activates it last.
        ptsObj.SetActive(false);
        return ptsObj;
    }

    /// <summary>
    /// Gets/Activates Ability Object from the Ability Pool.
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="StartingPosition"></param>
    private GameObject GetAbilityObject(ABC_IEntity Originator, Vector3 StartingPosition, bool CreateNew = false)
    {
        GameObject returnObj = null;
        // When the projectile sent to the start position is the ability object itself, that object
        // is reused rather than a new one being taken from the pool. CreateNew forces a fresh pool
        // object.
        if (!CreateNew && preActivatedProjectiles.Count > 0 && useProjectileToStartPosition && useOriginalProjectilePTS)
        {
            returnObj = preActivatedProjectiles.First();
            returnObj.transform.parent = null;
            // DeleteObj false only stops tracking the object, so it survives as the launched
            // projectile.
            RemovePreActivatedProjectile(false, returnObj);
        }
        else
        {
            // Ordering by a random value picks any one inactive pool object at random instead of
            // the first.
            returnObj = 
                abilityPool
                .Where(obj => !obj.activeInHierarchy)
                .OrderBy(obj => UnityEngine.Random.value)
                .FirstOrDefault();

            if (returnObj == null)
            {
                returnObj = CreateAbilityObjects(true);
            }
            // Scaling is uniform on all three axes. A scale of 2 gives (2,2,2).
            if (returnObj != null && scaleAbilityGraphic)
            {
                returnObj.transform.localScale = new Vector3(abilityGraphicScale, abilityGraphicScale, abilityGraphicScale);
            }
            returnObj.transform.parent = null;
            returnObj.transform.position = StartingPosition;
        }
        // The projectile component and the travel scripts below are disabled, so the object does
        // not move until a later step enables them.
        returnObj.GetComponent<ABC_Projectile>().enabled = false;
        if (surroundingObjects != null)
        {
            foreach (var surroundingObject in surroundingObjects)
            {
                // Each conversion runs as its own coroutine. The surrounding objects attach to
                // this object over the following frames, not before this method returns.
                ABC_Utilities.mbSurrogate.StartCoroutine(ConvertToSurroundingObject(surroundingObject, returnObj, Originator));
            }
        }
        returnObj.name = "ABC*_" + name;
        ABC_Hover hoverState = returnObj.GetComponent<ABC_Hover>();
        if (hoverState != null)
        {
            hoverState.enabled = false;
        }
        ABC_ObjectToDestination objToDest = returnObj.GetComponent<ABC_ObjectToDestination>();
        if (objToDest != null)
        {
            objToDest.enabled = false;
        }

        // Gravity is turned off and drag, mass and kinematic state are applied from the ability's
        // settings each time, so values left from a previous use of a pooled object are replaced.
        var rb = returnObj.GetComponent<Rigidbody>();
        rb.useGravity = false;
        rb.drag = travelDrag;
        rb.mass = mass;
        rb.isKinematic = isKinematic;
        DisableTravelScripts(returnObj);
        return returnObj;
    }

    /// <summary>
    /// Sends Projectile To Start Position
    /// </summary>
    /// <param name="Originator"></param>
    /// <param name="StartPositionObject"></param>
    /// <param name="StartingPositionOffset"></param>
    /// <param name="StartingPositionForwardOffset"></param>
    /// <param name="StartingPositionRightOffset"></param>
    /// <param name="Delay"></param>
    private IEnumerator SendProjectileToStartPosition(ABC_IEntity Originator, GameObject StartPositionObject, Vector3 StartingPositionOffset, float StartingPositionForwardOffset, float StartingPositionRightOffset, float Delay = 0f)
    {
        // A raycast ability has no projectile object, so the original projectile cannot be sent.
        if (useOriginalProjectilePTS && abilityType == AbilityType.RayCast)
        {
            Originator.AddToDiagnosticLog(name + " is of type Raycast so original Projectile does not exist, Sending Projectile To Start Position has been cancelled.");
            yield break;
        }
        else
        {
            if (Delay > 0)
            {
                yield return new WaitForSeconds(Delay);
            }

            GameObject ptsClone = null;
            // The object is placed at the PTS start position and then steered to
            // StartPositionObject by ABC_ObjectToDestination.
            Vector3 ptsPos = GetStartingPosition(Originator, AbilityStartPositionType.ProjectileToStartPosition);

            if (useOriginalProjectilePTS)
            {
                ptsClone = GetAbilityObject(Originator, ptsPos, true);
            }
            else
            {
                ptsClone = GetProjectileToStartObject(ptsPos);
            }


            Transform ptsDirection = GetStartingPositionObject(Originator, AbilityStartPositionType.ProjectileToStartPosition).transform;

            // The rotation offset is applied after the start object's rotation, so it acts in that
            // object's local axes.
            Quaternion rot = ptsDirection.rotation * Quaternion.Euler(projToStartRotation);
            ptsClone.transform.rotation = rot;
            ptsClone.transform.localRotation = rot;

            // This replaces the quaternion result above with an Euler sum of the start object's
            // local angles and the offset.
            if (projToStartSetEulerRotation)
            {
                ptsClone.transform.localEulerAngles = ptsDirection.localEulerAngles + projToStartRotation;
            }

            //Projectile to Start Position
            ptsClone.GetComponent<Rigidbody>().useGravity = false;
            // Colliders are switched off so the projectile does not hit anything while travelling
            // to its start position.
            ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(ptsClone, false, 0f, false));

            //TO2D
            GameObject goBase = null;
            Vector3 goPosition = Vector3.zero;
            GameObject rotationObj = null;
            ABC_ObjectToDestination objToDest = ptsClone.GetComponent<ABC_ObjectToDestination>();
            if (objToDest == null)
            {
                objToDest = ptsClone.AddComponent<ABC_ObjectToDestination>();
            }
            objToDest.enabled = false;
            // The destination is the StartPositionObject passed in by the caller, with the given
            // offsets applied around it.
            goBase = StartPositionObject;

            //add values to the new component
            objToDest.destinationObj = goBase;
            objToDest.positionOverride = goPosition;
            objToDest.positionOffset = StartingPositionOffset;
            objToDest.positionForwardOffset = StartingPositionForwardOffset;
            objToDest.positionRightOffset = StartingPositionRightOffset;

            objToDest.rotateToTarget = projToStartRotateToTarget;
            objToDest.secondsToTarget = projToStartReachPositionTime;
            objToDest.stopMovementToDestinationOnCollision = false;
            objToDest.hoverOnSpot = projToStartHoverOnSpot;
            objToDest.hoverDistance = projToStartHoverDistance;
            objToDest.travelDelay = projToStartTravelDelay;
            // rotationObj is still null at this point, so the destination object itself is used as
            // the parent when moving with the target.
            if (rotationObj == null)
            {
                rotationObj = goBase.gameObject;
            }
            objToDest.destinationParent = projToStartMoveWithTarget ? rotationObj : null;
            // Recalculating the destination keeps the projectile following a start object that
            // moves.
            objToDest.continuouslyCalculateDestination = true;
            objToDest.enabled = true;

            // Tracking the object lets GetAbilityObject take it over and
            // RemovePreActivatedProjectile destroy it if activation is interrupted.
            preActivatedProjectiles.Add(ptsClone);


            IEnumerator ptsCoroutine = null;
            // Only PTS clones get a lifetime. The coroutine is stored so
            // RemovePreActivatedProjectile can stop it before destroying the clones itself.
            if (projToStartPosDuration > 0 && !useOriginalProjectilePTS)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(ptsCoroutine = DestroyObject(ptsClone, projToStartPosDuration));
                preActivatedProjectileDisableCoroutines.Add(ptsCoroutine);
            }
            // Activation comes last, after every component is set, so the object never runs a
            // frame with partial settings.
            ptsClone.SetActive(true);
            
        }
    }

    /// <summary>
    /// Sends an object to a destination.
    /// </summary>
    /// <param name="Target"></param>
    /// <param name="obj"></param>
    /// <param name="TargetOffset"></param>
    /// <param name="Duration"></param>
    /// <param name="CollidersOn"></param>
    private void SendObjectToTarget(GameObject Target, GameObject Obj, Vector3 TargetOffset, float Duration = 2f, bool CollidersOn = false)
    {
        if (Obj != null)
        {
            // Passing true includes colliders on inactive children, so those colliders are also
            // set when they become active.
            Collider[] colliders = Obj.GetComponentsInChildren<Collider>(true);

            foreach (var collider in colliders)
            {
                collider.enabled = CollidersOn;
            }

            ABC_ObjectToDestination objToDest = Obj.GetComponent<ABC_ObjectToDestination>();
            if (objToDest == null)
            {
                objToDest = Obj.AddComponent<ABC_ObjectToDestination>();
            }

            // The destination component is reused if present. It is disabled while its fields are
            // rewritten and re-enabled at the end with removeScript set to true.
            objToDest.removeScript = false;
            objToDest.enabled = false;
            objToDest.destinationObj = Target;
            objToDest.positionOverride = Vector3.zero;
            // The object is parented to the target as it arrives, so it keeps following the moving
            // projectile.
            objToDest.destinationParent = Target;
            objToDest.positionOffset = TargetOffset;
            objToDest.positionForwardOffset = 0;
            objToDest.positionRightOffset = 0;
            objToDest.secondsToTarget = Duration;
            objToDest.stopMovementToDestinationOnCollision = false;
            objToDest.rotateToTarget = true;
            objToDest.hoverOnSpot = false;
            objToDest.hoverDistance = 0.1f;
            objToDest.travelDelay = 0;
            objToDest.removeScript = true;
            objToDest.continuouslyCalculateDestination = true;
            objToDest.enabled = true;
        }
    }

    /// <summary>
    /// Converts an object into a surrounding object, and a small amount of time later, activates the surrounding object script, destroying itself on destory and applying
    /// any appropriate changes to the projectile being used. Can set surrounding objects as targeted, with their tags pool, and send to projectile.
    /// </summary>
    /// <param name="ObjectToConvert"></param>
    /// <param name="ProjectileParent"></param>
    private IEnumerator ConvertToSurroundingObject(GameObject ObjectToConvert, GameObject ProjectileParent, ABC_IEntity Originator)
    {
        ABC_IEntity abcEntity = ABC_Utilities.GetStaticABCEntity(ObjectToConvert);
        // An object already linked to this projectile is skipped, so converting the same object
        // twice does nothing.
        if (abcEntity.surroundingObjectLinkedProjectile == ProjectileParent)
            yield break;

        // Objects without a state manager, or locked by another ability, are left alone.
        if (!abcEntity.HasABCStateManager() || abcEntity.blockSurroundingObjectStatus)
            yield break;

        // This waits for colliders to be switched off before the object is moved or renamed.
        yield return ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(ObjectToConvert, false, 0f));
        // The name suffix marks the object as carried. Tag searches skip marked objects, and
        // RevertFromSurroundingObject refuses objects without it.
        ObjectToConvert.name += "*_ABCSurroundingObject";
        abcEntity.surroundingObjectLinkedProjectile = ProjectileParent;

        //Get Rigidbody
        Rigidbody rb = ObjectToConvert.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // The original kinematic, interpolation and trigger states are saved on the entity so
            // RevertFromSurroundingObject can restore them.
            abcEntity.surroundingObjectLinkIsKinematic = rb.isKinematic;
            abcEntity.surroundingObjectLinkInterpolateState = rb.interpolation;
            rb.isKinematic = true;
            rb.interpolation = RigidbodyInterpolation.Extrapolate;
        }

        //Get Collider
        Collider collider = ObjectToConvert.GetComponent<Collider>();
        if (collider != null)
        {
            abcEntity.surroundingObjectLinkIsTrigger = collider.isTrigger;
            collider.isTrigger = true;
        }

        ABC_Utilities.GetStaticABCEntity(ObjectToConvert).ToggleMovement(Time.time, false, false, true);
        // Each axis gets its own scatter value. With a scatter range of -1 to 1, the offset could
        // be (0.4,-0.9,0.2) from the projectile.
        Vector3 addOffset = new Vector3(UnityEngine.Random.Range(minimumScatterRange, maximumScatterRange),
            UnityEngine.Random.Range(minimumScatterRange, maximumScatterRange),
            UnityEngine.Random.Range(minimumScatterRange, maximumScatterRange));

        // Without sending, the object snaps straight to its offset position. With sending, it
        // travels over objectToProjectileDuration.
        if (sendObjectToProjectile == false)
            ObjectToConvert.transform.position = ProjectileParent.transform.position + addOffset;
        else
        {
            SendObjectToTarget(ProjectileParent, ObjectToConvert, addOffset,
                objectToProjectileDuration);
            // There is a short pause before parenting, while the object starts travelling toward
            // the projectile.
            yield return new WaitForSeconds(0.1f);
        }

        ObjectToConvert.transform.parent = ProjectileParent.transform;
        if (Originator != null)
        {
            // A carried object is dropped as the originator's target or soft target, so the
            // originator does not keep targeting it.
            if (ObjectToConvert == Originator.target)
                Originator.RemoveTarget();
            if (ObjectToConvert == Originator.softTarget)
                Originator.RemoveSoftTarget();
        }


        // Locking stops other abilities from taking this object, since
        // CanBeUsedAsSurroundingTarget and GetSurroundingTags both reject blocked entities.
        if (lockSurroundingObject)
            abcEntity.blockSurroundingObjectStatus = true;

        // Colliders come back after one second, or after the travel duration when they are to
        // return once the projectile is reached.
        if (applyColliderToSurroundingObjects)
            ABC_Utilities.mbSurrogate.StartCoroutine(ToggleObjectColliders(
                ObjectToConvert, true,
                applyColliderWhenProjectileReached == false ? 1 : objectToProjectileDuration, false));
    }

    /// <summary>
    /// Reverts an object from being a surrounding ability to disable behaviour and removing parenting.
    /// </summary>
    /// <param name="ObjectToRevert"></param>
    /// <param name="ProjectileParent"></param>
    private void RevertFromSurroundingObject(GameObject ObjectToRevert, GameObject ProjectileParent, ABC_IEntity Originator)
    {
        // Only marked objects are reverted, and only when they are under this projectile or have
        // no parent at all. An object carried by another projectile is left alone.
        if (ObjectToRevert.name.Contains("*_ABCSurroundingObject") == false || (ObjectToRevert.transform.IsChildOf(ProjectileParent.transform) == false && ObjectToRevert.transform.parent != null))
            return;

        ObjectToRevert.transform.parent = null;

        // Movement components left on the object are disabled so it stops following the projectile
        // once detached.
        ABC_Hover hover = ObjectToRevert.GetComponent<ABC_Hover>();
        if (hover != null)
        {
            hover.enabled = false;
        }

        ABC_ObjectToDestination objToDest = ObjectToRevert.GetComponent<ABC_ObjectToDestination>();
        if (objToDest != null)
        {
            objToDest.enabled = false;
        }

        ABC_IEntity abcEntity = ABC_Utilities.GetStaticABCEntity(ObjectToRevert);
        // Saved physics states are restored only for entities with a state manager, the same
        // condition that allowed the conversion.
        if (abcEntity.HasABCStateManager())
        {
            abcEntity.surroundingObjectLinkedProjectile = null;

            Rigidbody rb = ObjectToRevert.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = abcEntity.surroundingObjectLinkIsKinematic;
                rb.interpolation = abcEntity.surroundingObjectLinkInterpolateState;
            }

            Collider collider = ObjectToRevert.GetComponent<Collider>();
            if (collider != null)
            {
                collider.isTrigger = abcEntity.surroundingObjectLinkIsTrigger;
            }
        }

        Collider colRevert = ObjectToRevert.GetComponent<Collider>();
        if (colRevert != null)
        {
            // Disabling and re-enabling the collider makes it take part in physics again.
            colRevert.enabled = false;
            colRevert.enabled = true;
            // Without a stored trigger state to restore above, the collider ends up as a
            // non-trigger.
            if (!abcEntity.HasABCStateManager())
                colRevert.isTrigger = false;

            if (Terrain.activeTerrain != null)
            {
                // Collisions with the active terrain, the projectile and the originator are
                // explicitly re-allowed, since they may have been ignored while the object was
                // carried.
                Physics.IgnoreCollision(colRevert, Terrain.activeTerrain.GetComponent<Collider>(), false);
            }


            if (ProjectileParent != null && ProjectileParent.GetComponent<Collider>() != null)
            {
                Physics.IgnoreCollision(colRevert, ProjectileParent.GetComponent<Collider>(), false);
            }

            if (Originator != null && Originator.gameObject.GetComponent<Collider>() != null)
            {
                Physics.IgnoreCollision(colRevert, Originator.gameObject.GetComponent<Collider>(), false);
            }
        }



        // Movement is re-enabled with the same flags used to disable it during conversion.
        ABC_Utilities.GetStaticABCEntity(ObjectToRevert).ToggleMovement(Time.time, true, false, true);
        // Removing 22 characters strips the "*_ABCSurroundingObject" suffix, which is exactly 22
        // characters long.
        ObjectToRevert.name = ObjectToRevert.name.Remove(ObjectToRevert.name.Length - 22, 22);
        // Clearing the lock lets this object be picked up as a surrounding object again.
        abcEntity.blockSurroundingObjectStatus = false;

        // Deactivating the object, rather than destroying it, leaves it in the scene.
        if (destroySurroundingObject)
            ObjectToRevert.gameObject.SetActive(false);
    }

    /// <summary>
    /// Gets the Position Offset Ability Originator Object by Miss Chance Randomisation.
    /// </summary>
    /// <param name="Originator"></param>
    private Vector3 GetMissChancePositionOffset(ABC_IEntity Originator)
    {
        // An ability that cannot miss always gets a zero offset, which RotateOriginatorToTarget
        // treats as aiming straight at the target.
        if (abilityCanMiss == false)
            return new Vector3(0f, 0f, 0f);

        // Any randomisation of the offset is done by the originator, not by the ability.
        return Originator.GetMissChancePositionOffset();
    }
}
