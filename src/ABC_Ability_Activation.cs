/*
 * Runs an ability's activation lifecycle: checking whether it may fire, driving the activation
 * coroutine, reloading ammo, sequencing combos, hit stops, applying effects to what it hits, and
 * ending projectiles and pooled graphics. Activate runs CanActivate, then starts ActivateAbility
 * on the shared surrogate MonoBehaviour. ActivateAbility establishes targets, then runs preparing,
 * initiating and InitiateAbility in that order before cleaning up. Per-ability flags link the
 * coroutines. These include abilityActivationInterrupted, hitStopCurrentlyActive, comboLocked,
 * isReloading and reloadInterrupted. Other calls set these flags, and the loops poll them at 0.2
 * or 0.5 second steps. Graphics are taken from pools and handed back through
 * ABC_Utilities.PoolObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class ABC_Ability
{
    /// <summary>
    /// Coroutine that moves ammo from the reserve (ammoCount) into the clip over reloadDuration. It
    /// fills the whole clip at once, or one round per duration when reloadFillClip is set. It
    /// checks every half second and ends early if the Originator activates an ability or the
    /// reserve runs out.
    /// </summary>
    public IEnumerator ReloadAmmo(ABC_IEntity Originator)
    {
        // The isReloading check keeps a second reload coroutine from running alongside the first.
        // A full clip or an empty reserve makes the call do nothing.
        if (useEquippedWeaponAmmo || ammoCount <= 0 || !IsAnEnabledScrollAbility() || currentAmmoClipCount == clipSize || !useReload || isReloading)
            yield break;

        isReloading = true;
        // reloadRequired stays true until the reload completes. CanActivate reads it and either
        // blocks the ability or, for fill-clip reloads with rounds in the clip, marks this reload
        // as interrupted.
        reloadRequired = true;
        //Since Reloading has a duration the ability trigger key is restricted (even in scroll abilities) during this reload duration.
        Originator.TemporarilyDisableAbilityActivation(reloadRestrictAbilityActivationDuration);

        Originator.AddToDiagnosticLog("Reloading " + name);
        if (Originator.LogInformationAbout(LoggingType.AmmoInformation))
            Originator.AddToAbilityLog("Reloading " + name);

        // The reload graphic is not created here. It is made inside the loop after the first
        // half-second wait, once activateReloadGraphic is seen.
        GameObject reloadGraphic = null;
        bool activateReloadGraphic = false;
        if (useReloadAbilityAesthetics)
        {
            activateReloadGraphic = true;
            if (reloadAbilityAnimationRunnerOnEntity)
                StartAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, Originator.animationRunner);
            if (reloadAbilityAnimationRunnerOnScrollGraphic)
                StartAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, GetCurrentScrollAbilityAnimationRunner(Originator));
            if (reloadAbilityAnimationRunnerOnWeapon)
                Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach(ar => { StartAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, ar); });
            if (reloadAbilityAnimateOnEntity)
                StartAnimation(ABC_Ability.AbilityAnimationState.Reload, Originator.animator);
            if (reloadAbilityAnimateOnScrollGraphic)
                StartAnimation(ABC_Ability.AbilityAnimationState.Reload, GetCurrentScrollAbilityAnimator(Originator));
            if (reloadAbilityAnimateOnWeapon)
                Originator.GetCurrentEquippedWeaponAnimators().ForEach(a => { StartAnimation(ABC_Ability.AbilityAnimationState.Reload, a); });
        }

        //Since reloading can be interrupted and can fill the clip one round at a time, 
        //the elapsed time is tracked here rather than waiting out the reloadDuration directly.
        float reloadTimeTracker = Time.time;
        // Each pass waits half a second, then handles interruption, the graphic and the timer.
        // isReloading is the only exit condition.
        while (isReloading)
        {
            yield return new WaitForSeconds(.5f);
            // While the Originator is mid-activation the loop holds frame by frame and flags the
            // reload as interrupted. Any ability activation during a reload therefore ends it once
            // that activation finishes.
            while (Originator.activatingAbility)
            {
                yield return new WaitForEndOfFrame();
                reloadInterrupted = true;
            }

            // An interruption or an empty reserve ends the reload on this pass, and removes the
            // reload graphic if one exists.
            if ((reloadInterrupted) || (ammoCount == 0))
            {
                if (reloadGraphic != null)
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(reloadGraphic, 0.0f, false));
                }

                isReloading = false;
            }

            if (activateReloadGraphic)
            {
                reloadGraphic = ActivateGraphic(Originator, AbilityGraphicType.Reloading, false);
                activateReloadGraphic = false;
            }

            // Time is only checked at half-second steps, so a 1.2 second reloadDuration completes
            // at about the 1.5 second check. The isReloading test stops a reload ended above from
            // still loading rounds.
            if (Time.time - reloadTimeTracker >= reloadDuration && isReloading)
            {
                if (!reloadFillClip)
                {
                    //Full clip reload in one go.
                    if (ammoCount < clipSize)
                    {
                        // A reserve smaller than a clip is emptied into the clip. For example,
                        // reserve 4 with clipSize 10 gives clip 4 and reserve 0.
                        currentAmmoClipCount = ammoCount;
                        ammoCount = 0;
                    }
                    else
                    {
                        // Otherwise a whole clipSize is taken from the reserve and the clip is set
                        // to full, whatever it held before. Clip 3, reserve 20 and clipSize 10
                        // gives clip 10 and reserve 10.
                        ammoCount = ammoCount - clipSize;

                        currentAmmoClipCount = clipSize;
                    }
                    isReloading = false;

                }
                else
                {
                    // With the repeat option on, the reload graphic is shown again for every round
                    // loaded.
                    if (reloadFillClipRepeatGraphic && useReloadAbilityAesthetics)
                        activateReloadGraphic = true;

                    //Piece meal reload, one round is loaded each reload duration.
                    ammoCount = ammoCount - 1;
                    // The reserve is reduced on the line above and AdjustAmmo is called for the
                    // single round. This path ends only once currentAmmoClipCount reaches
                    // clipSize, or when a later pass finds the reserve at zero.
                    AdjustAmmo(1, Originator, false);
                    if (currentAmmoClipCount == clipSize)
                        isReloading = false;

                    // The timer restarts for each round. Three missing rounds with a one second
                    // duration take about three seconds plus the half-second polling slack.
                    reloadTimeTracker = Time.time;
                }
            }
        }

        // Ends the same reload animations on the same targets that were started above, using the
        // same flags.
        if (useReloadAbilityAesthetics)
        {
            if (reloadAbilityAnimationRunnerOnEntity)
                EndAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, Originator.animationRunner);
            if (reloadAbilityAnimationRunnerOnScrollGraphic)
                EndAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, GetCurrentScrollAbilityAnimationRunner(Originator));
            if (reloadAbilityAnimationRunnerOnWeapon)
                Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach(ar => { EndAnimationRunner(ABC_Ability.AbilityAnimationState.Reload, ar); });
            if (reloadAbilityAnimateOnEntity)
                EndAnimation(ABC_Ability.AbilityAnimationState.Reload, Originator.animator);
            if (reloadAbilityAnimateOnScrollGraphic)
                EndAnimation(ABC_Ability.AbilityAnimationState.Reload, GetCurrentScrollAbilityAnimator(Originator));
            if (reloadAbilityAnimateOnWeapon)
                Originator.GetCurrentEquippedWeaponAnimators().ForEach(a => { EndAnimation(ABC_Ability.AbilityAnimationState.Reload, a); });
        }

        // After an interruption, a fill-clip reload that loaded at least one round clears
        // reloadRequired so the ability can fire. Otherwise reloadRequired stays true and
        // CanActivate keeps blocking it. The ammo display refresh is skipped on this path.
        if (reloadInterrupted)
        {
            if (reloadFillClip && currentAmmoClipCount > 0)
                reloadRequired = false;

            reloadInterrupted = false;
            yield break;
        }

        reloadRequired = false;
        //Refresh the ammo display if this is the Originator's current scroll ability.
        if (Originator != null && scrollAbility && IsCurrentScrollAbilityFor(Originator))
            if (Originator.abilityAmmoGUI != null)
                DisplayAmmoOnGUI(Originator.abilityAmmoGUI);
    }

    /// <summary>
    /// Shows "clip | reserve" when reloading is used, for example "6 | 24", and only the reserve
    /// otherwise. The text is hidden when display is disabled, the ability uses no ammo, or it is
    /// not a scroll ability.
    /// </summary>
    public void DisplayAmmoOnGUI(Text AmmoGUIText, bool Enabled = true)
    {
        if (AmmoGUIText == null)
            return;

        if (!Enabled || !UseAmmo || !scrollAbility)
        {
            AmmoGUIText.enabled = false;
            return;
        }
        AmmoGUIText.enabled = true;
        if (useReload)
            AmmoGUIText.text = currentAmmoClipCount.ToString() + " | " + ammoCount.ToString();
        else
            AmmoGUIText.text = ammoCount.ToString();
    }

    /// <summary>
    /// When enabled, shows the icon at 0.7 alpha. If there is no texture, the component stays
    /// enabled with alpha set to zero. When disabled, the texture is cleared and the image switched
    /// off only if it was on. A null image with Enabled true does nothing.
    /// </summary>
    public void DisplayIcon(RawImage ImageGUI, bool Enabled = true)
    {
        if (Enabled && ImageGUI != null)
        {
            ImageGUI.enabled = true;
            if (iconImage.Texture2D != null)
            {
                ImageGUI.texture = iconImage.Texture2D;

                Color c = ImageGUI.color;
                c.a = .7f;
                ImageGUI.color = c;
            }
            else
            {
                Color c = ImageGUI.color;
                c.a = 0;
                ImageGUI.color = c;
            }
        }
        else
        {
            if (!Enabled)
            {
                if (ImageGUI != null)
                {
                    if (ImageGUI.enabled)
                    {
                        ImageGUI.texture = null;

                        ImageGUI.enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when any CanActivate check fails. Otherwise it stops weapon blocking and
    /// starts the activation coroutine.
    /// </summary>
    public bool Activate(ABC_IEntity Originator, bool IgnoreTriggerCheck = false, bool IgnoreActivationPermittedCheck = false, bool IgnoreComboCheck = false)
    {
        if (!CanActivate(Originator, IgnoreTriggerCheck, IgnoreActivationPermittedCheck, IgnoreComboCheck))
            return false;

        //An entity using an ability stops blocking with its weapon.
        Originator.StopWeaponBlocking();

        // StartCoroutine runs ActivateAbility at once up to its first yield, which resets
        // abilityActivationInterrupted. The check below therefore only catches interruptions
        // raised during that first synchronous stretch.
        ABC_Utilities.mbSurrogate.StartCoroutine(ActivateAbility(Originator));

        //If the activation was interrupted straight away then report that the ability did not activate.
        if (AbilityActivationInterrupted())
            return false;

        return true;
    }

    /// <summary>
    /// When the combo blocks this ability, the Originator triggers the next available ability in
    /// the sequence instead. Otherwise the autoCast flag is set on this ability.
    /// </summary>
    public void AutoCast(ABC_IEntity Originator)
    {
        //If this ability is blocked by its combo then trigger the next available ability in the combo sequence.
        if (IsComboBlocked(Originator))
            Originator.TriggerAbility(Originator.GetAbilityNextAvaliableComboID(abilityID));
        else
            autoCast = true;
    }

    /// <summary>
    /// The flag check makes repeated calls do nothing until ActivateAbility resets the flag. The
    /// completion event and the movement re-enable therefore happen once per activation.
    /// </summary>
    public void InterruptAbilityActivation(ABC_IEntity Originator = null, bool HitInterrupted = false)
    {
        if (abilityActivationInterrupted)
            return;

        //If the ability is only interrupted by a hit it will not be able to interrupt itself when certain ability
        //conditions are true.
        if (HitInterrupted && hitPreventionWontInterruptActivation)
            return;

        abilityActivationInterrupted = true;

        // Raised here whatever abilityActivationCompleteEventType is set to. ActivateAbility skips
        // its own ActivationComplete event for interrupted runs.
        if( abilityActivationCompleteRaiseEvent )
            RaiseOriginatorsAbilityActivationCompleteEvent(Originator);

        if (Originator != null)
        {
            // Re-enables movement through the event coroutine with no delay when either the
            // preparing or initiate stage stopped movement.
            if (stopMovementOnPreparingRaiseEvent || stopMovementOnInitiateRaiseEvent)
                ABC_Utilities.mbSurrogate.StartCoroutine(RaiseOriginatorsToggleMovementEvent(Originator, true, 0f));
        }

        if (Originator != null)
            Originator.ToggleMovement(Time.time, true, true, true);
    }

    public bool AbilityActivationInterrupted()
    {
        return abilityActivationInterrupted;
    }

    /// <summary>
    /// comboLockedTime is recorded only on the first lock, so it marks when this ability joined the
    /// chain. IsComboBlocked measures every combo window from that time.
    /// </summary>
    public void SetComboLock(GameObject ObjHit = null)
    {
        if (abilityCombo && !comboLocked)
        {
            comboLockedTime = Time.time;
            comboLocked = true;
        }

        //Used to set a blocked combo to true if the Originator hits a target.
        if (ObjHit != null && ABC_Utilities.GetStaticABCEntity(ObjHit).HasABCStateManager() && comboLocked)
            comboLockHit = true;
    }

    /// <summary>
    /// Collects this entity's enabled, non-scroll combo abilities bound to the same key or button.
    /// Their order in CurrentAbilities is the combo sequence. It finds the most recently locked one
    /// and decides whether this ability may fire now. Returning true means blocked.
    /// </summary>
    public bool IsComboBlocked(ABC_IEntity Originator, bool IgnoreComboLockResets = false, bool AIActivated = false)
    {
        // An AI gets four extra seconds on each combo window. This drops to one second when it
        // restarts the chain after the final ability.
        float comboAIAdjustmentTime = 0f;

        //An AI performing a combo is given a bit more time to activate the next combo ability.
        if (AIActivated)
            comboAIAdjustmentTime = 4f;

        // Abilities that are not combos, input-combo triggers and scroll abilities never block.
        // Unless told not to, or activated by an AI, they also clear any combo locks.
        if ((!abilityCombo) || (triggerType == TriggerType.InputCombo) || scrollAbility)
        {
            if (!IgnoreComboLockResets && !AIActivated)
                ResetAllComboLocks(Originator);

            return false;
        }

        if (!IgnoreComboLockResets)
        {
            // Pressing a different key or button than the one the chain started on resets all
            // combo locks, so a new sequence begins.
            if (((keyInputType == InputType.Key) && (Originator.currentComboKey != key)) ||
                ((keyInputType == InputType.Button) && (Originator.currentComboButton != keyButton)))
            {
                ResetAllComboLocks(Originator);
            }
        }

        if (keyInputType == InputType.Key)
            Originator.SetCurrentComboKey(key);

        if (keyInputType == InputType.Button)
            Originator.SetCurrentComboButton(keyButton);

        //Lets get all the combo abilities valid for this entity.
        List<ABC_Ability> comboAbilities = new List<ABC_Ability>();
        //Position of this ability in the combo sequence.
        int thisComboPosition = 0;

        // An ability missing from the list, for example a disabled one, leaves thisComboPosition
        // at 0 and is treated as the opener.
        foreach (ABC_Ability currentAbility in Originator.CurrentAbilities)
        {
            if (((currentAbility.key == key) && (keyInputType == InputType.Key)) ||
                ((currentAbility.keyButton == keyButton) && (keyInputType == InputType.Button)))
            {
                if (!currentAbility.scrollAbility)
                    if (currentAbility.abilityCombo)
                        if (currentAbility.isEnabled())
                        {
                            comboAbilities.Add(currentAbility);
                            if (currentAbility == this)
                                thisComboPosition = comboAbilities.Count - 1;
                        }
            }
        }

        //Find the lastest combo locked ability.
        ABC_Ability lastComboLockedAbility = null;
        // The latest lock by comboLockedTime decides the current step of the chain. When the AI is
        // restarting after the last step, it shortens the AI bonus.
        foreach (ABC_Ability currentComboAbility in comboAbilities)
            if (currentComboAbility.comboLocked)
                if (lastComboLockedAbility == null || currentComboAbility.comboLockedTime > lastComboLockedAbility.comboLockedTime)
                    lastComboLockedAbility = currentComboAbility;

        //If the AI is starting the combo again after the final ability was used then only a short adjustment is given.
        if ((comboAIAdjustmentTime > 0) && (thisComboPosition == 0) && (lastComboLockedAbility != null) && (lastComboLockedAbility == comboAbilities[comboAbilities.Count - 1]))
            comboAIAdjustmentTime = 1f;

        //Lets first check to see if the ability has been on combo release for too long, if so then reset all combo locks on combo 
        //abilities and start a new sequence.
        if ((thisComboPosition == 0) && (lastComboLockedAbility != null) &&
            (Time.time - lastComboLockedAbility.comboLockedTime > lastComboLockedAbility.comboNextActivateTime +
                                                                  lastComboLockedAbility.hitStopCurrentTotalExtendDuration +
                                                                  comboAIAdjustmentTime))
        {
            // The opener resets the chain once the last lock is older than comboNextActivateTime
            // plus the hit-stop extension and the AI bonus. With 1 and 0.5 and no AI, pressing the
            // opener two seconds after the last lock starts a fresh sequence.
            if (!IgnoreComboLockResets)
                ResetAllComboLocks(Originator, true);

            return false;
        }

        //We are either: starting a new combo: no combo abilities locked
        //Or not starting and checking to see if we can activating following ability: the last used combo ability was locked and 
        //the correct amount of time has passed.
        if (((thisComboPosition == 0) && (lastComboLockedAbility == null)) ||
            ((lastComboLockedAbility != null) && (!comboLocked) &&
             (Time.time - lastComboLockedAbility.comboLockedTime <
              Mathf.Max(lastComboLockedAbility.abilityCurrentInitiationSpeedAdjustment, ModifyTimeByInitiatingAdjustments(Originator, lastComboLockedAbility.comboNextActivateTime + lastComboLockedAbility.hitStopCurrentTotalExtendDuration) + comboAIAdjustmentTime)) &&
             ((!lastComboLockedAbility.comboHitRequired) ||
              (lastComboLockedAbility.comboHitRequired && lastComboLockedAbility.comboLockHit)))
            || (comboAbilities.Count <= 1))
        {
            // Allowed cases are: the opener with nothing locked; a lock within its window, this
            // ability not yet locked, and any required hit landed; or a combo of only one ability.
            // The window is the larger of the lock's initiation speed adjustment and its adjusted
            // next-activate time plus hit-stop extension plus AI bonus.
            return false;
        }

        // Every other case blocks. Examples are a later step pressed before anything is locked, a
        // step already locked in this chain, or a later step pressed after its window closed.
        return true;
    }

    /// <summary>
    /// True only for a melee ability whose activation was interrupted and which is set to let hits
    /// stop the melee attack.
    /// </summary>
    public bool MeleeAttackInterrupted(ABC_IEntity Originator)
    {
        if (abilityType != AbilityType.Melee)
            return false;

        if (AbilityActivationInterrupted())
            if (hitsStopMeleeAttack)
                return true;

        return false;
    }

    /// <summary>
    /// Coroutine that freezes animators at speed 0 on impact. A melee Originator freezes at once,
    /// and the hit entity freezes after hitStopOnImpactEntityHitDelay for the rest of the duration.
    /// For example, a duration of 0.5 and a delay of 0.2 freeze the entity for 0.3 seconds. Both
    /// speeds are then restored.
    /// </summary>
    public IEnumerator ActivateHitStop(ABC_IEntity Originator, ABC_IEntity EntityHit)
    {
        if (!enableHitStopOnImpact)
            yield break;

        float functionRequestTime = Time.time;
        float currentfunctionRequestedHitStopLength = 0f;

        if (hitStopOnImpactDelay > 0f)
        {
            // The optional delay is waited in 0.2 second slices so an interruption can cancel it,
            // with the last slice taking the remainder. A 0.5 delay waits 0.2, 0.2 and about 0.1.
            for (float i = hitStopOnImpactDelay; i > 0f; i -= .2f)
            {
                if (AbilityActivationInterrupted())
                    break;

                if (i < .2f)
                    yield return new WaitForSeconds(i);
                else
                    yield return new WaitForSeconds(.2f);
            }
        }

        //If a hit stop is already running or the activation was interrupted whilst waiting out the delay then the hit stop is prevented.
        if (hitStopCurrentlyActive || AbilityActivationInterrupted())
            yield break;

        // Prevents overlapping hit stops. The flag is cleared 0.1 seconds after speeds are
        // restored, so a hit landing in that gap gets no hit stop either.
        hitStopCurrentlyActive = true;

        float hitStopSpeed = 0f;

        // Speeds are captured before any freeze so they can be put back. A hit entity without an
        // animator is restored to 1.
        float originatorOriginalSpeed = Originator.animator.speed;
        float entityHitOriginalSpeed = (EntityHit.animator != null) ? EntityHit.animator.speed : 1f;

        //Melee abilities freeze the Originator straight away.
        if (abilityType == AbilityType.Melee)
        {
            // This extension is added to the combo windows in IsComboBlocked, so the freeze does
            // not eat into the time for the next combo step. ActivateAbility resets it to 0 on
            // each activation.
            hitStopCurrentTotalExtendDuration = hitStopOnImpactDuration;
            Originator.ModifyAnimatorSpeed(functionRequestTime, hitStopSpeed);
        }

        for (currentfunctionRequestedHitStopLength = hitStopOnImpactEntityHitDelay; currentfunctionRequestedHitStopLength > 0f; currentfunctionRequestedHitStopLength -= .2f)
        {
            if (AbilityActivationInterrupted())
            {
                Originator.ModifyAnimatorSpeed(functionRequestTime, originatorOriginalSpeed);
                break;
            }

            if (currentfunctionRequestedHitStopLength < .2f)
                yield return new WaitForSeconds(currentfunctionRequestedHitStopLength);
            else
                yield return new WaitForSeconds(.2f);
        }

        // Only entities with a state manager are frozen. They are also barred from activating
        // abilities for the remaining hit-stop time.
        if (EntityHit.HasABCStateManager())
        {
            EntityHit.ModifyAnimatorSpeed(functionRequestTime, hitStopSpeed);

            EntityHit.HitRestrictAbilityActivation(hitStopOnImpactDuration - hitStopOnImpactEntityHitDelay);
        }

        // A hit delay equal to or longer than the duration makes this loop skip, so the entity is
        // frozen and restored with no wait between.
        for (currentfunctionRequestedHitStopLength = hitStopOnImpactDuration - hitStopOnImpactEntityHitDelay; currentfunctionRequestedHitStopLength > 0f; currentfunctionRequestedHitStopLength -= .2f)
        {
            if (AbilityActivationInterrupted())
            {
                Originator.ModifyAnimatorSpeed(functionRequestTime, originatorOriginalSpeed);

                if (EntityHit.HasABCStateManager())
                    EntityHit.ModifyAnimatorSpeed(functionRequestTime, entityHitOriginalSpeed);

                break;
            }

            if (currentfunctionRequestedHitStopLength < .2f)
                yield return new WaitForSeconds(currentfunctionRequestedHitStopLength);
            else
                yield return new WaitForSeconds(.2f);
        }

        Originator.ModifyAnimatorSpeed(functionRequestTime, originatorOriginalSpeed);

        if (EntityHit.HasABCStateManager())
            EntityHit.ModifyAnimatorSpeed(functionRequestTime, entityHitOriginalSpeed);

        // Holds hitStopCurrentlyActive for a short gap after the freeze ends. DestroyObject delays
        // that pause on hit stop also stay paused during this gap.
        yield return new WaitForSeconds(.1f);

        hitStopCurrentlyActive = false;
    }

    /// <summary>
    /// Returns the ability's own list, not a copy, so callers that change it change the ability.
    /// </summary>
    public List<Effect> GetAllEffects()
    {
        return effects;
    }

    /// <summary>
    /// Builds the effect list to apply to one hit object and passes it to that entity along with
    /// the ability's hit settings. Objects with no state manager are skipped, as are entities
    /// ignoring ability collision unless the ability overrides that.
    /// </summary>
    public void ApplyAbilityEffectsToObject(GameObject Obj, ABC_IEntity Originator, GameObject Projectile = null,
        Vector3 HitPoint = new Vector3(), bool AddedBySplash = false, bool IsEffectLink = false)
    {
        ABC_IEntity entityHit = ABC_Utilities.GetStaticABCEntity(Obj);

        if (!entityHit.HasABCStateManager())
            return;

        if (entityHit.ignoringAbilityCollision && !overrideIgnoreAbilityCollision)
            return;

        // A copy, so the linked abilities' effects added below do not end up in this ability's own
        // list.
        List<Effect> appliedEffects = effects.ToList();
        if (enableAbilityEffectLinks)
        {
            // This ability's own ID is filtered out so its effects are not added a second time
            // through a self link.
            foreach (int id in effectLinkAbilityIDs.Where(a => a != abilityID).ToList())
                appliedEffects.AddRange(Originator.GetAbilitiesEffects(id));
        }

        List<Effect> newEffectList = new List<Effect>();
        foreach (Effect effect in appliedEffects)
        {
            // A global effect is replaced by its element effects rather than being passed as a
            // single wrapper.
            if (effect.globalEffect == null)
                newEffectList.Add(effect);
            else
                newEffectList.AddRange(effect.globalEffect.ElementEffects);
        }
        if (!AddedBySplash)
            newEffectList.RemoveAll(e => e.requireSplashToActivate);

        // Features that are turned off are passed as neutral values: no animation clip unless both
        // clip flags are on, an empty animation name, and zero push amount and lift force.
        entityHit.AddEffectsToEntity(name, newEffectList, Originator,
            abilityType, IsEffectLink, Projectile, Obj, HitPoint, 
            activateAnimationFromHit, activateAnimationFromHitDelay,
            activateSpecificHitAnimation && activateSpecificHitAnimationUseClip ? hitAnimationClipToActivate.AnimationClip : null, 
            activateSpecificHitAnimation ? hitAnimationToActivate : "", 
            overrideWeaponBlocking, reduceWeaponBlockDurability, 
            overrideWeaponParrying, 
            pushEntityOnImpact ? pushEntityOnImpactAmount : 0f, pushEntityOnImpact ? pushEntityOnImpactLiftForce : 0f, pushEntityOnImpactDelay,
            this);

        Originator.AddObjectAsPriorityTargeter(Obj);
    }

    /// <summary>
    /// Takes a random inactive object from the graphic type's pool, creating one if none is free.
    /// It places it unparented at the position and activates it. Spawned objects are left active,
    /// while end graphics are returned after abEndAestheticDuration.
    /// </summary>
    public GameObject ActivateGraphicAtPosition(AbilityPositionGraphicType GraphicType, Vector3 Position, Quaternion Rotation = new Quaternion())
    {
        GameObject returnObj = null;
        float disableDelay = 2f;

        switch (GraphicType)
        {
            case AbilityPositionGraphicType.SpawnObject:
                if (!spawnObject)
                    return returnObj;

                // -1 marks that no timed removal is started for spawned objects.
                disableDelay = -1f;

                // Random ordering picks among free pooled objects, so varied prefabs in the pool
                // show up in varied order.
                returnObj = spawnPool.Where(obj => !obj.activeInHierarchy).OrderBy(obj => UnityEngine.Random.value).FirstOrDefault();
                if (returnObj == null)
                    returnObj = CreateSpawnedObjects(true);
                break;

            case AbilityPositionGraphicType.End:
                if (!useAbilityEndAesthetics)
                    return returnObj;

                disableDelay = abEndAestheticDuration;

                returnObj = abEndPool.Where(obj => !obj.activeInHierarchy).OrderBy(obj => UnityEngine.Random.value).FirstOrDefault();
                if (returnObj == null)
                    returnObj = CreateAbilityEndObjects(true);

                if (returnObj != null && scaleAbilityEndGraphic)
                    returnObj.transform.localScale = new Vector3(abilityEndGraphicScale, abilityEndGraphicScale, abilityEndGraphicScale);

                break;
        }

        if (returnObj == null)
            return returnObj;

        // Detached so the graphic stays where it is placed, whatever the pool parented it to.
        returnObj.transform.parent = null;
        returnObj.transform.position = Position;
        // A rotation left at its default (all zero) keeps the graphic's own.
        if (!Rotation.Equals(new Quaternion()))
            returnObj.transform.rotation = Rotation;
        returnObj.SetActive(true);

        // The removal coroutine returns the graphic to its pool after the delay.
        if (disableDelay != -1f)
            ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(returnObj,disableDelay));

        return returnObj;
    }

    /// <summary>
    /// Ends a projectile's life. It shows the end graphic, may start the cooldown, stops physics,
    /// rebuilds colliders, reverts surrounding objects, toggles off, pools the object, then does
    /// melee and combo bookkeeping and raises the destroyed event. Objects without an
    /// ABC_Projectile are ignored.
    /// </summary>
    public void DisableProjectile(GameObject AbilityObj, ABC_IEntity Originator, GameObject CollidedObject = null)
    {
        float functionRequestTime = Time.time;

        ABC_Projectile absProjectile = AbilityObj.GetComponent<ABC_Projectile>();
        if (absProjectile == null)
            return;

        //The ability end graphic is activated unless it is set to only activate on the environment and the object collided with is an entity.
        if( CollidedObject == null || (!abilityEndActivateOnEnvironmentOnly ||
            (abilityEndActivateOnEnvironmentOnly && !ABC_Utilities.GetStaticABCEntity(CollidedObject).HasABCStateManager())))
        {
            // The end graphic takes the projectile's own position and rotation.
            ActivateGraphicAtPosition(AbilityPositionGraphicType.End, AbilityObj.transform.position, AbilityObj.transform.rotation);
        }

        // Abilities whose recast counts from the ability's end start their cooldown here.
        if (startRecastAfterAbilityEnd)
            ABC_Utilities.mbSurrogate.StartCoroutine(StartCooldown(Originator));

        //Prevent any projectiles left behind from gaining velocity over time.
        if (AbilityObj.GetComponent<Rigidbody>() != null)
        {
            // Zeroing velocity and gravity stops a pooled or left-behind projectile from drifting.
            AbilityObj.GetComponent<Rigidbody>().velocity = Vector3.zero;
            AbilityObj.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            AbilityObj.GetComponent<Rigidbody>().useGravity = false;
        }

        foreach (Collider currentCollider in absProjectile.meColliders)
        {
            if (addAbilityCollider)
            {
                //We need to disable and then enable the collider so that unity rebuilds it.
                currentCollider.enabled = false;
                currentCollider.enabled = true;

                // Colliders sitting directly under the projectile stay disabled after the rebuild,
                // while colliders on deeper children are left enabled.
                if (currentCollider.transform.parent == AbilityObj.transform)
                {
                    currentCollider.enabled = false;
                }
            }

            // Colliders whose names mark surrounding objects are passed to
            // RevertFromSurroundingObject along with the projectile and Originator.
            if (currentCollider.transform.name.Contains("*_ABCSurroundingObject"))
                RevertFromSurroundingObject(currentCollider.transform.gameObject, AbilityObj.gameObject, Originator);
        }

        // A toggled ability is toggled off when its projectile ends.
        if (isToggled())
            ToggleOff(Originator, true);

        //Return the projectile to the pool.
        ABC_Utilities.PoolObject(AbilityObj);

        if (abilityType == AbilityType.Melee)
        {
            // Sets the Originator's animator speed back to 1, overriding any hit-stop freeze still
            // in progress.
            Originator.ModifyAnimatorSpeed(functionRequestTime, 1f);

            // Passes 0 for an interrupted activation. Otherwise it passes the number of starting
            // positions, the main one plus each additional one.
            Originator.RemoveFromActiveMeleeAbilities
                (this, AbilityActivationInterrupted() ? 0 : additionalStartingPositions.Count + 1);
        }

        //If the combo required an affected target and this ability destroyed without locking the combo then clears its lock.
        if (abilityCombo && comboLocked && comboHitRequired && !comboLockHit)
            ResetAllComboLocks(Originator);

        // Raised here only when the completion event is set to fire on destruction rather than on
        // activation complete.
        if (abilityActivationCompleteRaiseEvent && abilityActivationCompleteEventType == AbilityActivationCompleteEventType.AbilityDestroyed)
            RaiseOriginatorsAbilityActivationCompleteEvent(Originator);
    }

    /// <summary>
    /// Waits Delay plus DetachDelay in 0.2 second slices, then soft-destroys a projectile or pools
    /// any other object. When DetachFromParentAfterDelay is set, the object is unparented once the
    /// remaining time falls to Delay or below.
    /// </summary>
    IEnumerator DestroyObject(GameObject Obj, float Delay = 0f, bool PauseDelayOnHitStop = false, bool DetachFromParentAfterDelay = false, float DetachDelay = 0f)
    {
        if (Obj == null)
            yield break;

        if (Delay + DetachDelay > 0f)
        {
            float i = Delay + DetachDelay;
            while (i > 0f)
            {
                if (i < .2f)
                    yield return new WaitForSeconds(i);
                else
                    yield return new WaitForSeconds(.2f);

                if (DetachFromParentAfterDelay && i <= Delay)
                    Obj.transform.parent = null;

                //The delay only counts down whilst it is not paused by an active hit stop.
                if (!PauseDelayOnHitStop || (PauseDelayOnHitStop && !hitStopCurrentlyActive))
                {
                    i -= .2f;
                }
            }
        }

        ABC_Projectile absProjectile = Obj.GetComponent<ABC_Projectile>();
        if (absProjectile != null)
            absProjectile.SoftDestroy();
        else
        {
            // Removed from activeGraphics before pooling so the ability stops tracking it.
            if (activeGraphics.Contains(Obj))
                activeGraphics.Remove(Obj);

            ABC_Utilities.PoolObject(Obj);
        }
    }

    /// <summary>
    /// Runs the activation checks in order and returns false at the first that fails, logging the
    /// reason for mana, ammo, reload and surrounding-object failures. The reload check has a side
    /// effect: it can mark a running reload as interrupted even if a later check then fails.
    /// </summary>
    bool CanActivate(ABC_IEntity Originator, bool IgnoreTriggerCheck = false, bool IgnoreActivationPermittedChecks = false, bool IgnoreComboCheck = false)
    {
        if (ToggleOff(Originator))
            return false;

        // Either the ability's trigger or a scroll-ability trigger is enough.
        if (!IgnoreTriggerCheck)
            if (!Triggered(Originator) && !ScrollAbilityTriggered(Originator))
                return false;

        if (!isPrimed())
            return false;

        // A forced activation skips the entity's activation-permitted flag.
        if (!ActivationForced(Originator))
            if (!IgnoreActivationPermittedChecks && !Originator.abilityActivationPermitted)
                return false;

        if (requireCrossHairOverride)
            if (!Originator.crosshairOverrideActive)
                return false;

        if (!CorrectElevation(Originator))
            return false;

        if (RestrictedByHit(Originator))
            return false;

        if (!TargetExists(Originator))
            return false;

        if (includeSurroundingObject)
        {
            // Fails if tags are required and none are found, or if a target is required and none
            // exists.
            if ((surroundingObjectTagRequired && (GetSurroundingTags(Originator)).Count() == 0) ||
                (surroundingObjectTargetRequired && GetSurroundingTarget(Originator) == null))
            {
                Originator.AddToDiagnosticLog("Surrounding Object(s) required and none found to activate " + name);
                if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                    Originator.AddToAbilityLog("Surrounding Object(s) required and none found to activate " + name);

                return false;
            }
        }

        // Mana is only compared here, not deducted.
        if (Originator.manaValue < manaCost)
        {
            Originator.AddToDiagnosticLog("Not enough mana to use " + name);
            if (Originator.LogInformationAbout(LoggingType.NoMana))
                Originator.AddToAbilityLog("Not enough mana to use " + name);

            return false;
        }

        if (UseAmmo)
        {
            bool hasAmmo = true;
            //If using the equipped weapons ammo then ignore the rest of these checks.
            if (useEquippedWeaponAmmo)
            {
                hasAmmo = Originator.EquippedWeaponHasAmmo();
            }
            //Abilities which are not scroll abilities do not reload so only the ammo count matters, 
            //scroll abilities also check the clip when reloading is used.
            else if ((ammoCount == 0 && !scrollAbility) ||
                (scrollAbility && ammoCount == 0 && (!useReload || (useReload && currentAmmoClipCount <= 0))))
                hasAmmo = false;

            // A non-scroll ability needs reserve ammo. A scroll ability with reload can still fire
            // from its clip, so reserve 0 with clip 3 passes but reserve 0 with clip 0 fails.
            if (!hasAmmo)
            {
                Originator.AddToDiagnosticLog("Not enough Ammo to use " + name);

                if (Originator.LogInformationAbout(LoggingType.AmmoInformation))
                {
                    if (!scrollAbility)
                        Originator.AddToAbilityLog("You have run out of " + name);

                    if (scrollAbility)
                        Originator.AddToAbilityLog("No more ammo. Unable to use " + name);
                }

                return false;
            }
        }

        //Check if a reload is required before the ability can be used.
        if (UseAmmo)
        {
            bool reloadAmmo = false;
            //If using the equipped weapons ammo then ignore the rest of these checks.
            if (useEquippedWeaponAmmo)
            {
                reloadAmmo = Originator.EquippedWeaponReloadRequired();
            }
            //A scroll ability that needs reloading can still be used if it fills its clip a round at a time and has ammo in the clip, 
            //in which case the reload is interrupted.
            else if (scrollAbility && UseAmmo && useReload)
                if (reloadRequired)
                {
                    // A fill-clip reload with rounds already in the clip does not block. Setting
                    // reloadInterrupted makes the running ReloadAmmo end on its next pass and keep
                    // the rounds it has loaded.
                    if ((reloadFillClip) && (currentAmmoClipCount > 0))
                    {
                        reloadInterrupted = true;
                        reloadAmmo = false;
                    }
                    else
                        reloadAmmo = true;
                }

            if (reloadAmmo)
            {
                Originator.AddToDiagnosticLog(name + " needs reloading");

                if (Originator.LogInformationAbout(LoggingType.AmmoInformation) && scrollAbility)
                    Originator.AddToAbilityLog(name + " needs reloading.");

                return false;
            }
        }

        // The combo check runs last and is skipped when asked.
        if (!IgnoreComboCheck)
            if (IsComboBlocked(Originator))
                return false;

        return true;
    }

    /// <summary>
    /// Coroutine that runs one activation. It registers the ability as activating, resets the
    /// per-activation state, fixes targets, runs the preparing, initiating and initiate stages one
    /// after another, then cleans up and raises events.
    /// </summary>
    IEnumerator ActivateAbility(ABC_IEntity Originator)
    {
        abilityActivationTime = Time.time;

        //Record that the Originator is activating this ability.
        Originator.AddToActivatingAbilities(this);

        if (abilityActivationRaiseEvent)
            RaiseOriginatorsAbilityActivationEvent(Originator);

        // Both flags are cleared for this new activation. Interruptions and hit stops from a
        // previous run therefore do not carry over.
        abilityActivationInterrupted = false;
        hitStopCurrentlyActive = false;

        // Combo windows only include hit-stop extension from this activation.
        hitStopCurrentTotalExtendDuration = 0f;

        //Use all necessary linked abilities here.
        ActivateLinkedAbilities(Originator);

        //The crosshair position is recorded at activation so it is used across all of the ability's coroutines.		
        if (travelType == TravelType.Crosshair)
            rayCastTargetPosition = GetCrosshairRayCastPosition(Originator);

        //Populate the target list here so that it's picked up across all the other functions.
        yield return ABC_Utilities.mbSurrogate.StartCoroutine(EstablishTargets(Originator));

        // Surrounding objects are collected after targets are established and cleared again at the
        // end of the activation.
        if (includeSurroundingObject)
            surroundingObjects = GetSurroundingObjects(Originator);

        // An interruption or hit restriction during targeting ends the activation early. It
        // restores animator speed and deregisters, but skips the cleanup and events below.
        if (AbilityActivationInterrupted() || RestrictedByHit(Originator))
        {
            Originator.ModifyAnimatorSpeed(Time.time, 1f);
            Originator.RemoveFromActivatingAbilities(this);
            yield break;
        }

        // Each stage is waited on, so initiating starts only after preparing ends, and
        // InitiateAbility only after initiating.
        yield return ABC_Utilities.mbSurrogate.StartCoroutine(StartPreparing(Originator));

        yield return ABC_Utilities.mbSurrogate.StartCoroutine(StartInitiating(Originator));

        yield return ABC_Utilities.mbSurrogate.StartCoroutine(InitiateAbility(Originator));

        //The following steps run once the activation sequence has finished, interrupted or not.
        if (tempAbilityActivationIntervalAdjustment != 0f)
            Originator.TemporarilyAdjustAbilityActivationInterval(ModifyTimeByInitiatingAdjustments(Originator, tempAbilityActivationIntervalAdjustment));

        // Restores the travel type saved when the no-target fallback switched it, matching the two
        // enums by member name.
        if (noTargetStillTravel && noTargetStillTravelActivated != NoTargetStillTravelPreviousType.None)
        {
            travelType = (TravelType)Enum.Parse(typeof(TravelType), noTargetStillTravelActivated.ToString());
            noTargetStillTravelActivated = NoTargetStillTravelPreviousType.None;
        }

        // The pre-activated projectile and surrounding objects are cleared for this activation.
        RemovePreActivatedProjectile(true);
        if ((surroundingObjects != null) && (surroundingObjects.Count > 0))
            surroundingObjects.Clear();

        // Abilities disabled until this ability's activation event are enabled again, and the
        // ability is deregistered as activating.
        Originator.EnableOriginatorsAbilitiesAfterEvent(abilityID, AbilityEvent.Activation);
        Originator.RemoveFromActivatingAbilities(this);

        // Raised only for uninterrupted runs, since InterruptAbilityActivation already raised the
        // event for interrupted ones.
        if (!AbilityActivationInterrupted() && abilityActivationCompleteRaiseEvent &&
            abilityActivationCompleteEventType == AbilityActivationCompleteEventType.ActivationComplete)
        {
            RaiseOriginatorsAbilityActivationCompleteEvent(Originator);
        }

        //Prevent the entity from blocking with its weapon for a short while after using an ability.
        Originator.PreventWeaponBlockingForDuration(.7f);
    }

    /// <summary>
    /// Fully destroys the object through its ABC_Projectile. Objects without one are left alone.
    /// </summary>
    void DestroyAbility(GameObject AbilityObj)
    {
        ABC_Projectile absProjectile = AbilityObj.GetComponent<ABC_Projectile>();

        if (absProjectile != null)
            absProjectile.Destroy();
    }

    /// <summary>
    /// Forwards this ability's name and ID to the Originator's activation event.
    /// </summary>
    void RaiseOriginatorsAbilityActivationEvent(ABC_IEntity Originator)
    {
        Originator.RaiseAbilityActivationEvent(name, abilityID);
    }

    /// <summary>
    /// Forwards this ability's name and ID to the Originator's activation-complete event.
    /// </summary>
    void RaiseOriginatorsAbilityActivationCompleteEvent(ABC_IEntity Originator)
    {
        Originator.RaiseAbilityActivationCompleteEvent(name, abilityID);
    }
}
