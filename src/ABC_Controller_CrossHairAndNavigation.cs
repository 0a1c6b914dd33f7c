using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SocialPlatforms;
using static ABC_GeneralEnumLibrary;
using static ABC_MonoLibrary;
using static ABC_PlayerManager;
using static ABC_Utilities;

public partial class ABC_Controller
{
    #region CrossHairOverride
    private void CheckCrossHairOverrideKeyPress()
    {
        //don't need to do any work if the AI is enabled and system triggers from the controller are restricted
        if (enableAI && aiRestrictSystemTriggers && !persistentCrosshairAestheticMode)
            return;

        //no point showing anything if the cross hair is disabled or the algo is to have the cross hair ALWAYS on
        if (!crosshairEnabled && !persistentCrosshairAestheticMode)
            return;

        // This is true only while the button is held. Persistent mode keeps the aesthetics active
        // without setting the override flag.
        var showCrossHairRequested = ButtonPressed(ControllerButtonPressState.ShowCrossHair, ControllerButtonPressType.Hold, playerNumber);
        //if key is being held down switch on the showCrosshair bool
        if (showCrossHairRequested || persistentCrosshairAestheticMode)
        {
            //only want change overriding bool value once, the script will handle deactivation of state
            if (!showCrossHairOverride)
            {
                if (showCrossHairRequested)
                    showCrossHairOverride = true;
            }

            //if we've turned this part off we don't need to go any further
            if (!useCrossHairOverrideAesthetics)
                return;

            //display graphic if it's not currently visible
            if (CrossHairOverrideGraphic != null && !CrossHairOverrideGraphic.activeInHierarchy)
                ActivateGraphic(ControllerGraphicType.CrossHairOverride);

            //if we're already reloading or currently blocking or parrying we don't want to show an animation as we're already doing one
            if (!IsReloading() && !isCurrentlyWeaponBlocking && !isCurrentlyWeaponParrying && !inIdleMode &&
                    !AINavigationInProgress() && !hitRestrictsAbilityActivation && !IsActivatingAbility() && !weaponBeingToggled)
            {
                //only want to allow the overriding animation if the time is greater than the last ability activation time as we don't want to be displaying this to often
                if ((Time.time - timeOfLastAbilityActivation) > (abilityActivationInterval + Mathf.Max(0, tempAbilityActivationIntervalAdjustment) + (tempAbilityActivationIntervalAdjustment < 0 ? 0 : 0.2f)))
                {
                    //do animation
                    if (prioritiseCurrentWeaponCrosshairAnimation && CurrentEquippedWeapon != null && CurrentEquippedWeapon.useWeaponCrosshairOverrideAnimations)
                        CurrentEquippedWeapon.ToggleCrosshairOverrideAnimation(meEntity, true);
                    else
                    {
                        //do animation runner logic
                        if (crossHairOverrideAnimationRunnerClip != null)
                        {
                            if (crossHairOverrideAnimationRunnerOnEntity)
                                StartAnimationRunner(ControllerAnimationState.CrossHairOverride, meEntity.animationRunner);
                            if (crossHairOverrideAnimationRunnerOnScrollGraphic && meEntity.currentScrollAbility != null)
                                StartAnimationRunner(ControllerAnimationState.CrossHairOverride, meEntity.currentScrollAbility.GetCurrentScrollAbilityAnimationRunner());
                            if (crossHairOverrideAnimationRunnerOnWeapon)
                                meEntity.GetCurrentEquippedWeaponAnimationRunners().ForEach((ar) => StartAnimationRunner(ControllerAnimationState.CrossHairOverride, ar));
                        }

                        //do animator logic
                        if (crossHairOverrideAnimatorParameter != "")
                        {
                            if (crossHairOverrideAnimateOnEntity)
                                StartAnimation(ControllerAnimationState.CrossHairOverride, Ani);
                            if (crossHairOverrideAnimateOnScrollGraphic && meEntity.currentScrollAbility != null)
                                StartAnimation(ControllerAnimationState.CrossHairOverride, meEntity.currentScrollAbility.GetCurrentScrollAbilityAnimator());
                            if (crossHairOverrideAnimateOnWeapon)
                                meEntity.GetCurrentEquippedWeaponAnimators().ForEach((a) => StartAnimation(ControllerAnimationState.CrossHairOverride, a));
                        }
                    }
                }
            }
        }

        // This also runs on the frame after the key is released, and every frame in idle mode,
        // even if the override was never shown.
        if ((!showCrossHairRequested && showCrossHairOverride) || inIdleMode)          //no longer pressing the key, stop show overriding the cross hair and end animations
        {
            showCrossHairOverride = false;
            //if we've turned this part off we don't need to go any further
            if (!useCrossHairOverrideAesthetics)
                return;

            //prevent cross hair getting out of sync if persistent mode is off and idle mode still occurring
            if (inIdleMode || !persistentCrosshairAestheticMode)
            {
                if (CrossHairOverrideGraphic != null && CrossHairOverrideGraphic.activeInHierarchy)
                    PoolObject(CrossHairOverrideGraphic, 0);

                //stop all animations
                if (prioritiseCurrentWeaponCrosshairAnimation && CurrentEquippedWeapon != null && CurrentEquippedWeapon.useWeaponCrosshairOverrideAnimations)
                    CurrentEquippedWeapon.ToggleCrosshairOverrideAnimation(meEntity, false);
                else
                {
                    if (crossHairOverrideAnimationRunnerClip != null)
                    {
                        //stop animation runner logic
                        if (crossHairOverrideAnimationRunnerOnEntity)
                            EndAnimationRunner(ControllerAnimationState.CrossHairOverride, meEntity.animationRunner);
                        if (crossHairOverrideAnimationRunnerOnScrollGraphic && meEntity.currentScrollAbility != null)
                            EndAnimationRunner(ControllerAnimationState.CrossHairOverride, meEntity.currentScrollAbility.GetCurrentScrollAbilityAnimationRunner());
                        if (crossHairOverrideAnimationRunnerOnWeapon)
                            meEntity.GetCurrentEquippedWeaponAnimationRunners().ForEach((ar) => EndAnimationRunner(ControllerAnimationState.CrossHairOverride, ar));
                    }
                    if (crossHairOverrideAnimatorParameter != "")
                    {
                        //do animator logic
                        if (crossHairOverrideAnimateOnEntity)
                            EndAnimation(ControllerAnimationState.CrossHairOverride, Ani);
                        // Null checks protect this stop path when the scroll or weapon has gone.
                        if (crossHairOverrideAnimateOnScrollGraphic && meEntity.currentScrollAbility != null)
                            EndAnimation(ControllerAnimationState.CrossHairOverride, meEntity.currentScrollAbility.GetCurrentScrollAbilityAnimator());
                        if (crossHairOverrideAnimateOnWeapon && meEntity.currentEquippedWeapon != null)
                            meEntity.GetCurrentEquippedWeaponAnimators().ForEach((a) => EndAnimation(ControllerAnimationState.CrossHairOverride, a));
                    }
                }
            }
        }
    }
    #endregion
    #region Reload
    private void CheckAmmoReload()
    {
        //don't need to do any work if the AI is enabled and system triggers from the controller are restricted
        if (enableAI && aiRestrictSystemTriggers)
            return;

        // Press type fires once per press, so each press starts only one reload coroutine.
        if (ButtonPressed(ControllerButtonPressState.ScrollAbilityReload, ControllerButtonPressType.Press, playerNumber) && CurrentScrollAbility != null)
            StartCoroutine(CurrentScrollAbility.ReloadAmmo(meEntity));

        if (ButtonPressed(ControllerButtonPressState.WeaponReload, ControllerButtonPressType.Press, playerNumber) && CurrentEquippedWeapon != null)
            StartCoroutine(CurrentEquippedWeapon.ReloadWeaponAmmo(meEntity));
        }
    #endregion
    #region Navigation
    private void AINavigationWanderHandler()
    {
        if (!navAIEnabled || blockNavAI || !meNavAgent.enabled || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        //no need to find new wander target if we already have an active one
        if (navAIDestinationSet)
            return;

        //check if we've reached our wander position and stop for a bit
        if (navAIWanderSet && AINavigationWithinStoppingDistance())
            ClearAINavigationDestination();

        //check if its time for a new wander position to be calculated
        if (Time.time - navAIWanderSetTime < wanderInterval)
            return;

        //try find a new position to wander to
        //We need to check both this is a valid position and that we can navigate there, so we do it in a sandwich like the following, if we fail or have an invalid co-ordinate the destination wont be changed so the character should be at their last wander position
        if (NavMesh.SamplePosition(meTransform.position + (UnityEngine.Random.insideUnitSphere * wanderAreaRange), out NavMeshHit navAIWanderHit, wanderAreaRange, 1))
        {
            meNavAgent.SetDestination(navAIWanderHit.position);
            meNavAgent.speed = wanderSpeed;
            // Wander points are close together, so this uses a fixed 2 m. Approaching a target
            // later picks a new random stopping distance.
            meNavAgent.stoppingDistance = 2f;   //Setting as 2m for the time being as desinations are only 0m from each other
            if (meNavAgent.isStopped)               //Need to make sure this has been turned on so the entity moves
                meNavAgent.isStopped = false;

            navAIWanderSet = true;
            navAIWanderSetTime = Time.time;

            //only need to set this once as wander activity will keep the animation going
            StartAnimation(ControllerAnimationState.AINavWander, Ani);
            StartAnimationRunner(ControllerAnimationState.AINavWander, meEntity.animationRunner);
        }
    }
    private void AINavigationSetStoppingDistance(bool ValidateOnly = false)
    {
        if (!navAIEnabled || blockNavAI || !meNavAgent.enabled || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        // In validate mode, a stopping distance already inside the min to max range is kept. This
        // stops a targeting call from undoing a stopping distance that was deliberately changed.
        if (ValidateOnly && meNavAgent.stoppingDistance >= minimumStopDistance && meNavAgent.stoppingDistance <= maximumStopDistance)
            return;

        //Find a random number between the specified ranges
        //Send to the navmesh agent for future check of distance getting close enough to activate state
        meNavAgent.stoppingDistance = UnityEngine.Random.Range(minimumStopDistance, maximumStopDistance);
    }
    //The logic used to set destinations
    private void AINavigationHandler()
    {
        if (!navAIEnabled || blockNavAI || !meNavAgent.enabled || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        // This only searches when there is no current destination. An existing target is kept
        // until the checks below reject it.
        FindAINavigationDestination();

        //nothing to navigate to
        if (currentNavAIDestination == null)
            return;

        //first condition is that the targets still within our line of sight and still active in hierarchy
        //second condition is that the targets not passed our search radius
        if (!AINavigationEntityInSight(currentNavAIDestination) || (Vector3.Distance(currentNavAIDestination.transform.position, meTransform.position) > destinationSearchRadius) || !currentNavAIDestination.gameObject.activeInHierarchy)
        {
            //only want to clear destination if we are in the process of navigating
            if (navAIDestinationSet)
            {
                ClearAINavigationDestination();
                //as we've cleared the destination we need to find a new one to prevent issues with hovering at position
                FindAINavigationDestination();
                //if we still don't have a destination we'll startup wander if required
                if (currentNavAIDestination == null)
                {
                    if (navAIToggleIdleMode)
                        StartCoroutine(ToggleIdleMode(true));
                    return;
                }
            }
        }

        //if a destination has not been set
        if (!navAIDestinationSet)
        {
            AINavigationSetStoppingDistance();

            //check if our destination is an idle trigger, if it is we want to go into idle mode
            if (navAIToggleIdleMode)
            {
                // The destination's tags decide idle mode. A tagged destination turns idle on, and
                // anything else turns it off.
                if (navAITriggerIdleModeForTags.Count > 0 && ObjectHasTag(currentNavAIDestination.gameObject, ConvertTags(meEntity, navAITriggerIdleModeForTags)))
                    StartCoroutine(ToggleIdleMode(true));
                else
                    StartCoroutine(ToggleIdleMode(false));
            }

        }

        //this is to fix an issue when idle mode continues to target at location that was previously random, so we need to find the closest point on navmesh and warp there as the agent isnt.
        if (meNavAgent.enabled && !meNavAgent.isOnNavMesh)
        {
            if (UnityEngine.AI.NavMesh.SamplePosition(transform.position, out UnityEngine.AI.NavMeshHit hit, 5f, UnityEngine.AI.NavMesh.AllAreas))
            {
                //now move back to the navmesh or else SetDestination will fail
                meNavAgent.Warp(hit.position);
            }
        }

        //ready to go now, have set the destination to find
        meNavAgent.SetDestination(currentNavAIDestination.position);
        navAIDestinationSet = true;

        // Taking a real destination ends wandering, so the wander flag and animations are cleared.
        if (navAIWanderSet)
        {
            //clear the booleans for the wander
            navAIWanderSet = false;

            //no point listening for end animator as the animation is done through the navmesh
            EndAnimation(ControllerAnimationState.AINavWander, Ani);
            EndAnimationRunner(ControllerAnimationState.AINavWander, meEntity.animationRunner);
        }

        if (idleModeBeingToggled && navAIPreventMovementWhenSwitchingIdleMode)
        {
            // While idle mode is switching, speed is zeroed instead of setting isStopped, so the
            // agent keeps its path.
            meNavAgent.speed = 0f;
        }
        else if (AINavigationWithinStoppingDistance())
            AINavigationAtDestinationBehaviourManager();
        else if (navAIChangeDestinationMovingTowards && Vector3.Distance(meTransform.position, currentNavAIDestination.position) <= (navAIChangeDestinationMoveTowardsStartingDistance + 1))
        {
            //walk forward animation so we 'look' like the user is moving towards the target
            StartAnimation(ControllerAnimationState.AINavMoveForward, Ani);
            StartAnimationRunner(ControllerAnimationState.AINavMoveForward, meEntity.animationRunner);
            //this is important so we can see the difference in speed between walking forward and running towards (forward)
            meNavAgent.speed = moveForwardSpeed;
        }
        else
        {
            AINavigationStopDestinationBehaviours();

            //walk towards animation so we 'look' like the user is makeing their way to target
            StartAnimation(ControllerAnimationState.AINavMoveToDestination, Ani);
            StartAnimationRunner(ControllerAnimationState.AINavMoveToDestination, meEntity.animationRunner);
            meNavAgent.speed = speed;
        }

        if (meNavAgent.isStopped)               //Need to make sure this has been turned on so the entity moves
            meNavAgent.isStopped = false;
    }
    private bool AINavigationInProgress()
    {
        if (!navAIEnabled || !meNavAgent.enabled)
            return false;
        if (!navAIDestinationSet)
            return false;
        // Arrived only counts as not in progress when no approach, retreat or orbit behaviour is
        // running.
        if (AINavigationWithinStoppingDistance() && !navAIChangeDestinationMovingTowards && !navAIChangeDestinationMovingAway && !navAIRotateAroundDestination)
            return false;

        return true;
    }
    private void AINavigationTurnToDestination()
    {
        if (!navAIEnabled || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        //turn to face today, the agent doesn't include its y torotation so we need to add it manually
        if (navAIDestinationSet && alwaysFaceDestination && !IsActivatingAbility())
        {
            var target = currentNavAIDestination.transform.position - meTransform.position;
            //we only want the turn to be on the x and z axis
            target.y = 0;
            // The Lerp factor is a speed × deltaTime. At speed 5 and 60 fps, each frame closes
            // about 8% of the remaining angle. LookRotation of a zero vector, which happens when
            // standing on the destination, gives the identity rotation.
            meTransform.rotation = Quaternion.Lerp(meTransform.rotation, UnityEngine.Quaternion.LookRotation(target), faceDestinationTurnSpeed * Time.deltaTime);
        }
    }
    private void AINavigationAtDestinationBehaviourManager()
    {
        if (!navAIEnabled || blockNavAI || !meTransform.gameObject.activeInHierarchy)
            return;

        //movement should cease so kill the animations
        if (navAIStopAnimationTime == 0 || Time.time - navAIStopAnimationTime >= .5f)
        {
            EndAnimation(ControllerAnimationState.AINavMoveToDestination, Ani);
            EndAnimationRunner(ControllerAnimationState.AINavMoveToDestination, meEntity.animationRunner);

            navAIStopAnimationTime = Time.time;
        }

        if (IsActivatingAbility())
            return;

        if (!navAIDestinationSet || inIdleMode)
            return;

        //we're in our desired location, now we want to try do some wacky behaviours to make sure our destination is not static

        //first we want to select the point at which we will do any rotations
        if (navAIRotateAroundDestinationStartTime == 0)
            navAIRotateAroundDestinationStartTime = Time.time + UnityEngine.Random.Range(0, (rotationInterval + 10));

        //make sure we kill the destination move towards animations as we've reached it
        if (navAIChangeDestinationMovingTowards)
        {
            navAIChangeDestinationMovingTowards = false;

            EndAnimation(ControllerAnimationState.AINavMoveForward, Ani);
            EndAnimationRunner(ControllerAnimationState.AINavMoveForward, meEntity.animationRunner);
        }

        //time to rotate ?
        if (enableRotationBehaviour && DiceRoll(0, 49) && (Time.time - navAIRotateAroundDestinationStartTime) > (rotationInterval + navAIRotateAroundDestinationDuration))
        {
            navAIRotateAroundDestination = true;
            navAIRotateAroundDestinationStartTime = Time.time;
            navAIRotateAroundDestinationDuration = UnityEngine.Random.Range(rotationMinDuration, rotationMaxDuration);
        }

        //we need to affect the distance from the destination
        if (enableDistanceBehaviour && DiceRoll(50, 100) && (Time.time - navAIChangeDestinationDistanceStartTime) > distanceChangeInterval)
        {
            //we call this part so we wont have to process the distance change regardless of which distance it is to affect the interval
            navAIChangeDestinationDistanceStartTime = Time.time;

            bool validDest = true;
            // The loop ends on a break or when one of the two dice branches sets validDest false.
            // If neither dice roll passes in a pass, the loop rolls again.
            while (validDest)
            {
                //we walk towards a destination
                if (DiceRoll(0, 49))
                {
                    //no point in straying on a new stopping distance that doesn't exist, just use the same stopping distance again
                    if (meNavAgent.stoppingDistance == minimumStopDistance)
                        break;

                    //this will be the new stopping destination, somewhere between current stopping distance and our min stopping distnace, so we know that we're going to go closer to it
                    meNavAgent.stoppingDistance = UnityEngine.Random.Range(meNavAgent.stoppingDistance, minimumStopDistance);

                    //here we set the destinaiton that we arent at any max closeness, so we walk forward
                    navAIChangeDestinationMovingTowards = true;

                    //walk forward animation so we 'look' like the user is moving towards the target
                    StartAnimation(ControllerAnimationState.AINavMoveForward, Ani);
                    StartAnimationRunner(ControllerAnimationState.AINavMoveForward, meEntity.animationRunner);

                    //we keep track of the start distance from our destination so we know when to stop our walk forward
                    navAIChangeDestinationMoveTowardsStartingDistance = Vector3.Distance(meTransform.position, currentNavAIDestination.position);

                    //no need to get a new random value when we're into this part
                    validDest = false;
                }
                //we move back
                if (DiceRoll(50, 100) && validDest)
                {
                    //no point in straying on a new stopping distance that doesn't exist, just use the same stopping distance again
                    if (meNavAgent.stoppingDistance == maximumStopDistance)
                        break;

                    //this. unlike the forward movements, does not need to do anything as the destination is controlled by stopping distance, it'll just be different each time it's caluclated; the closer the distance means the further away
                    meNavAgent.stoppingDistance = UnityEngine.Random.Range(meNavAgent.stoppingDistance, maximumStopDistance);

                    //we set that its moving backwards
                    navAIChangeDestinationMovingAway = true;
                    validDest = false;

                    //Animations are done elsewhere as need to start/stop based on distance from destination
                }
            }
        }
    }
    private void AINavigationRotateAroundDestination()
    {
        if (!navAIEnabled || blockNavAI || !navAIRotateAroundDestination || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        //turn off the destination rotation after our preset rotation duration has finished
        if (Time.time - navAIRotateAroundDestinationStartTime > navAIRotateAroundDestinationDuration)
        {
            navAIRotateAroundDestination = false;

            EndAnimation(navAIRotateAroundDirection == 1 ? ControllerAnimationState.AINavRotateRight : ControllerAnimationState.AINavRotateLeft, Ani);
            EndAnimationRunner(navAIRotateAroundDirection == 1 ? ControllerAnimationState.AINavRotateRight : ControllerAnimationState.AINavRotateLeft, meEntity.animationRunner);

            navAIRotateAroundDirection = 0;
        }

        //if there is a destination we need to go with it
        if (currentNavAIDestination == null || !navAIRotateAroundDestination)
            return;

        //if we calculated a random degree
        if (navAIRotateAroundDirection == 0)
        {
            //the true random degree of the right, this will vary between - and + based on the enum of that degree
            navAIRotateAroundDirection = UnityEngine.Random.Range(1, 3);
        }

        // A direction of 1 orbits around Vector3.down and 2 around Vector3.up, which matches the
        // RotateRight and RotateLeft animation states chosen below.
        transform.RotateAround(currentNavAIDestination.position, navAIRotateAroundDirection == 1 ? Vector3.down : Vector3.up, rotationSpeed * Time.deltaTime);

        //do our animations based on the rotation value
        StartAnimation(navAIRotateAroundDirection == 1 ? ControllerAnimationState.AINavRotateRight : ControllerAnimationState.AINavRotateLeft, Ani);
        StartAnimationRunner(navAIRotateAroundDirection == 1 ? ControllerAnimationState.AINavRotateRight : ControllerAnimationState.AINavRotateLeft, meEntity.animationRunner);
    }
    private void AINavigationMoveAwayFromDestination(bool ForceMoveAway = false)
    {
        if (!navAIEnabled || blockNavAI || (!navAIChangeDestinationMovingAway && !ForceMoveAway) ||
            currentNavAIDestination == null || !meTransform.gameObject.activeInHierarchy || IsActivatingAbility())
            return;

        //if we're forcing the entity to move away then we want to adjust the stopping distance explicitly
        if (ForceMoveAway && meNavAgent.stoppingDistance <= maximumStopDistance)
            meNavAgent.stoppingDistance += UnityEngine.Random.Range(0.5f, 6f);

        //calculate destination from current and destination, and use stopping distance as overall distance of destination we want to achive away from entity
        //we've moved far enough away from our last destination with the character, so we can return back to predefined destination
        if (Vector3.Distance(meTransform.position, currentNavAIDestination.position) >= meNavAgent.stoppingDistance - 2.5)
        {
            navAIChangeDestinationMovingAway = false;

            // This uses the same 0.5 s throttle as the arrival handler, because both share
            // navAIStopAnimationTime.
            if (navAIStopAnimationTime == 0 || Time.time - navAIStopAnimationTime >= .5f)
            {
                EndAnimation(ControllerAnimationState.AINavMoveBack, Ani);
                EndAnimationRunner(ControllerAnimationState.AINavMoveBack, meEntity.animationRunner);

                navAIStopAnimationTime = Time.time;
            }
        }
        //move in the opposite direction towards the 'destination'
        else
        {
            //we multiple to -1 as we want to get further away not closer
            transform.position = Vector3.MoveTowards(meTransform.position, currentNavAIDestination.position, -1.0f * moveBackSpeed * Time.deltaTime);

            //this is only done so when we've returned back towards our original destination, the animation has stopped, so the enemy walks backwards like you see in like Zelda : BOTW or TOW, the end of animation is called in the condition above
            StartAnimation(ControllerAnimationState.AINavMoveBack, Ani);
            StartAnimationRunner(ControllerAnimationState.AINavMoveBack, meEntity.animationRunner);
        }
    }
    private bool AINavigationEntityInSight(Transform Entity)
    {
        if (Entity == null)
            return false;

        //no need to go any further if the line of sight isn't required
        if (!lineOfSightRequired)
            return true;

        //if our destination is set don't worry about any further checks as we've already done them, this prevents the script from hanging when our destination is one behind a wall or something like a slope and no line of sight can be seen
        if (currentNavAIDestination != null && navAIDestinationSet)
            return true;

        //remaining distance needs to be available, so the nav mesh needs to be enabled
        if (meNavAgent.isActiveAndEnabled && meNavAgent.remainingDistance > lineOfSightRange)
            return false;

        //calc direction of entity we're interested in
        var Dir = (Entity.position - meTransform.position).normalized;
        //make sure desired entity is in 'front' and not behind us
        if (Vector3.Dot(Dir, meTransform.forward) >= .3)
        {
            //see if anything blocks the target
            if (Physics.Raycast(new Ray(meTransform.position + new Vector3(0, 1, 0), Dir), out RaycastHit hitdata) && hitdata.transform != Entity.transform)
                return false;

            return true;
        }

        return false;
    }
    //For future purposes if we have results that aren't appropriate or enough entities are returned we can do this
    private void AINavigationNewTargetInterval()
    {
        // Forcing a new search lets a current destination be replaced by the first match in tag
        // order.
        FindAINavigationDestination(true);
    }
    //Setting the new destination determiend by entity valiaiton given the desired tags
    private void FindAINavigationDestination(bool ForceNewDestination = false)
    {
        //if we already have a target and we aren't interim forcing a new destination than don't find a new one
        if (!ForceNewDestination && currentNavAIDestination != null)
            return;

        if (!navAIEnabled || blockNavAI || IsActivatingAbility())
            return;

        //find entities within range
        var entities = GetAllABCEntitiesInRange(meTransform.position, destinationSearchRadius, true);
        //remove ourself
        if (entities.Contains(meEntity))
            entities.Remove(meEntity);

        //start iterating through the entities to find a likley guy

        //create our cache list to check
        var destTags = destinationTags;
        //if we have the option enabled to randomize which target we will choose, we randomize the order
        if(randomizeDestinationTags)
            if (destTags.Count > 1)
            {
                // destTags refers to the same list as destinationTags, so the shuffle reorders the
                // configured list itself and the loop below sees the new order.
                for (var t = 0; t < destTags.Count; t++)
                {
                    var temp = destTags[t];
                    // Fisher-Yates shuffle: the swap index is drawn from t up to the last index,
                    // so each order is equally likely. Random.Range with ints excludes the upper
                    // bound, so Count stays a valid index.
                    var randomIndex = UnityEngine.Random.Range(t, destTags.Count);
                    destTags[t] = destTags[randomIndex];
                    destTags[randomIndex] = temp;
                }
            }

        //we start iterating through our tags to make sure we find the desired tag / entity that we want to focus on
        foreach (var destTag in ConvertTags(meEntity, destinationTags))
            foreach (var entity in entities)
            {
                //if character contains tag of interest and we're in line of sight
                if (ObjectHasTag(entity.gameObject, destTag) && AINavigationEntityInSight(entity.transform))
                {
                    //set hit entity as target and break so we stop going through the loop
                    currentNavAIDestination = entity.transform;
                    return;
                }
            }
    }
    private bool AINavigationWithinStoppingDistance()
    {
        var s = meNavAgent.stoppingDistance;

        //If the target we're following is not an enemy, give us a little bit of wiggle room when checking stopping distance so we dont keep rotating around our friends
        if (currentNavAIDestination != null &&
            !GetStaticABCEntity(currentNavAIDestination.gameObject).CanBeTargetedByObject(meEntity.gameObject)        //if we cant target the object there's a good chance that its a friend or team mate, whatever we're not interested in causing them bodily harm
            && s <= 7f                                                                                                 //for simplicity if the stopping distance is already 7 we dont want to be moving towards friends at all, so no point keeping the force wiggle room
            )
            s += 5f;

        // remainingDistance can read 0 before a path has been computed, so a destination whose
        // path is still pending does not count as reached.
        if (!meNavAgent.pathPending && (meNavAgent.remainingDistance <= s))
        {
            //if movement destination has been reached
            if (!meNavAgent.hasPath || !stopDistanceCheckVelocity || (stopDistanceCheckVelocity && meNavAgent.velocity.sqrMagnitude == 0f))
            {
                return true;
            }
        }

        return false;
    }
    #endregion
    #region Miscellaneous
    private void DisableHitRestrictsAbilityActivation()
    {
        //turn off render restriction on getting hit
        hitRestrictsAbilityActivation = false;

        AddToDiagnosticLog("Hit preventing casting has now been turned off for: " + gameObject.name);
    }
    private bool InRange(GameObject Target, float RangeMax)
    {
        if (Vector3.Distance(meTransform.position, Target.transform.position) <= RangeMax)
            return true;

        return false;
    }
    private bool FacingTargetCheck(GameObject Target)
    {
        //calc direction of entity we're interested in
        var Dir = (Target.transform.position - meTransform.position).normalized;
        //make sure desired entity is in 'front' and not behind us
        if (Vector3.Dot(Dir, meTransform.forward) >= .3)
            return true;

        return false;
    }
    private bool WaitingForNewTarget()
    {
        if (waitingOnNewTarget || waitingOnNewMouseTarget || waitingOnNewWorldTarget)
            return true;

        return false;
    }
    private void SetWorldTarget(GameObject Target, Vector3 Pos)
    {
        worldTargetObject = Target;
        worldTargetPosition = Pos;

        if (logWorldSelection)
            StartCoroutine(AddToAbilityLog("World Selected at: " + Pos));

        AddToDiagnosticLog("World Selected at: " + Pos);
    }
    private bool SetTarget(GameObject Target, bool SoftTargetEnabled = false, bool IgnoreRange = false, bool BypassTargeterLimits = false)
    {
        var tempEntity = GetStaticABCEntity(Target);

        // An entity with a state manager and zero health or less can't be chosen. Entities without
        // a state manager skip the health test.
        if (tempEntity.HasABCStateManager() && tempEntity.healthValue <= 0)
            return false;

        //Check Range
        if (!InRange(Target, targetSelectRange) && !IgnoreRange)
            return false;

        //Prevent selecting non-targeteable entity such as Attacker Surrounding Point
        if (Target.name.Contains("*_ABCSurroundingObject"))
            return false;


        //Alright, is this 'target' a soft target or are we going to execute now.
        if (SoftTargetEnabled || softTargetOverride)
        {
            // The old indicator is hidden before softTarget is reassigned, so it's removed from
            // the previous target.
            ShowSoftTargetIndicator(false);
            softTarget = Target;
            ShowSoftTargetIndicator(true, Target);

            if (softTargetSetRaiseEvent)
                meEntity.RaiseSoftTargetSetEvent(Target);


            if (logSoftTargetSelection)
                StartCoroutine(AddToAbilityLog("Selecting " + softTarget.name + " please press " + (softTargetConfirmInputType == InputType.Button ? softTargetConfirmButton : softTargetConfirmKey.ToString()) + " to confirm Target"));

            AddToDiagnosticLog("Selecting " + softTarget.name + " please press " + (softTargetConfirmInputType == InputType.Button ? softTargetConfirmButton : softTargetConfirmKey.ToString()) + " to confirm Target");
        }
        else
        {
            //we only want to select the target if it doesnt have more attackers than permitted on the entity
            var toBeTargeted = GetStaticABCEntity(Target);
            // When the target is full of attackers, this entity gives it up and backs off. This
            // makes the AI spread out rather than crowd the target.
            if (!BypassTargeterLimits && !toBeTargeted.CanBeTargetedByObject(meEntity.gameObject))
            {
                //if its our current target, we want to remove it as we're evading the target and have switched off from our current target.
                if (targetObject == Target)
                    RemoveTarget();

                //move away a little to keep trying to evade the target from the entity
                AINavigationMoveAwayFromDestination(true);

                StartCoroutine(AddToAbilityLog("Unable to target: " + Target.name + " as the entity already has the limited amount of targeters"));
                AddToDiagnosticLog("Unable to target: " + Target.name + " as the entity already has the limited amount of targeters");

                return false;
            }

            //have the move amount re-adjusted back to original behaviour as we've targeted our enemy.
            AINavigationSetStoppingDistance(true);

            if (softTarget != null)
                RemoveSoftTarget(false);

            ShowTargetIndicator(false);

            //if already had a target, then remove current target, so we can reassign it with new target.
            if (targetObject != null)
                GetStaticABCEntity(targetObject).RemoveObjectFromTargeterTracker(meEntity.gameObject);
            targetObject = Target;
            // With bypass on, this entity isn't counted against the target's limit.
            if (!BypassTargeterLimits)
                toBeTargeted.AddObjectToTargeterTracker(meEntity.gameObject);

            ShowTargetIndicator(true, Target);

            if (targetSelectRaiseEvent)
                meEntity.RaiseTargetSetEvent(Target);


            if (logTargetSelection)
                StartCoroutine(AddToAbilityLog("Selected Target: " + targetObject.name));

            AddToDiagnosticLog("Selected Target: " + targetObject.name);

            // A hard selection completes any pending target request. A soft target leaves it
            // pending until confirmed.
            waitingOnNewTarget = false;
        }

        return true;
    }
    #endregion
}
