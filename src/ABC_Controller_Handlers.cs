/*
 * Runs the controller's input, weapon, blocking, targeting and AI handlers. Each handler reads
 * controls through ButtonPressed or ABC_InputManager, then acts by starting coroutines or changing
 * shared fields. The targeting handlers share targetObject, softTarget, the waiting-on-target
 * flags and CurrentTabTargets, so a target set by one handler can later be confirmed, tabbed away
 * from or removed by another. GenerateListOfAbilityInputComboKeys has to fill
 * abilityInputComboKeys and abilityLongestInputCombo before KeyInputRecorder can track presses
 * against them. Most player-input handlers return early when AI is enabled with
 * aiRestrictSystemTriggers, and AutoCastHandler then acts through AIRule entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using TiltFive;

public partial class ABC_Controller : MonoBehaviour
{
    /// <summary>
    /// Randomises ability positions
    /// </summary>
    private void RandomlySwapAbilityPositions()
    {
        List<ABC_Ability> entries = null;
        // The loop walks by index rather than foreach because entries are replaced during the
        // loop, and replacing a List element while a foreach is enumerating it makes the
        // enumerator throw.
        for (int i = 0; i < CurrentAbilities.Count(); i++)
        {
            ABC_Ability a = CurrentAbilities[i];

            if(a.abilityEnabled && a.randomlySwapAbilityPosition && !a.scrollAbility)
            {
                // A partner qualifies if it is enabled, swappable and not a scroll ability, and
                // shares a's trigger. That means the same key when the partner uses key input, or
                // the same keyButton when it uses button input. For example, with A, B and C all
                // on key Q, A's candidates are B and C.
                entries = CurrentAbilities.Where(other => other != a && other.randomlySwapAbilityPosition && other.abilityEnabled  &&
                                                      !other.scrollAbility && 
                                                     ((other.keyInputType == InputType.Key && other.key == a.key) || 
                                                       other.keyInputType == InputType.Button && other.keyButton == a.keyButton)).ToList();

                // The candidates leave out `a` itself, so a single one is already someone to swap
                // with.
                if(entries.Count >= 1)
                {
                    // The int overload of Random.Range excludes its upper bound, so any index from
                    // 0 to Count-1 can be picked.
                    ABC_Ability swapAbility = entries[UnityEngine.Random.Range(0, entries.Count)];
                    // Both positions are found by reference and then traded. For example, A at 0
                    // and B at 2 become B at 0 and A at 2. Because a moves to the partner's index,
                    // an ability moved further down the list is met again by the loop and may be
                    // swapped again.
                    int index1 = CurrentAbilities.FindIndex(other => other == a);
                    int index2 = CurrentAbilities.FindIndex(other => other == swapAbility);
                    CurrentAbilities[index2] = a;
                    CurrentAbilities[index1] = swapAbility;
                }
            }
        }
    }

    /// <summary>
    /// Sets up each ability group as defined in the list
    /// </summary>
    private IEnumerator SetupAbilityGroups(bool InitialSetup = true)
    {
        // With no groups the coroutine ends at once, without starting any group work.
        if(AbilityGroups.Count() == 0)
        {
            yield break;
        }

        foreach (AbilityGroup group in AbilityGroups)
        {
            // On initial setup the enable and disable coroutines are started without being waited
            // on. If a group has both flags set, both run side by side, and the enable one is
            // started first.
            if (InitialSetup)
            {
                if (group.enableGroupOnStart)
                {
                    StartCoroutine(group.EnableAllAbilitiesAndWeapons(meEntity, false));
                }

                if (group.disableGroupOnStart)
                {
                    StartCoroutine(group.DisableAllAbilitiesAndWeapons(meEntity, 0));
                }
            }
            else
            {
                // When not initial, each currently enabled group is re-applied. The disable is
                // yielded on so it finishes before the enable starts, and groups are processed one
                // after another.
                if (group.groupEnabled)
                {
                    yield return StartCoroutine(group.DisableAllAbilitiesAndWeapons(meEntity, 0));
                    yield return StartCoroutine(group.EnableAllAbilitiesAndWeapons(meEntity, false));
                }
            }

            // This runs in both modes, so each call to this coroutine starts another
            // points-over-time coroutine for every group.
            StartCoroutine(group.AdjustGroupPointsOverTime(meEntity));
        }
    }

    /// <summary>
    /// Generates a compiled list of all unique key inputs used by abilities
    /// </summary>
    private void GenerateListOfAbilityInputComboKeys()
    {
        // The list is cleared so keys from abilities no longer in CurrentAbilities drop out.
        // abilityLongestInputCombo is not reset here, so it keeps the largest count seen across
        // calls.
        abilityInputComboKeys.Clear();
        foreach (ABC_Ability a in CurrentAbilities)
        {
            List<KeyCode> input = a.GetKeyInputCombo();
            // For example, abilities with combos of 2 and 3 keys leave abilityLongestInputCombo at
            // 3, which KeyInputRecorder uses as the history length.
            if(input.Count > abilityLongestInputCombo)
            {
                abilityLongestInputCombo = input.Count();
            }

            foreach (KeyCode k in a.GetKeyInputCombo())
            {
                // The Contains check keeps the list free of duplicates. Combos Q,W and Q,E give
                // Q,W,E.
                if(!abilityInputComboKeys.Contains(k))
                {
                    abilityInputComboKeys.Add(k);
                }
            }
        }
    }

    private void KeyInputRecorder()
    {
        // While an ability is activating, no keys are recorded. The timer is still refreshed so
        // the history is not expired by the recycle check during the activation.
        if (IsActivatingAbility())
        {
            timeOfLastKeyInputRecorded = Time.time;
            return;
        }

        // The history is cleared once no key has been recorded for inputComboRecycleInterval
        // seconds. With an interval of 1 and a last press at t=5, the history is cleared at t=6 or
        // later.
        if((Time.time - timeOfLastKeyInputRecorded) >= inputComboRecycleInterval)
        {
            recordedKeyInputHistory.Clear();
        }

        // This is an early exit before testing each combo key individually.
        if (!ABC_InputManager.AnyKey())
        {
            return;
        }

        foreach (KeyCode k in abilityInputComboKeys)
        {
            if (ABC_InputManager.GetKeyDown(k, playerNumber))
            {
                // The history never grows past the longest combo. With a longest combo of 3,
                // history [A,B,C] plus a press of D becomes [D].
                if(recordedKeyInputHistory.Count >= abilityLongestInputCombo)
                {
                    recordedKeyInputHistory.Clear();
                }
                recordedKeyInputHistory.Add(k);
                // Each recorded key restarts the recycle window, so a combo only has to keep each
                // gap under the interval.
                timeOfLastKeyInputRecorded = Time.time;

                AddToDiagnosticLog("Current Tracked Input History: " + string.Join(" > ", recordedKeyInputHistory));
            }
        }
    }

    private void WeaponWatcher()
    {
        // AI-restricted or idle entities ignore weapon input entirely.
        if ((enableAI && aiRestrictSystemTriggers) || inIdleMode)
        {
            return;
        }

        // Nothing starts while weaponBeingToggled is set, so a new equip or drop cannot begin over
        // one in progress.
        if (CurrentWeapons.Count == 0 || weaponBeingToggled)
        {
            return;
        }

        // Next and previous are checked independently, so pressing both in the same call starts
        // both coroutines.
        if (nextWeapon && ButtonPressed(ControllerButtonPressState.NextWeapon, ControllerButtonPressType.Press, playerNumber))
        {
            StartCoroutine(EquipNextWeapon(false));
        }

        if (previousWeapon && ButtonPressed(ControllerButtonPressState.PreviousWeapon, ControllerButtonPressType.Press, playerNumber))
        {
            StartCoroutine(EquipPreviousWeapon(false));
        }


        // Each weapon tests its own equip trigger, and every weapon whose trigger fired starts an
        // EquipWeapon coroutine.
        foreach (Weapon w in CurrentWeapons)
        {
            if(w.EquipWeaponTriggered(playerNumber))
            {
                StartCoroutine(EquipWeapon(w));
            }
        }

        if (ButtonPressed(ControllerButtonPressState.DropCurrentWeapon, ControllerButtonPressType.Press, playerNumber))
        {
            StartCoroutine(DropCurrentWeapon(false));
        }
    }

    private void WeaponBlockAndParryWatcher()
    {
        if (CurrentWeapons.Count == 0)
        {
            return;
        }

        // Because && binds tighter than ||, this reads as: not AI, or AI without the restriction,
        // or auto-block is on. With auto-block on, blocking can start even for a restricted AI.
        if (!enableAI || enableAI && !aiRestrictSystemTriggers || autoWeaponBlock)
        {
            if (enableWeaponBlock && !isCurrentlyWeaponBlocking)
            {
                // Auto-block starts blocking with no button held. Otherwise the WeaponBlock button
                // must be held.
                if (autoWeaponBlock || ButtonPressed(ControllerButtonPressState.WeaponBlock, ControllerButtonPressType.Hold, playerNumber))
                {
                    StartWeaponBlocking();
                    // Returning here means parry is not checked in the same call that blocking
                    // starts.
                    return;
                }
            }
        }

        // Releasing the hold button stops blocking, but only when auto-block is off. Auto-blocking
        // is never stopped by this handler.
        if (enableWeaponBlock && isCurrentlyWeaponBlocking && !autoWeaponBlock && !ButtonPressed(ControllerButtonPressState.WeaponBlock, ControllerButtonPressType.Hold, playerNumber))
        {
            StopWeaponBlocking();
            return;
        }

        // Parry is only reached when blocking was neither started nor stopped in this call, and
        // only when player input is allowed.
        if (!enableAI || (enableAI && !aiRestrictSystemTriggers))
        {
            if (enableWeaponParry && ButtonPressed(ControllerButtonPressState.WeaponParry, ControllerButtonPressType.Press, playerNumber))
            {
                ActivateWeaponParry();
            }
        }
    }

    /// <summary>
    /// Each call adds the full blockDurabilityRegenPerSecond with no time scaling. The durability
    /// is then clamped between 0 and currentMaxBlockDurability.
    /// </summary>
    private void RegenBlockDurability()
    {
        // When regeneration is limited to non-blocking periods and the entity is blocking, the
        // method returns before regeneration and before the clamps.
        if (blockDurabilityRegenWhenNotBlocking && isCurrentlyWeaponBlocking)
        {
            return;
        }

        if (currentMaxBlockDurability > 0)
        {
            if (blockDurabilityRegenPerSecond > 0 && currentBlockDurability < currentMaxBlockDurability)
            {
                currentBlockDurability += blockDurabilityRegenPerSecond;
            }

            // For example, with a max of 100, a current value of 95 and regen of 10, the value
            // becomes 105 and is then clamped to 100.
            if (currentBlockDurability > currentMaxBlockDurability)
            {
                currentBlockDurability = currentMaxBlockDurability;
            }

            if (currentBlockDurability < 0)
            {
                currentBlockDurability = 0;
            }
        }
        else
        {
            // A max of 0 or less forces durability to 0 whatever its current value.
            currentBlockDurability = 0;
        }
    }

    private void AbilityGroupWatcher()
    {
        foreach (AbilityGroup ag in AbilityGroups)
        {
            // Each group is passed the entity and player number so it can run its own trigger and
            // state handling.
            ag.GroupHandler(meEntity, playerNumber);
        }
    }

    private void AbilityWatcher()
    {
        // In idle mode, ability input is ignored unless it is set to end idle mode.
        if (inIdleMode && !deactiveIdleModeOnAbilityInput)
        {
            return;
        }

        // A scroll ability button press ends idle mode before the abilities are tried below.
        if(inIdleMode && deactiveIdleModeOnAbilityInput && CurrentScrollAbilityButtonPressed(true))
        {
            StartCoroutine(SwitchIdleMode(true));
        }


        //Iterate through the abilities, check for non-AI triggered cases.
        foreach (ABC_Ability ability in CurrentAbilities)
        {
            // Passing false keeps each ability's own trigger check. Every ability is tried, so
            // more than one can activate in a single call.
            ActivateAbility(ability, false);
        }
    }
    
    /// <summary>
    /// Attempts to activate an ability
    /// </summary>
    /// <param name="Ability">The ability being activated</param>
    /// <param name="IgnoreTriggerCheck">If true, will skip the key trigger check</param>
    /// <param name="IgnoreActivationPermittedCheck">If true, will skip the activation permitted check</param>
    /// <param name="IgnoreComboCheck">If true, will skip the combo blocked check</param>
    private bool ActivateAbility(ABC_Ability Ability, bool IgnoreTriggerCheck =  false, bool IgnoreActivationPermittedCheck = false, bool IgnoreComboCheck = false)
    {
        bool returnAbilityActivated = false;

        // Ability.Activate performs the trigger, permission and combo checks unless the flags skip
        // them, and reports whether the activation went ahead.
        if (Ability.Activate(meEntity, IgnoreTriggerCheck, IgnoreActivationPermittedCheck, IgnoreComboCheck))
        {
            returnAbilityActivated = true;

            // A successful activation takes the entity out of idle mode.
            if (inIdleMode)
            {
                StartCoroutine(SwitchIdleMode(true));
            }

            // The timestamp is only updated on success, so failed attempts leave the time of the
            // last activation unchanged.
            timeOfLastAbilityActivation = Time.time;

        }

        return returnAbilityActivated;
    }

    private void AutoCastHandler()
    {
        //Set the AI Check Intermission for the first time.
        if(AICheckIntermission == 0)
        {
            // A value of 0 marks the intermission as unset. The first call picks a random wait
            // between the minimum and maximum.
            AICheckIntermission = UnityEngine.Random.Range(minimumAICheckIntermission, maximumAICheckIntermission);
        }

        // For example, with an intermission of 2.5 and the last AI action at t=10, every call
        // before t=12.5 returns here.
        if((Time.time - timeOfLastAIAction) < AICheckIntermission)
        {
            return;
        }

        if (!enableAI || IsActivatingAbility() || !canActivateAbilities)
        {
            return;
        }

        // Inactive rules are dropped, so only active rules are considered below.
        List<AIRule> activeRules = AIRules.Where(a => a.AIActive).ToList();

        if (randomizeAIRules && activeRules.Count > 1)
        {
            // This is a Fisher–Yates shuffle. Each position swaps with a random index from i to
            // Count-1, which gives every order of the rules a chance to be tried first.
            for (int i = 0; i < activeRules.Count; i++)
            {
                AIRule temp = activeRules[i];
                int randomIndex = UnityEngine.Random.Range(i, activeRules.Count);
                activeRules[i] = activeRules[randomIndex];
                activeRules[randomIndex] = temp;
            }
        }

        //Get a new selection of potentialTargets for AI once the retrieval intermission has passed
        if(potentialTargets.Count == 0 || (Time.time - timeOfLastAIPotentialTargetRetrieval) >= aiPotentialTargetRetrievalIntermission + UnityEngine.Random.Range(0, 0.8f))
        {
            potentialTargets = ABC_Utilities.GetAllABCEntitiesInRange(meTransform.position, maxAIRange, false);
            timeOfLastAIPotentialTargetRetrieval = Time.time;

            if(aiRandomizePotentialTargets && potentialTargets.Count > 1)
            {
                // The targets are shuffled the same way as the rules, so target checks below do
                // not always favour the same entity.
                for (int i = 0; i < potentialTargets.Count; i++)
                {
                    ABC_IEntity entity = potentialTargets[i];
                    int randomIndex = UnityEngine.Random.Range(i, potentialTargets.Count);
                    potentialTargets[i] = potentialTargets[randomIndex];
                    potentialTargets[randomIndex] = entity;
                }
            }



            //If we were in the process of navigating, move the Nav destination ahead of everything else
            if(currentNavAIDestination != null && navAIEnabled)
            {
                // Moving the navigation destination to index 0 makes it the first target tested by
                // each rule below.
                if(potentialTargets.Where(e => e.transform == currentNavAIDestination).Count() > 0)
                {
                    ABC_IEntity entity = potentialTargets.Where(e => e.transform == currentNavAIDestination).FirstOrDefault();
                    potentialTargets.Remove(entity);
                    potentialTargets.Insert(0, entity);
                }
            }


        }

        //Check for any AI rules we currently match the trigger conditions for
        foreach (AIRule rule in activeRules.Where(a => a.AIActive))
        {
            // A cooldown rule that has never fired starts its cooldown and is skipped. So it waits
            // one full cooldown before its first use.
            if(rule.AIEnableRuleCooldown && rule.AIRuleLastActivationTime == 0)
            {
                rule.ActivateRuleCoolDown();
                continue;
            }

            // For example, with a cooldown of 5 and a last activation at t=20, the rule is skipped
            // until after t=25.
            if (rule.AIEnableRuleCooldown && (Time.time - rule.AIRuleLastActivationTime) <= rule.AIRuleCurrentCooldown)
            {
                continue;
            }

            GameObject abilityTarget = null;
            bool canActivateWithoutTarget = rule.CanActivateWithoutTarget();

            if (!canActivateWithoutTarget)
            {
                // The first target in list order that meets the rule's conditions and finalises to
                // a non-null object is used, and the remaining targets are not checked.
                foreach (ABC_IEntity e in potentialTargets)
                {
                    if (rule.CorrectTargetConditions(e.gameObject, meEntity))
                    {
                        abilityTarget = rule.FinaliseTarget(e.gameObject, meEntity, potentialTargets);

                        if(abilityTarget != null)
                        {
                            break;
                        }
                    }
                }

                // If no target was found, the rule is skipped and the next active rule is tried.
                if(abilityTarget == null)
                {
                    continue;
                }
            }


            switch (rule.selectedAIAction)
            {
                case AIRule.AIAction.ActivateAbility:

                        //If we have a target, set our current target
                        if (!canActivateWithoutTarget)
                        {
                            // If the target cannot be set, the rule is skipped. The continue
                            // statements inside this switch move on to the next rule in the
                            // foreach.
                            if (!SetTarget(abilityTarget, false, true, rule.bypassTargetLimitations))
                            {
                                continue;
                            }
                        }

                        //Find the ability
                        ABC_Ability ability = FindAbility(rule.AIAbilityID);
                        if (ability == null)
                        {
                            continue;
                        }

                        //If ability is combo blocked, get the next combo ID
                        if (ability.IsComboBlocked(meEntity, false, true))
                        {
                            ability = FindAbility(meEntity.GetAbilityNextAvaliableComboID(ability.abilityID, true));
                            if (ability == null) //Will be null if no combo is available, or if set to persist
                            {
                                continue;
                            }
                        }

                        // The trigger and combo checks are skipped because the rule chose this
                        // ability, but the activation permitted check still runs.
                        if (!ActivateAbility(ability, true, false, true))
                        {
                            AddToDiagnosticLog("autoCast failed for " + gameObject.name + " AbilityID: " + ability.name + "  could not activate");
                            continue;
                        }

                        // The cooldown starts only after the last link of a combo chain, so later
                        // calls can keep casting the chain.
                        if (meEntity.IsAbilityLastInComboChain(ability.abilityID))
                        {
                            rule.ActivateRuleCoolDown();
                        }

                    break;

                case AIRule.AIAction.ActivateAbilityGroup:
                    // The rule is skipped when none of its listed groups exists in a disabled
                    // state, meaning there is nothing to enable.
                    if (AbilityGroups.Where(item => rule.AIActivateAbilityGroupIDs.Contains(item.groupID) && !item.groupEnabled).Count() == 0)
                    {
                        continue;
                    }

                    foreach (int id in rule.AIActivateAbilityGroupIDs)
                    {
                        EnableAbilityGroup(id);
                    }
                    rule.ActivateRuleCoolDown();
                    break;

                case AIRule.AIAction.ActivateBlocking:
                    if (!enableWeaponBlock || weaponBlockingDisabled || isCurrentlyWeaponBlocking)
                    {
                        continue;
                    }
                    // The block duration is a random float between the rule's minimum and maximum
                    // duration.
                    StartCoroutine(ActivateAutoWeaponBlock(UnityEngine.Random.Range(rule.AIBlockDurationMin, rule.AIBlockDurationMax), 5f));
                    rule.ActivateRuleCoolDown();
                    break;

                case AIRule.AIAction.EquipWeapon:
                    StartCoroutine(EquipWeapon(rule.AIWeaponID, false));
                    rule.ActivateRuleCoolDown();
                    break;
            }

            // This is reached only when an action went ahead, because every failure path uses
            // continue. The wait restarts with a fresh random intermission, and the break lets at
            // most one rule act per call.
            timeOfLastAIAction = Time.time;
            AICheckIntermission = UnityEngine.Random.Range(minimumAICheckIntermission, maximumAICheckIntermission);
            break;
        }
    }

    private void AutoTargetHandler()
    {
        // In Hold mode, releasing the auto-target button clears both the soft target and the hard
        // target.
        if (autoTargetType == AutoTargetType.Hold)
        {
            if(targetObject != null || softTarget != null)
            {
                if (!ButtonPressed(ControllerButtonPressState.AutoTarget, ControllerButtonPressType.Hold, playerNumber))
                {
                    RemoveSoftTarget(true);
                    RemoveTarget(true);
                }
            }
        }

        if(autoTargetType == AutoTargetType.Press)
        {
            if (targetObject != null || softTarget != null)
            {
                // In Press mode with a target held, a press clears both targets. The return stops
                // the same press from selecting a new target below.
                if(ButtonPressed(ControllerButtonPressState.AutoTarget, ControllerButtonPressType.Press, playerNumber))
                {
                    RemoveSoftTarget(true);
                    RemoveTarget(true);
                    return;
                }
            }
        }

        // Once a target is held, no new scan runs unless swapping to the closest target is
        // enabled.
        if ((targetObject != null || softTarget != null) && !autoTargetSwapClosest)
        {
            return;
        }

        // In Hold and Press modes, a scan happens only on the call where the button is pressed.
        // Other modes scan on every call that reaches this point.
        if((autoTargetType == AutoTargetType.Hold || autoTargetType == AutoTargetType.Press) && !ButtonPressed(ControllerButtonPressState.AutoTarget, ControllerButtonPressType.Press, playerNumber))
        { 
            return;
        }

        List<ABC_IEntity> entities = ABC_Utilities.GetAllABCEntitiesInRange(meTransform.position, targetSelectRange, true).ToList();

        foreach (ABC_IEntity e in entities)
        {
            // Entities that have a state manager and health at or below 0 are skipped.
            if(e.HasABCStateManager() && e.healthValue <= 0)
            {
                continue;
            }

            // This excludes the entity itself, the current hard and soft targets, inactive
            // objects, the active terrain, surrounding-object helpers and entities without a state
            // manager.
            if (e.gameObject == gameObject ||
               (e.gameObject == targetObject && targetObject != null) ||
               (e.gameObject == softTarget && softTarget != null) ||
               !e.gameObject.activeInHierarchy ||
              (Terrain.activeTerrain != null && Terrain.activeTerrain.transform.gameObject == e.gameObject) ||
               e.gameObject.name.Contains("*_ABCSurroundingObject") ||
               !e.HasABCStateManager())
            {
                continue;
            }

            // When swapping to the closest target, a candidate farther away than the current
            // target is skipped. The exception is when self-facing priority is on and the entity
            // is not facing that target. For example, a soft target at 3m makes a candidate at 5m
            // skipped unless both of those hold.
            if (autoTargetSwapClosest)
            {
                if (autoTargetSoftTarget && softTarget != null && Vector3.Distance(softTarget.transform.position, meTransform.position) < Vector3.Distance(e.gameObject.transform.position, meTransform.position))
                {
                    if (!autoTargetSelfFacing || (autoTargetSelfFacing && !autoTargetSwapClosestPrioritiseSelfFacing))
                    {
                        continue;
                    }

                    if (autoTargetSelfFacing && autoTargetSwapClosestPrioritiseSelfFacing && FacingTargetCheck(softTarget))
                    {
                        continue;
                    }
                }
                else if (!autoTargetSoftTarget && targetObject != null && Vector3.Distance(targetObject.transform.position, meTransform.position) < Vector3.Distance(e.gameObject.transform.position, meTransform.position))
                {
                    if (!autoTargetSelfFacing || (autoTargetSelfFacing && !autoTargetSwapClosestPrioritiseSelfFacing))
                    {
                        continue;
                    }

                    if (autoTargetSelfFacing && autoTargetSwapClosestPrioritiseSelfFacing && FacingTargetCheck(targetObject))
                    {
                        continue;
                    }
                }

            }

            // When tag-only is set, the candidate must carry one of the autoTargetTags after
            // ConvertTags.
            if (autoTargetTagOnly && !ABC_Utilities.ObjectHasTag(e.gameObject, ABC_Utilities.ConvertTags(meEntity, autoTargetTags)))
            {
                continue;
            }    

            if (autoTargetSelfFacing && !FacingTargetCheck(e.gameObject))
            {
                continue;
            }

            // The visibility test only applies when a Renderer is found in the candidate's
            // hierarchy. Objects without a renderer pass this check.
            if (autoTargetInCamera && e.gameObject.GetComponentInChildren<Renderer>() && !e.gameObject.GetComponentInChildren<Renderer>().isVisible)
            {
                continue;
            }

            // The first candidate that passes every check is set, as a soft target or a hard
            // target depending on autoTargetSoftTarget.
            SetTarget(e.gameObject, autoTargetSoftTarget);
            return;
        }
    }

    /// <summary>
    /// Handles how we get a target
    /// </summary>
    private void TargetSelectHandler()
    {
        if(enableAI && aiRestrictSystemTriggers)
        {
            return;
        }

        // In Mouse mode, a click only selects a target while WaitingForNewTarget reports true.
        if (targetSelectType == TargetSelectType.Mouse)
        {
            // Mouse
            if (WaitingForNewTarget() && ButtonPressed(ControllerButtonPressState.TargetClick, ControllerButtonPressType.Press, playerNumber))
            {
                GetTarget("click", TargetSelectType.Mouse);
            }
        }
        else
        {
            //Hover or click for target
            if (clickForTarget || waitingOnNewTarget)
            {
                // In the other modes, clicking selects a target when click selection is on or a
                // new target is awaited.
                if (ButtonPressed(ControllerButtonPressState.TargetClick, ControllerButtonPressType.Press, playerNumber))
                {
                    GetTarget("click", targetSelectType);
                }
            }

            // Hover selection runs on every call until a new target is awaited.
            if (hoverForTarget && !waitingOnNewTarget)
            {
                GetTarget("hover", targetSelectType);
            }
        }
    }

    private void TargetDeselectHandler()
    {
        //Deselect Target Handler
        if (targetObject == null)
        {
            return;
        }

        ABC_IEntity e = ABC_Utilities.GetStaticABCEntity(targetObject);

        // The hard target is dropped if it is inactive, out of targetSelectRange or dead. For a
        // non-AI entity, a ConfirmSoftTarget press also drops it.
        if (!targetObject.activeInHierarchy || !InRange(targetObject, targetSelectRange) ||
            (e.HasABCStateManager() && e.healthValue <= 0) ||
            (!enableAI && ButtonPressed(ControllerButtonPressState.ConfirmSoftTarget, ControllerButtonPressType.Press, playerNumber)))
        {
            RemoveTarget(false);
        }
    }

    private void SoftTargetHandler()
    {
        if (softTarget == null)
        {
            return;
        }

        //Deselect Soft Target Handler
        ABC_IEntity e = ABC_Utilities.GetStaticABCEntity(softTarget);

        // A soft target that is inactive, out of range or dead is removed.
        if (!softTarget.activeInHierarchy || !InRange(softTarget, targetSelectRange) || (e.HasABCStateManager() && e.healthValue <= 0))
        {
            RemoveSoftTarget(false);
        }

        if (enableAI && aiRestrictSystemTriggers)
        {
            return;
        }

        //Confirm Soft Target Handler
        if (ButtonPressed(ControllerButtonPressState.ConfirmSoftTarget, ControllerButtonPressType.Press, playerNumber))
        {
            // The override flag is cleared and the soft target is set as the hard target.
            softTargetOverride = false;
            SetTarget(softTarget);
        }
    }

    private void TabTargetsHandler()
    {
        if (enableAI && aiRestrictSystemTriggers)
        {
            return;
        }

        // The pressed value is 0 for no press, 1 for next and 2 for previous. When both buttons
        // are pressed, next wins.
        int pressed = 0;

        if(ButtonPressed(ControllerButtonPressState.NextTarget, ControllerButtonPressType.Press, playerNumber))
        {
            pressed = 1;
        }
        else if(ButtonPressed(ControllerButtonPressState.PreviousTarget, ControllerButtonPressType.Press, playerNumber))
        {
            pressed = 2;
        }

        // The hard target is preferred over the soft target as the reference point. Tabbing needs
        // one of them to exist.
        GameObject currentTarget = null;
        if (targetObject != null)
        {
            currentTarget = targetObject;
        }
        else if (softTarget != null)
        {
            currentTarget = softTarget;
        }

        if (currentTarget == null || pressed == 0)
        {
            return;
        }

        List<ABC_IEntity> potentialTabTargets = ABC_Utilities.GetAllABCEntitiesInRange(meTransform.position, targetSelectRange, false).ToList();
        foreach (ABC_IEntity e in potentialTabTargets)
        {
            // CurrentTabTargets persists between calls and new entities are appended at the end,
            // so the cycling order stays stable while entities remain in range.
            if (CurrentTabTargets.Contains(e))
            {
                continue;
            }

            // With tabTargetToSelf on, only the entity itself is added. With it off, only other
            // entities are added.
            if ((e.gameObject == gameObject && tabTargetToSelf) || (e.gameObject != gameObject && !tabTargetToSelf))
            {
                if (e.gameObject.activeInHierarchy &&
                    (Terrain.activeTerrain == null || Terrain.activeTerrain.transform.gameObject != e.gameObject) &&
                    !e.gameObject.name.Contains("*_ABCSurroundingObject") &&
                    e.HasABCStateManager())
                {
                    CurrentTabTargets.Add(e);
                }
            }
        }

        // Entries no longer in range are removed, so the list matches the current scan.
        CurrentTabTargets.RemoveAll(x => !potentialTabTargets.Contains(x));

        if(CurrentTabTargets.Count() == 0)
        {
            meEntity.AddToDiagnosticLog("Tab Targetting: no potential tab targets found using range: " + targetSelectRange);
            return;
        }

        // The index of the current target is looked up. FindIndex returns -1 when that target is
        // not in the list.
        int currentIndex = 0;
        // With tabSoftTarget on, the soft target's position is used as the starting point.
        if(targetObject != null && !tabSoftTarget)
        {
            currentIndex = CurrentTabTargets.FindIndex(t => t.gameObject == targetObject);
        }
        else if(softTarget != null)
        {
            currentIndex = CurrentTabTargets.FindIndex(t => t.gameObject == softTarget);
        }
        int newIndex = currentIndex;

        if (pressed == 1)
        {
            newIndex++;
        }
        else if (pressed == 2)
        {
            newIndex--;
        }

        // The loop only ends when it gets back to the starting index or a target is set. If no
        // candidate qualifies, newIndex wraps around the list and comes back to currentIndex, so
        // it stops after one full lap; from a target not in the list, next stops at the list's
        // end.
        while(newIndex != currentIndex)
        {
            // Stepping past the end wraps to 0. For example, with 3 entries and the current target
            // at index 2, next moves to 3 and then 0.
            if(newIndex >= CurrentTabTargets.Count() && pressed == 1)
            {
                if (currentIndex == -1)
                    break;
                newIndex = 0;
            }
            else if(newIndex <= -1 && pressed == 2)
            {
                // Stepping before the start wraps to the last entry. From index 0, previous moves
                // to -1 and then to Count-1.
                newIndex = CurrentTabTargets.Count() - 1;
            }

            ABC_IEntity e = CurrentTabTargets[newIndex];
            bool useTarget = true;

            if (tabTargetTagOnly && !ABC_Utilities.ObjectHasTag(e.gameObject, ABC_Utilities.ConvertTags(meEntity, tabTargetTags)))
            {
                useTarget = false;
            }

            // A candidate with a Renderer that is not visible ends the whole method, so no further
            // candidates are tried.
            if (tabTargetInCamera && e.gameObject.GetComponent<Renderer>() != null && !e.gameObject.GetComponentInChildren<Renderer>().isVisible)
            {
                return;
            }

            if(useTarget)
            {
                // The first candidate that passes is set, as a soft target when tabSoftTarget is
                // on.
                SetTarget(e.gameObject, tabSoftTarget);
                break;
            }
            else
            {
                if (pressed == 1)
                {
                    newIndex++;
                }
                else if (pressed == 2)
                {
                    newIndex--;
                }
            }
        }
    }

    private void CheckForIdleToggle()
    {
        if (enableAI && aiRestrictSystemTriggers)
        {
            return;
        }

        if (ButtonPressed(ControllerButtonPressState.IdleToggle, ControllerButtonPressType.Press, playerNumber))
        {
            // The IdleToggle button switches idle mode through the SwitchIdleMode coroutine.
            StartCoroutine(SwitchIdleMode(false));
        }
    }

    private void CheckForCancelInput()
    {
        //Cancel Logic
        if (!CancelTriggered())
        {
            return;
        }

        // If we're waiting for the next ability press to cancel the target selection, do so
        if (waitingOnNewTarget || waitingOnNewMouseTarget || waitingOnNewWorldTarget)
        {
            // Cancel clears every pending target-selection flag, so an ability waiting on a target
            // stops waiting.
            waitingOnNewTarget = false;
            waitingOnNewWorldTarget = false;
            softTargetOverride = false;
            waitingOnNewMouseTarget = false;
        }


        // A cancel during activation interrupts the ability and keeps all current targets.
        if (IsActivatingAbility())
        {
            InterruptAbilityActivation(false);
            return;
        }

        // Outside activation, cancel clears the world target, the hard target and the soft target.
        RemoveWorldTarget(false);
        RemoveTarget(false);
        RemoveSoftTarget(false);
    }

    private void CheckScrollAbilityKeyPress()
    {
        if(enableAI && aiRestrictSystemTriggers)
        {
            return;
        }

        //Check if we pressed a scroll move ability
        if (nextScroll && ButtonPressed(ControllerButtonPressState.NextScrollAbility, ControllerButtonPressType.Press, playerNumber))
        {
            // Next and previous scroll presses are handled independently, so both can start in the
            // same call.
            StartCoroutine(NextScrollAbility(true));
        }

        if (previousScroll && ButtonPressed(ControllerButtonPressState.PreviousScrollAbility, ControllerButtonPressType.Press, playerNumber))
        {
            StartCoroutine(PreviousScrollAbility(true));
        }

        for (int i = 0; i < CurrentAbilities.Count; i++)
        {
            // The first enabled scroll ability whose quick key is pressed is jumped to. The break
            // limits this to one jump per call.
            if (CurrentAbilities[i].IsAnEnabledScrollAbility() && CurrentAbilities[i].ScrollQuickKeyPressed())
            {
                StartCoroutine(JumpToScrollAbility(CurrentAbilities[i].abilityID));
                break;
            }
        }
    }
}
