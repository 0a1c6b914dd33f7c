/*
 * Runs an ability's activation path on coroutines that are all started on
 * ABC_Utilities.mbSurrogate. StartInitiating sets the initiation speed adjustment, can re-pick a
 * target, can wait for a key, and then starts ActivateInitiatingAesthetics without waiting for it.
 * That coroutine locks movement, defies gravity, moves the entity, shows graphics and plays
 * animations, then counts their durations down in 0.2-second steps. InitiateAbility waits a delay
 * measured in time or in animation progress, takes mana and ammo, and starts the cooldown. It then
 * either fires a raycast that applies effects to sorted, filtered hits, or creates projectiles at
 * the main and any additional starting positions. Most steps check AbilityActivationInterrupted,
 * and the aesthetics loop also compares its own start time with abilityActivationTime so that it
 * stops when a later activation begins.
 */
#pragma warning disable 0219, 0618
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine.UI;
using ComboTimeline;
using UnityEngine.Animations;

[System.Serializable]
public partial class ABC_Ability {
    // The running gravity defiance, kept so that a new one can stop it.
    IEnumerator defyGravityCoroutine;

    /// <summary>
    /// Opening stage of initiation. The retargeting and the key wait are awaited with yield return,
    /// so the aesthetics only start once both have finished. The last coroutine is started without
    /// yield, so this one ends at once while the aesthetics run on.
    /// </summary>
    IEnumerator StartInitiating(ABC_IEntity Originator)
    {
        if(AbilityActivationInterrupted())
        {
            yield break;
        }

        // The adjustment is a percentage. When global adjustments are ignored, 100 is used, and
        // the per-ability base adjustment is then the only one applied.
        if (!ignoreGlobalInitiatingSpeedAdjustments)
        {
            abilityCurrentInitiationSpeedAdjustment = Originator.GetAbilityGlobalInitiationSpeedAdjustment();
        }
        else
        {
            abilityCurrentInitiationSpeedAdjustment = 100;
        }

        // When the current target is one of the ability's own surrounding objects, it cannot stay
        // the target. For travel or start positions that depend on a target, the target is cleared
        // on the ability and on the entity, and then picked again.
        if (includeSurroundingObject && surroundingObjects.Contains(target) && surroundingObjectTarget)
        {
            if (travelType == TravelType.SelectedTarget || travelType == TravelType.NearestTag || startingPosition == StartingPosition.Target)
            {
                target = null;
                Originator.RemoveTarget();

                // The call is awaited so that target is set again before the key wait or the
                // aesthetics read it.
                yield return ABC_Utilities.mbSurrogate.StartCoroutine(EstablishTargets(Originator, false, true));
            }
        }

        if(waitForKeyBeforeInitiating)
        {
            yield return ABC_Utilities.mbSurrogate.StartCoroutine(WaitForInitiatingKey(Originator));
        }

        ABC_Utilities.mbSurrogate.StartCoroutine(ActivateInitiatingAesthetics(Originator));
    }

    IEnumerator ActivateInitiatingAesthetics(ABC_IEntity Originator)
    {
        if (AbilityActivationInterrupted())
        {
            yield break;
        }

        // Kept outside the if block so the interruption cleanup at the end can destroy the
        // initiating graphic.
        GameObject initiatingObj = null;

        if (useInitiatingAesthetics && !AbilityActivationInterrupted())
        {
            Originator.AddToDiagnosticLog("Initiating " + name);
            RotateOriginatorToTarget(Originator);

            // Example: a runner clip of 1.0 s with a 0.2 s delay gives 1.2. With an animator
            // duration of 0.8, and stopMovementOnInitiateDuration at 0, movement is held for
            // max(1.2, 0.8) + 0.07 = 1.27 s before the initiating adjustments are applied.
            float animationRunnerDuration = (initiatingAnimationRunnerClip.AnimationClip != null ? initiatingAnimationRunnerClipDuration : 0) + initiatingAnimationRunnerClipDelay;
            // An empty parameter name means no animator animation is played, so it adds no
            // duration.
            float animatorDuration = (initiatingAnimatorParameter != string.Empty ? initiatingAnimatorDuration : 0);
            float movementModifiersDuration = (stopMovementOnInitiateDuration > 0 ? stopMovementOnInitiateDuration : Mathf.Max(animationRunnerDuration, animatorDuration) + 0.07f);

            if (stopMovementOnInitiate)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(ToggleOriginatorsMovement(Originator, false, stopMovementOnInitiateFreezePosition, stopMovementOnInitiateDisableComponents, ModifyTimeByInitiatingAdjustments(Originator, movementModifiersDuration)));
            }

            if(stopMovementOnInitiateRaiseEvent)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(RaiseOriginatorsToggleMovementEvent(Originator, false, ModifyTimeByInitiatingAdjustments(Originator, movementModifiersDuration)));
            }

            // A zero or negative duration skips gravity defiance even when defyGravityInitiating
            // is set.
            if (defyGravityInitiating && defyGravityInitiatingDuration > 0)
            {
                // Any running gravity defiance is stopped before a new one is started.
                if (defyGravityCoroutine != null)
                    ABC_Utilities.mbSurrogate.StopCoroutine(defyGravityCoroutine);
                // The enumerator is stored in the field in the same expression, so the next
                // initiation can stop this exact run.
                ABC_Utilities.mbSurrogate.StartCoroutine(defyGravityCoroutine = DefyOriginatorGravity(Originator, ModifyTimeByInitiatingAdjustments(Originator, defyGravityInitiatingDuration), defyGravityInitiatingRaiseEvent));
            }

            if (moveSelfWhenInitiating)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(Originator.MoveSelfByOffset(moveSelfInitiatingOffset, moveSelfInitiatingForwardOffset, moveSelfInitiatingRightOffset,
                                                                                     ModifyTimeByInitiatingAdjustments(Originator, moveSelfInitiatingDuration), ModifyTimeByInitiatingAdjustments(Originator, moveSelfInitiatingDelay)));
            }

            if (moveSelfToTargetWhenInitiating)
            {
                // The entity to move toward is chosen in this order: the ability's target, then
                // the entity's target, then its soft target.
                GameObject selfToTarget = target;

                if (selfToTarget == null)
                {
                    selfToTarget = Originator.target;
                }

                if (selfToTarget == null)
                {
                    selfToTarget = Originator.softTarget;
                }

                // The mouse position is used only when there is no target and the no-target
                // behaviour is MousePosition. Any other behaviour leaves the entity in place.
                if (selfToTarget == null && noTargetRotateBehaviour == AbilityNoTargetRotateBehaviour.MousePosition)
                {
                    Vector3 targetPosition = GetMousePosition(Originator);

                    // The entity's own height is kept, so the move runs on the horizontal plane
                    // toward the point under the mouse.
                    ABC_Utilities.mbSurrogate.StartCoroutine(Originator.MoveSelfToPosition(new Vector3(targetPosition.x, Originator.transform.position.y, targetPosition.z),
                                                                                           moveSelfToTargetInitiatingOffset, moveSelfToTargetInitiatingForwardOffset, moveSelfToTargetInitiatingRightOffset,
                                                                                           ModifyTimeByInitiatingAdjustments(Originator, moveSelfToTargetInitiatingDuration), ModifyTimeByInitiatingAdjustments(Originator, moveSelfToTargetInitiatingDelay)));
                }
                else if (selfToTarget != null)
                {
                    // Example: with a stop distance of 2, the move only starts when the target is
                    // more than 2.5 units away. This stops small corrective moves when the entity
                    // is already close.
                    if (Vector3.Distance(Originator.transform.position, selfToTarget.transform.position) > moveSelfToTargetInitiatingStopDistance + 0.5f)
                    {
                        ABC_Utilities.mbSurrogate.StartCoroutine(Originator.MoveSelfToObject(selfToTarget, moveSelfToTargetInitiatingStopDistance,
                                                                                             moveSelfToTargetInitiatingOffset, moveSelfToTargetInitiatingForwardOffset, moveSelfToTargetInitiatingRightOffset,
                                                                                     ModifyTimeByInitiatingAdjustments(Originator, moveSelfToTargetInitiatingDuration), ModifyTimeByInitiatingAdjustments(Originator, moveSelfToTargetInitiatingDelay)));
                    }
                }
            }

            initiatingObj = ActivateGraphic(Originator, AbilityGraphicType.Initiating);

            // Runners are collected from the entity, the scroll graphic and any equipped weapons,
            // so that the countdown below can end the same set it started.
            List<ABC_AnimationsRunner> animationRunners = new List<ABC_AnimationsRunner>();

            if (initiatingAnimationRunnerOnEntity)
            {
                animationRunners.Add(Originator.animationRunner);
            }

            if (initiatingAnimationRunnerOnScrollGraphic)
            {
                animationRunners.Add(GetCurrentScrollAbilityAnimationRunner(Originator));
            }

            if (initiatingAnimationRunnerOnWeapon)
            {
                animationRunners.AddRange(Originator.GetCurrentEquippedWeaponAnimationRunners());
            }

            foreach (ABC_AnimationsRunner animationRunner in animationRunners)
            {
                StartAnimationRunner(AbilityAnimationState.Initiate, animationRunner);
            }

            List<Animator> animators = new List<Animator>();

            if (initiatingAnimateOnEntity)
            {
                animators.Add(Originator.animator);
            }

            if (initiatingAnimateOnScrollGraphic)
            {
                animators.Add(GetCurrentScrollAbilityAnimator(Originator));
            }

            if (initiatingAnimateOnWeapon)
            {
                animators.AddRange(Originator.GetCurrentEquippedWeaponAnimators());
            }

            foreach (Animator animator in animators)
            {
                StartAnimation(AbilityAnimationState.Initiate, animator);
            }

            // Stamps this run. The same stamp is passed to ModifyAnimatorSpeed and is checked
            // against abilityActivationTime in the loop.
            float functionRequestTime = Time.time;

            // This reduces to: not a toggle ability, or able to cast while toggled, or not
            // repeating the initiating animation while toggled. Only then are the durations timed
            // and the animator speed changed.
            if ((abilityToggle == AbilityToggle.None) ||
                (abilityToggle != AbilityToggle.None && (canCastWhenToggled || !repeatInitiatingAnimationWhilstToggled)))
            {
                // The base adjustment scales a unit value, and the current global adjustment then
                // scales that result. The final speed is applied under this run's stamp and is
                // reset to 1 at the end.
                float univeralDurationAdjustment = ABC_Utilities.PercentageOfValue(abilityInitiatingBaseSpeedAdjustment, 1);
                Originator.ModifyAnimatorSpeed(functionRequestTime, ABC_Utilities.PercentageOfValue(abilityCurrentInitiationSpeedAdjustment, univeralDurationAdjustment));

                // A type of animation with no clip or parameter counts as complete from the start,
                // so its End call is never made.
                bool animationRunnerComplete = initiatingAnimationRunnerClip.AnimationClip == null;
                bool animatorComplete = initiatingAnimatorParameter == string.Empty;

                animationRunnerDuration = ModifyTimeByInitiatingAdjustments(Originator, animationRunnerDuration);
                animatorDuration = ModifyTimeByInitiatingAdjustments(Originator, animatorDuration);

                // The loop runs for the longer of the two durations, and each type is ended as
                // soon as its own counter reaches zero.
                float maxDuration = Mathf.Max(animationRunnerDuration, animatorDuration);
                float durationTracker = maxDuration;

                // Worked example: runner 1.2 and animator 0.5. The first tick waits 0.2, leaving
                // 1.0 and 0.3. The next waits 0.2, leaving 0.8 and 0.1. The next waits only the
                // 0.1 but still takes 0.2 away, so the animator reaches -0.1 and is ended. The
                // loop then goes on in 0.2 steps until the tracker reaches zero.
                while (durationTracker > 0)
                {
                    // Interruption zeroes all counters. This ends both animation types below and
                    // leaves the loop after the current pass.
                    if (AbilityActivationInterrupted())
                    {
                        animationRunnerDuration = 0;
                        animatorDuration = 0;
                        durationTracker = 0;
                    }
                    else if (Mathf.Min(animationRunnerDuration, animatorDuration) > 0 && Mathf.Min(animationRunnerDuration, animatorDuration) < 0.2f)
                    {
                        yield return new WaitForSeconds(Mathf.Min(animationRunnerDuration, animatorDuration));
                    }
                    else if (durationTracker < 0.2f)
                    {
                        yield return new WaitForSeconds(durationTracker);
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.2f);
                    }

                    // During hit stop the countdown is frozen. The loop polls every 0.2 s until
                    // the hit stop ends and then waits for the frame's end, and none of the
                    // counters are reduced on this pass.
                    if(hitStopCurrentlyActive)
                    {
                        while(hitStopCurrentlyActive)
                        {
                            yield return new WaitForSeconds(0.2f);
                        }

                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        animationRunnerDuration -= 0.2f;
                        animatorDuration -= 0.2f;
                        durationTracker -= 0.2f;
                    }

                    // A newer activation has set abilityActivationTime after this run began. This
                    // coroutine exits at once and skips its own animation ends and speed reset.
                    if(functionRequestTime < abilityActivationTime)
                    {
                        yield break;
                    }

                    if (animationRunnerDuration <= 0 && !animationRunnerComplete)
                    {
                        animationRunnerComplete = true;
                        foreach(var animationRunner in animationRunners)
                        {
                            EndAnimationRunner(AbilityAnimationState.Initiate, animationRunner);
                        }
                    }

                    if (animatorDuration <= 0 && !animatorComplete)
                    {
                        animatorComplete = true;
                        foreach(Animator animator in animators)
                        {
                            EndAnimation(AbilityAnimationState.Initiate, animator);
                        }
                    }
                }

                // Movement is only given back early here when the ability was interrupted.
                // Otherwise the timed lock started above lifts itself after its duration.
                if(AbilityActivationInterrupted())
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(ToggleOriginatorsMovement(Originator, true, stopMovementOnInitiateFreezePosition, stopMovementOnInitiateDisableComponents));
                }

                if(AbilityActivationInterrupted())
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(RaiseOriginatorsToggleMovementEvent(Originator));
                }

                // A short pause before the animator speed is set back to normal for this run's
                // stamp.
                yield return new WaitForSeconds(0.1f);
                Originator.ModifyAnimatorSpeed(functionRequestTime, 1);
            }
        }

        // This runs whether or not the aesthetics were used. The initiating graphic is destroyed
        // with no delay, and any self-move started above is stopped.
        if(AbilityActivationInterrupted())
        {
            if (initiatingObj != null)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(initiatingObj, 0, false));
            }

            if (Originator.LogInformationAbout(LoggingType.AbilityInterruption))
            {
                Originator.AddToAbilityLog("initiating interupted " + name + " will not fire");
            }

            if (moveSelfWhenInitiating)
            {
                Originator.StopMoveSelf();
            }
        }
        
    }

    /// <summary>
    /// Polls once per frame until one of three things happens: the activation is interrupted, the
    /// key is pressed (onKeyPress), or the key is released while onKeyDown is set. The player
    /// number comes from the entity's ABC_Controller.
    /// </summary>
    IEnumerator WaitForInitiatingKey(ABC_IEntity Originator)
    {
        bool waitingOnKeyForInitiating = true;
        // The fixed 0.1 s comes before the configured delay, so the press that started the ability
        // is not read as the confirming press.
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForSeconds(waitForKeyBeforeInitiatingDelay);

        while(waitingOnKeyForInitiating)
        {
            if(AbilityActivationInterrupted() || (onKeyPress && ButtonPressed(AbilityButtonPressState.WaitBeforeInitiating, AbillityButtonPressType.Press, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)) || (onKeyDown && !ButtonPressed(AbilityButtonPressState.WaitBeforeInitiating, AbillityButtonPressType.Hold, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)))
            {
                // When target changes are allowed, SelectedTarget and ToWorld abilities pick their
                // targets again at the moment of confirmation, and the call is awaited before the
                // target check below.
                if(waitForKeyAllowChangeOfTarget)
                {
                    if (travelType == TravelType.SelectedTarget || travelType == TravelType.ToWorld)
                    {
                        yield return ABC_Utilities.mbSurrogate.StartCoroutine(EstablishTargets(Originator, false));
                    }
                }

                // When a target is required and none has been chosen, the loop keeps waiting for a
                // new target, a frame at a time.
                if (target != null || ((travelType != TravelType.SelectedTarget && startingPosition != StartingPosition.Target) || AbilityActivationInterrupted()))
                {
                    // The wait ends once a target exists, or when the ability needs no target, or
                    // when it has been interrupted.
                    waitingOnKeyForInitiating = false;
                }
                else
                {
                    if (Originator.LogInformationAbout(LoggingType.AbilityActivation))
                    {
                        Originator.AddToAbilityLog("Please select new target");
                    }
                    yield return null;
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Firing stage. Global effects start first, then the delay before firing, then costs and
    /// cooldown, and then the raycast or the projectiles.
    /// </summary>
    IEnumerator InitiateAbility(ABC_IEntity Originator)
    {
        if (modifyGameSpeedOnInitiation)
        {
            // An empty required-tag list applies the game speed change for any entity. Otherwise
            // the entity must carry one of the converted tags. The camera shake below uses the
            // same rule.
            if(globalImpactRequiredTag.Count == 0 || (globalImpactRequiredTag.Count > 0 && ABC_Utilities.ObjectHasTag(Originator.gameObject, ABC_Utilities.ConvertTags(Originator, globalImpactRequiredTag))))
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(ABC_Utilities.ModifyGameSpeed(modifyGameSpeedOnInitiationSpeedFactor, modifyGameSpeedOnInitiationDuration, modifyGameSpeedOnInitiationDelay));
            }
        }

        if (shakeCameraOnInitiation)
        {
            if (globalImpactRequiredTag.Count == 0 || (globalImpactRequiredTag.Count > 0 && ABC_Utilities.ObjectHasTag(Originator.gameObject, ABC_Utilities.ConvertTags(Originator, globalImpactRequiredTag))))
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(Originator.ShakeCamera(shakeCameraOnInitiationDuration, shakeCameraOnInitiationAmount, shakeCameraOnInitiationSpeed, shakeCameraOnInitiationDelay));
            }
        }

        switch(intiatingProjectileDelayType)
        {
            case AbilityInitiationDelayType.AtTime:
                // Delays of 0.3 s or more are waited in one-second chunks, with interruption
                // checked before each chunk. Example: 2.5 s waits 1, then 1, then 0.5. Shorter
                // delays are a single wait with no interruption check.
                float adjustedDelayTime = ModifyTimeByInitiatingAdjustments(Originator, delayBetweenInitiatingAndProjectile);
                
                if (adjustedDelayTime >= 0.3f)
                {
                    float tracker = adjustedDelayTime;

                    while(tracker > 0)
                    {
                        if (AbilityActivationInterrupted())
                        {
                            break;
                        }

                        if(tracker < 1)
                        {
                            yield return new WaitForSeconds(tracker);
                        }
                        else
                        {
                            yield return new WaitForSeconds(1);
                        }

                        tracker -= 1;
                    }
                }
                else
                {
                    yield return new WaitForSeconds(adjustedDelayTime);
                }
                break;
            case AbilityInitiationDelayType.AtAnimationPercentage:
                // The progress delay is skipped when the entity has no Animator. When the ability
                // has a runner clip, the runner's progress is read instead of the Animator's.
                ABC_AnimationsRunner aniRunner = Originator.animationRunner;
                Animator animator = Originator.animator;

                if (animator != null)
                {
                    float animationProgressPercentage = 0;

                    while (animationProgressPercentage < 100)
                    {
                        if (AbilityActivationInterrupted())
                        {
                            break;
                        }

                        if (initiatingAnimationRunnerClip.AnimationClip != null)
                        {
                            animationProgressPercentage = aniRunner.GetCurrentAnimationProgress();
                        }
                        else
                        {
                            // Only the fractional part of layer 0's normalized time is used, so
                            // the value wraps on a looping state. Example: 1.35 gives 35 percent.
                            animationProgressPercentage = (animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1) * 100;
                        }

                        // Firing happens once progress reaches the configured percentage. The loop
                        // then checks again at the end of each frame.
                        if (animationProgressPercentage >= initiatingProjectileDelayAnimationPercentage)
                        {
                            break;
                        }

                        yield return new WaitForEndOfFrame();
                    }
                }
                break;
            default:
                break;
        }

        // An interruption during the delay stops the ability here, before mana, ammo or cooldown
        // are charged.
        if (AbilityActivationInterrupted())
        {
            yield break;
        }

        if(Originator.LogInformationAbout(LoggingType.Initiating))
        {
            Originator.AddToAbilityLog("initiating " + name);
        }

        Originator.AdjustMana(-manaCost);

        if (UseAmmo)
        {
            if (useEquippedWeaponAmmo)
            {
                Originator.AdjustEquippedWeaponAmmo(-1);
            }
            else
            {
                AdjustAmmo(-1, Originator);
            }
        }

        // The flag is set even when the cooldown timer is not started. Raycasts start it at once
        // because they have no projectile whose end could start it later.
        abilityOnCooldown = true;
        if (!startRecastAfterAbilityEnd || abilityType == AbilityType.RayCast)
        {
            ABC_Utilities.mbSurrogate.StartCoroutine(StartCooldown(Originator));
        }

        RotateOriginatorToTarget(Originator);

        // Clears the combo lock before firing. The raycast path sets it again for each object it
        // hits.
        SetComboLock(null);

        if(Originator.LogInformationAbout(LoggingType.AbilityActivation))
        {
            Originator.AddToAbilityLog("Activating " + name);
        }

        Originator.AddToDiagnosticLog("Activating Ability " + name);

        if (abilityType == AbilityType.RayCast)
        {
            InitiateRayCast(Originator);
        }
        else
        {
            yield return ABC_Utilities.mbSurrogate.StartCoroutine(InitiateProjectile(Originator));
        }
    }

    /// <summary>
    /// Builds one ray from the travel type, collects hits within the ability's length and layer,
    /// sorts them by distance, filters them, and applies effects to up to raycastHitAmount objects.
    /// </summary>
    void InitiateRayCast(ABC_IEntity Originator)
    {
        Ray objectRay;

        // Self travel applies the effects to the entity itself first. Because the chain below
        // starts with a new if, the forward ray in its final else is still cast afterwards.
        if (travelType == TravelType.Self)
        {
            Originator.AddToDiagnosticLog("Initiating Raycast to self: " + Originator.gameObject.name);
            ApplyAbilityEffectsToObject(Originator.gameObject, Originator, null, Originator.transform.position);
        }

        if (travelType == TravelType.Crosshair)
        {
            // The crosshair is read as a viewport point. When the ability does not start at the
            // camera centre, the ray is aimed again from the starting position toward whatever the
            // camera ray hits. If the camera ray hits nothing, the camera ray is kept.
            objectRay = Originator.Camera.ViewportPointToRay(Originator.crossHairPosition + selectedTargetOffset + GetMissChancePositionOffset(Originator));
            RaycastHit crosshairHitTest;

            if (startingPosition != StartingPosition.CameraCenter && Physics.Raycast(objectRay, out crosshairHitTest))
            {
                objectRay = new Ray(GetStartingPosition(Originator, AbilityStartPositionType.StartPosition), crosshairHitTest.point - GetStartingPosition(Originator, AbilityStartPositionType.StartPosition));
            }
        }
        else if(travelType == TravelType.MouseForward || travelType == TravelType.MouseTarget || travelType == TravelType.Mouse2D)
        {
            // Same as the crosshair branch, but the mouse is read as a screen point in pixels.
            objectRay = Originator.Camera.ScreenPointToRay(ABC_InputManager.GetMousePosition() + selectedTargetOffset + GetMissChancePositionOffset(Originator));
            RaycastHit mouseHitTest;

            if (startingPosition != StartingPosition.CameraCenter && Physics.Raycast(objectRay, out mouseHitTest))
            {
                objectRay = new Ray(GetStartingPosition(Originator, AbilityStartPositionType.StartPosition), mouseHitTest.point - GetStartingPosition(Originator, AbilityStartPositionType.StartPosition));
            }
        }
        else if (travelType == TravelType.SelectedTarget || travelType == TravelType.NearestTag)
        {
            objectRay = new Ray(GetStartingPosition(Originator, AbilityStartPositionType.StartPosition), GetTargetPosition(Originator) + GetMissChancePositionOffset(Originator) - GetStartingPosition(Originator, AbilityStartPositionType.StartPosition));
        }
        else
        {
            objectRay = new Ray(GetStartingPosition(Originator, AbilityStartPositionType.StartPosition), Originator.transform.forward + GetMissChancePositionOffset(Originator));
        }

        List<RaycastHit> rayCastedObjects = new List<RaycastHit>();
        
        // Multi-hit casts collect every hit of a sphere of rayCastRadius. Single-hit casts rely
        // only on the plain Raycast below.
        if (!rayCastSingleHit)
        {
            rayCastedObjects.AddRange(Physics.SphereCastAll(objectRay, rayCastRadius, rayCastLength, (int)affectLayer));
        }
        
        RaycastHit rayCastHit;

        // This runs in both modes. When it hits, any terrain entry in the list has its point
        // replaced by this ray's exact hit point. When it misses, the sphere hits are kept as they
        // are.
        if (Physics.Raycast(objectRay, out rayCastHit, rayCastLength, (int)affectLayer))
        {
            if (rayCastSingleHit)
            {
                rayCastedObjects.Add(rayCastHit);
            }

            int terrainHitCount = Terrain.activeTerrain == null ? 0 : rayCastedObjects.Where(h => h.transform.gameObject == Terrain.activeTerrain.transform.gameObject).Count();
            
            if (terrainHitCount > 0)
            {
                RaycastHit tempTerrainHit = rayCastedObjects.Where(h => h.transform.gameObject == Terrain.activeTerrain.transform.gameObject).FirstOrDefault();
                tempTerrainHit.point = rayCastHit.point;
                rayCastedObjects[rayCastedObjects.FindIndex(h => h.transform.gameObject == Terrain.activeTerrain.transform.gameObject)] = tempTerrainHit;
            }
        }
        if (rayCastedObjects.Count == 0)
        {
            return;
        }

        // Sorting by distance from the ray's origin means the hit limit and the blocking stop
        // below act on the nearest objects first.
        rayCastedObjects = rayCastedObjects.OrderBy(x => Vector3.Distance(objectRay.origin, x.point)).ToList();

        List<int> objectsToEffect = new List<int>();

        for (int i = 0; i < rayCastedObjects.Count; i++)
        {
            // A raycastHitAmount of zero or less means no limit. Example: with 2, the loop stops
            // once two objects have passed all filters.
            if(raycastHitAmount > 0 && objectsToEffect.Count == raycastHitAmount)
            {
                break;
            }

            // The entity's own colliders and its children are never hit.
            if (!rayCastedObjects[i].transform.IsChildOf(Originator.transform))
            {
                if (raycastIgnoreTerrain && Terrain.activeTerrain != null)
                {
                    if (rayCastedObjects[i].transform.gameObject == Terrain.activeTerrain.transform.gameObject)
                    {
                        continue;
                    }
                }

                // Objects whose name contains "ABC*_" are skipped entirely, with no graphic and no
                // blocking.
                if (!rayCastedObjects[i].transform.gameObject.name.Contains("ABC*_"))
                {
                    // The end graphic appears at every hit that reaches this point, including hits
                    // that are later dropped by the tag filters.
                    ActivateGraphicAtPosition(AbilityPositionGraphicType.End, rayCastedObjects[i].point);
                    ABC_IEntity hitObject = ABC_Utilities.GetStaticABCEntity(rayCastedObjects[i].transform.gameObject);

                    // An object with no ABC state manager is never affected. If the raycast is
                    // blockable, it also ends the scan, so nothing further along the ray is hit.
                    if (!hitObject.HasABCStateManager())
                    {
                        if (raycastBlockable)
                        {
                            break;
                        }
                    }
                    else if (!hitObject.ignoringAbilityCollision || overrideIgnoreAbilityCollision)
                    {
                        if (abilityIgnoreTag.Count > 0)
                        {
                            if (ABC_Utilities.ObjectHasTag(rayCastedObjects[i].transform.gameObject, ABC_Utilities.ConvertTags(Originator, abilityIgnoreTag)))
                            {
                                continue;
                            }
                        }

                        if (abilityRequiredTag.Count > 0)
                        {
                            if (!ABC_Utilities.ObjectHasTag(rayCastedObjects[i].transform.gameObject, ABC_Utilities.ConvertTags(Originator, abilityRequiredTag)))
                            {
                                continue;
                            }
                        }

                        // Indices are stored rather than hits, so the loop below can read both the
                        // collider and the point of each hit.
                        objectsToEffect.Add(i);
                    }
                }
            }
        }

        if(objectsToEffect.Count == 0)
        {
            return;
        }

        // The collision event is raised only once per cast, and only when at least one object will
        // be affected.
        Originator.EnableOriginatorsAbilitiesAfterEvent(abilityID, AbilityEvent.Collision);

        foreach(int objectIndex in objectsToEffect)
        {
            SetComboLock(rayCastedObjects[objectIndex].collider.gameObject);
            Originator.AddToDiagnosticLog(name + " raycast hit: " + rayCastedObjects[objectIndex].transform.name);
            // Effects go to the collider's own GameObject. This can differ from the hit's
            // transform when the collider sits under a Rigidbody on another object.
            ApplyAbilityEffectsToObject(rayCastedObjects[objectIndex].collider.gameObject, Originator, null, rayCastedObjects[objectIndex].point);
        }
    }

    /// <summary>
    /// The main projectile is created at once. Each additional starting position then waits its own
    /// delay in turn, so the delays add up. Example: two additional positions with 0.5 s each fire
    /// at about 0.5 s and 1.0 s.
    /// </summary>
    IEnumerator InitiateProjectile(ABC_IEntity Originator)
    {
        // Unless the crosshair point was recorded when the ability was activated, it is taken now,
        // just before the projectiles are created.
        if(travelType == TravelType.Crosshair && !crossHairRecordTargetOnActivation)
        {
            rayCastTargetPosition = GetCrosshairRayCastPosition(Originator);
        }

        ABC_Utilities.mbSurrogate.StartCoroutine(CreateProjectile(Originator, CalculateProjectileStartPosition(Originator), startingPositionOffset, startingPositionForwardOffset, startingPositionRightOffset, 
                                                         GetStartingPositionObject(Originator, AbilityStartPositionType.StartPosition), startingRotation));

        for (int i = 0; i < additionalStartingPositions.Count(); i++)
        {
            switch (additionalStartingPositions[i].startingDelayType)
            {
                case AbilityInitiationDelayType.AtTime:
                    float adjustedDelayTime = ModifyTimeByInitiatingAdjustments(Originator, additionalStartingPositions[i].startingDelay);
                    float tracker = adjustedDelayTime;

                    // The delay ticks in 0.2 s steps and does not count down during hit stop. An
                    // interruption here stops this position and all positions after it.
                    while(tracker > 0)
                    {
                        if(tracker < 0.2f)
                        {
                            yield return new WaitForSeconds(tracker);
                        }
                        else
                        {
                            yield return new WaitForSeconds(0.2f);
                        }

                        if(AbilityActivationInterrupted())
                        {
                            yield break;
                        }

                        if(!hitStopCurrentlyActive)
                        {
                            tracker -= 0.2f;
                        }
                    }
                    break;
                case AbilityInitiationDelayType.AtAnimationPercentage:
                    ABC_AnimationsRunner aniRunner = Originator.animationRunner;
                    Animator animator = Originator.animator;

                    if (animator != null)
                    {
                        float animationProgressPercentage = 0;

                        while (animationProgressPercentage < 100)
                        {
                            // Unlike the timed delay, an interruption here only ends the wait. The
                            // projectile for this position is still created below.
                            if (AbilityActivationInterrupted())
                            {
                                break;
                            }

                            if (initiatingAnimationRunnerClip.AnimationClip != null)
                            {
                                animationProgressPercentage = aniRunner.GetCurrentAnimationProgress();
                            }
                            else
                            {
                                animationProgressPercentage = (animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1) * 100;
                            }

                            if (animationProgressPercentage >= additionalStartingPositions[i].startingDelayInitiatingAnimationPercentage)
                            {
                                break;
                            }

                            yield return new WaitForEndOfFrame();
                        }
                    }
                    break;
                default:
                    break;
            }

            // Randomising before each additional projectile lets NearestTag abilities spread their
            // projectiles over different tagged targets.
            if (travelType == TravelType.NearestTag && travelNearestTagRandomiseSearch)
            {
                RandomiseTagTargets();
            }


            ABC_Utilities.mbSurrogate.StartCoroutine(CreateProjectile(Originator, CalculateProjectileStartPosition(Originator, additionalStartingPositions[i]), additionalStartingPositions[i].startingPositionOffset, additionalStartingPositions[i].startingPositionForwardOffset,
                                                            additionalStartingPositions[i].startingPositionRightOffset,
                                                             GetStartingPositionObject(Originator, AbilityStartPositionType.AdditionalStartPosition, additionalStartingPositions[i]),
                                                             additionalStartingPositions[i].startingRotation));
        }
    }

    /// <summary>
    /// Projectiles appear at the starting position when targetTravel is set, or when the travel
    /// type is not one that is aimed at a target. Otherwise they appear at the target position. For
    /// example, ToWorld without targetTravel appears at the target.
    /// </summary>
    Vector3 CalculateProjectileStartPosition(ABC_IEntity Originator, AdditionalStartingPosition AdditionalStartPosition = null)
    {
        Vector3 startingPosition = new Vector3();
        if (targetTravel || (travelType != TravelType.SelectedTarget && travelType != TravelType.NearestTag && travelType != TravelType.Self && travelType != TravelType.ToWorld && travelType != TravelType.MouseTarget && travelType != TravelType.Mouse2D && travelType != TravelType.Crosshair))
        {
            if (AdditionalStartPosition == null)
            {
                startingPosition = GetStartingPosition(Originator, AbilityStartPositionType.StartPosition);
            }
            else
            {
                startingPosition = GetStartingPosition(Originator, AbilityStartPositionType.AdditionalStartPosition, AdditionalStartPosition);
            }
        }
        else
        {
            startingPosition = GetTargetPosition(Originator);
        }

        return startingPosition;
    }

    /// <summary>
    /// Sets up one ability object fully while it is inactive and only then activates it, so its
    /// travel and projectile scripts are configured before it becomes active.
    /// </summary>
    IEnumerator CreateProjectile(ABC_IEntity Originator, Vector3 StartingPosition, Vector3 StartingPositionOffset, float StartingPositionForwardOffset, float StartingPositionRightOffset, GameObject StartingPositionObject, Vector3 StartingRotation)
    {
        GameObject projectileInstance = GetAbilityObject(Originator, StartingPosition);

        if(abilityType == AbilityType.Melee && !AbilityActivationInterrupted())
        {
            Originator.AddToActiveMeleeAbilities(this, projectileInstance);
        }

        ABC_Utilities.mbSurrogate.StartCoroutine(ActivateAbilityColliders(projectileInstance));

        Transform startingObjTransform = StartingPositionObject.transform;
        // The starting rotation is applied relative to the starting object's rotation. Example: an
        // object turned 90° on y with a starting rotation of (0, 45, 0) gives 135° on y.
        Quaternion projectileRotation = startingObjTransform.rotation * Quaternion.Euler(StartingRotation);

        projectileInstance.transform.rotation = projectileRotation;
        projectileInstance.transform.localRotation = projectileRotation;

        // Euler mode replaces the rotation above with the starting object's local angles plus the
        // starting rotation.
        if (setEulerRotation)
        {
            projectileInstance.transform.localEulerAngles = (startingObjTransform.localEulerAngles + StartingRotation);
        }

        // Melee objects, and non-travelling objects that travel with the caster, are parented to
        // the starting object so they follow it.
        if ((travelWithCaster && travelType == TravelType.NoTravel) || abilityType == AbilityType.Melee)
        {
            projectileInstance.transform.SetParent(StartingPositionObject.transform);
        }

        if (abilityToggle != AbilityToggle.None)
        {
            ToggleOn(Originator, projectileInstance);
        }

        ActivateTravelScript(projectileInstance, Originator, StartingPositionObject, StartingPositionOffset, StartingPositionForwardOffset, StartingPositionRightOffset);
        ActivateProjectileScript(projectileInstance, Originator);
        projectileInstance.SetActive(true);

        // Checked after activation, so the new object is included in the count. Example: with a
        // maximum of 3, creating a fourth destroys one through DestroyLongestActive. Only one
        // object is removed for each creation.
        if (limitActiveAtOnce && GetActiveCount(Originator) > maxActiveAtOnce)
        {
            DestroyLongestActive(Originator);
        }

        yield break;
    }

    /// <summary>
    /// Enables or disables every collider on the object and its children, including inactive ones,
    /// after an optional delay.
    /// </summary>
    IEnumerator ToggleObjectColliders(GameObject Obj, bool Enabled, float Delay = 0, bool SetAsTrigger = false)
    {
        if (Delay > 0)
        {
            yield return new WaitForSeconds(Delay);
        }

        // The object is checked after the delay because it may have been destroyed during the
        // wait.
        if (Obj == null) { yield break;  }

        Collider[] colliders = Obj.GetComponentsInChildren<Collider>(true);

        foreach(Collider c in colliders)
        {
            c.enabled = Enabled;

            // This can only make colliders triggers. A false value leaves each collider's trigger
            // setting unchanged.
            if(SetAsTrigger == true)
            {
                c.isTrigger = true;
            }
        }

        yield return null;
    }
    
}
