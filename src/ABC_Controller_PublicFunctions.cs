using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/*
    The ABC_Controller Public Functions is used to dump all the methods that ABC_Controller uses (excluding the custom functionality script). It contains any method that deals with
  activating (i.e. finding input method) and disabling abilities.
*/

public partial class ABC_Controller : MonoBehaviour
{
    /*    SCROLL ABILITIES      */

    /// <summary>
    /// Equip the next scroll ability within the Ability Combat Controller. It will order the ability activation coroutine to start.
    /// </summary>
    /// <param name="ActivateAesthetic">If true, the aesthetic object of the ability will be activated during ability activation.</param>
    public void EquipNextScrollAbility(bool ActivateAesthetic = true)
    {
        StartCoroutine(NextScrollAbility(ActivateAesthetic));
    }

    /// <summary>
    /// Equip the previous scroll ability within the Ability Combat Controller. It will order the ability activation coroutine to start.
    /// </summary>
    /// <param name="ActivateAesthetic">If true, the aesthetic object of the ability will be activated during ability activation.</param>
    public void EquipPreviousScrollAbility(bool ActivateAesthetic = true)
    {
        StartCoroutine(PreviousScrollAbility(ActivateAesthetic));
    }

    /// <summary>
    /// Will disable the current scroll ability the entity has currently equipped (if it has any).
    /// </summary>
    /// <param name="MinNumberOfEnabledConstraint">If true, the current scroll ability will not be disabled if the controller has less than the minimum number of enabled scroll abilities.</param>
    /// <param name="MinNumberOfEnabledToDisable">Must be used with parameter: MinNumberOfEnabledConstraint. The minimum number of enabled scroll abilities needed before disabling.</param>
    public void DisableCurrentScrollAbility(bool MinNumberOfEnabledConstraint = false, int MinNumberOfEnabledToDisable = 2)
    {
        if (MinNumberOfEnabledConstraint)
            if (ScrollAbilityCount() < MinNumberOfEnabledToDisable)
                return;

        if (CurrentScrollAbility != null)
            DisableAbility(CurrentScrollAbility.abilityID);
    }

    /// <summary>
    /// Will enable and equip the requested scroll ability if it isn't already an enabled scroll ability. It will store a reference to
    /// the current scroll ability and quickly enable the requested scroll ability before disabling the stored scroll ability. This is handled
    /// all within the same frame.
    /// </summary>
    /// <param name="NewScrollAbilityID">The scroll ability to enable and swap to.</param>
    /// <param name="MinNumberOfEnabledConstraint">If true, the current scroll ability will only be disabled if the controller has at least the minimum number of enabled scroll abilities.</param>
    /// <param name="MinNumberOfEnabledToDisable">Must be used with parameter: MinNumberOfEnabledConstraint. The minimum number of enabled scroll abilities needed before disabling.</param>
    public void SwapCurrentScrollAbility(int NewScrollAbilityID, bool MinNumberOfEnabledConstraint = false, int MinNumberOfEnabledToDisable = 2)
    {
        // Already an enabled scroll ability, so there is nothing to swap and the current one is
        // left alone.
        if (FindAbility(NewScrollAbilityID).IsAnEnabledScrollAbility()) { return; }

        // -1 marks that no ability will be disabled after the swap. It stays -1 unless the
        // constraint is on, so with the default arguments the old scroll ability remains enabled.
        int storeCurrentScrollAbilityID = -1;

        if (MinNumberOfEnabledConstraint)
        {
            // The count is taken before the new ability is enabled. With the default minimum of 2,
            // one existing scroll ability is not enough to let the old one be disabled.
            if (ScrollAbilityCount() >= MinNumberOfEnabledToDisable)
                if (CurrentScrollAbility != null)
                    storeCurrentScrollAbilityID = CurrentScrollAbility.abilityID;
        }

        // Enable and equip the new ability before disabling the stored one. This way there is
        // always an equipped scroll ability within the frame.
        EnableAbility(NewScrollAbilityID);
        EquipScrollAbility(NewScrollAbilityID);

        // Disabling last means the stored ID refers to the ability that was current before the
        // swap, not to the new one.
        if (storeCurrentScrollAbilityID != -1)
            DisableAbility(storeCurrentScrollAbilityID);
    }

    /// <summary>
    /// Raises the OnScrollAbilitySetAndUnset event when a scroll ability is equipped or disabled (if another ability is not immediately equipped).
    /// </summary>
    /// <param name="ScrollAbilityID">The scroll ability ID related to the enabled or disabled ability.</param>
    /// <param name="ScrollAbilityName">The scroll ability name related to the enabled or disabled ability.</param>
    /// <param name="Set">True, if the scroll ability was setup/equipped/enabled and false if the scroll ability was disabled.</param>
    public void RaiseScrollAbilitySetAndUnsetEvent(int ScrollAbilityID, string ScrollAbilityName, bool Set)
    {
        if (onScrollAbilitySetAndUnset != null)
            onScrollAbilitySetAndUnset(ScrollAbilityID, ScrollAbilityName, Set);
    }

    /// <summary>
    /// Calls the SetupWeapons and SetupScrollAbilities coroutines one after the other.
    /// </summary>
    /// <param name="EquipWeaponID">Equip the weapon corresponding to the weapon ID provided as the current weapon. Set to -1 to find the first available weapon.</param>
    /// <param name="QuickToggle">If true, the weapon will be enabled/disabled without playing the weapon aesthetic (if it has one) to decrease block duration when swapping.</param>
    /// <returns></returns>
    public IEnumerator SetupWeaponsAndScrollAbilities(int EquipWeaponID = -1, bool QuickToggle = true)
    {
        // Weapons are set up fully before scroll abilities. The scroll setup runs inside this
        // coroutine's yield rather than as a separately started coroutine.
        yield return StartCoroutine(SetupWeapons(EquipWeaponID, QuickToggle));
        yield return SetupScrollAbilities();
    }

    /// <summary>
    /// Adjust the current amount of ammo one of the controller's abilities has.
    /// </summary>
    /// <param name="AbilityID">The ability corresponding to the ability ID.</param>
    /// <param name="Value">The adjust value. Can be positive or negative.</param>
    public void AdjustAbilityAmmo(int AbilityID, int Value)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability != null)
            ability.AdjustAmmo(Value, meEntity, true);
    }
    #region Ability Groups

    /// <summary>
    /// Find an ability group using the ability group ID.
    /// </summary>
    /// <param name="AbilityGroupID">The Ability Group ID to search on.</param>
    /// <returns>Returns an ability group with the corresponding Ability Group ID. If an ability group cannot be found null is returned.</returns>
    public AbilityGroup FindAbilityGroup(int AbilityGroupID)
    {
        return (AbilityGroups.Where(a => a.groupID == AbilityGroupID).FirstOrDefault());
    }

    /// <summary>
    /// Find an ability group using the ability group name.
    /// </summary>
    /// <param name="AbilityGroupName">The Ability Group Name to search on.</param>
    /// <returns>Returns an ability group with the corresponding Ability Group Name. If an ability group cannot be found null is returned.</returns>
    public AbilityGroup FindAbilityGroup(string AbilityGroupName)
    {
        return (AbilityGroups.Where(a => a.groupName == AbilityGroupName).FirstOrDefault());
    }

    /// <summary>
    /// Show or hide the GUI of abilities within the Ability Groups element groups.
    /// </summary>
    /// <param name="Enabled">Whether to show the GUI, can be either true or false.</param>
    public void ShowAbilityGroupsGUI(bool Enabled = true)
    {
        foreach (AbilityGroup abilGroup in AbilityGroups)
            abilGroup.ShowAbilityGroupGUI(Enabled);
    }

    /// <summary>
    /// Add or remove from the enable points of an ability group.
    /// </summary>
    /// <param name="GroupID">The group ID of the ability group to adjust.</param>
    /// <param name="AdjustmentValue">The value to adjust the group enable points by.</param>
    public void AdjustAbilityGroupsEnablePoints(int GroupID, float AdjustmentValue)
    {
        AbilityGroup abilGroup = AbilityGroups.Where(item => item.groupID == GroupID).FirstOrDefault();

        if (abilGroup != null)
            abilGroup.AdjustEnableGroupPoints(AdjustmentValue);
    }

    /// <summary>
    /// Toggle an ability group from on or off corresponding to requested state (i.e. on = all abilities in group will be activated and off = active or passive abilities in group
    /// will be disabled).
    /// </summary>
    /// <param name="GroupID">The group ID of the ability group to toggle.</param>
    /// <param name="Enabled">Whether to apply the on or off state to the affected abilities.</param>
    public void ToggleAbilityGroup(int GroupID, bool Enabled = true)
    {
        AbilityGroup abilGroup = AbilityGroups.Where(item => item.groupID == GroupID).FirstOrDefault();

        if (abilGroup != null)
            abilGroup.ToggleOnOff(meEntity, Enabled);
    }

    /// <summary>
    /// Toggle an ability group from on or off corresponding to requested state (i.e. on = all abilities in group will be activated and off = active or passive abilities in group
    /// will be disabled).
    /// </summary>
    /// <param name="GroupName">The group name of the ability group to toggle.</param>
    /// <param name="Enabled">Whether to apply the on or off state to the affected abilities.</param>
    public virtual void ToggleAbilityGroup(string GroupName, bool Enabled = true)
    {
        AbilityGroup abilGroup = AbilityGroups.Where(item => item.groupName == GroupName).FirstOrDefault();

        if (abilGroup != null)
            abilGroup.ToggleOnOff(meEntity, Enabled);
    }

    /// <summary>
    /// Enable an ability group by forcing the activation of all affected abilities within that group.
    /// </summary>
    /// <param name="GroupID">The group ID of the ability group to enable.</param>
    public void EnableAbilityGroup(int GroupID)
    {
        AbilityGroup abilGroup = AbilityGroups.Where(item => item.groupID == GroupID).FirstOrDefault();

        if (abilGroup != null)
            StartCoroutine(abilGroup.EnableAllAbilitiesAndWeapons(meEntity, false));
    }

    /// <summary>
    /// Disable an ability group by forcing the disabling of all affected abilities within that group.
    /// </summary>
    /// <param name="GroupID">The group ID of the ability group to disable.</param>
    public void DisableAbilityGroup(int GroupID)
    {
        AbilityGroup abilGroup = AbilityGroups.Where(item => item.groupID == GroupID).FirstOrDefault();

        if (abilGroup != null)
            StartCoroutine(abilGroup.DisableAllAbilitiesAndWeapons(meEntity, 0.0f));
    }

    /// <summary>
    /// Delete an ability group from ability groups that the controller has.
    /// </summary>
    /// <param name="GroupName">The group name of the ability group to delete.</param>
    public void DeleteAbilityGroup(string GroupName)
    {
        AbilityGroup deleteAbilGroup = FindAbilityGroup(GroupName);

        if (deleteAbilGroup == null) { return; }

        AbilityGroups.Remove(deleteAbilGroup);
    }

    /// <summary>
    /// Delete an ability group from ability groups that the controller has.
    /// </summary>
    /// <param name="GroupID">The group ID of the ability group to delete.</param>
    public void DeleteAbilityGroup(int GroupID)
    {
        AbilityGroup deleteAbilGroup = FindAbilityGroup(GroupID);

        if (deleteAbilGroup == null) { return; }

        AbilityGroups.Remove(deleteAbilGroup);
    }
    #endregion
    /*    MISCELLANEOUS ABILITY FUNCTIONS        */

    /// <summary>
    /// Called whenever an ability is triggered or collides with something. It will find the after event links of the ability and enable those abilities.
    /// </summary>
    /// <param name="AbilityID">The ability ID of the ability activation or collision relative to the event</param>
    /// <param name="AbilityEvent">An event related to the ability - can be Activation (activated) or Collision (collided)</param>
    public void EnableAbilitiesAfterEvent(int AbilityID, AbilityEvent AbilityEvent)
    {
        List<ABC_Ability> abilitiesFound = null;

        switch (AbilityEvent)
        {
            case global::AbilityEvent.Activation:
                // Only abilities flagged to enable after an event and that list this ability ID
                // under activation are picked.
                abilitiesFound = CurrentAbilities.Where(item => item.enableAfterEvent && item.enableAfterAbilityIDsActivated.Contains(AbilityID)).ToList();
                break;

            case global::AbilityEvent.Collision:
                abilitiesFound = CurrentAbilities.Where(item => item.enableAfterEvent && item.enableAfterAbilityIDsCollide.Contains(AbilityID)).ToList();
                break;
        }

        // An event value outside Activation and Collision leaves the list null, and this loop
        // would then throw.
        foreach (ABC_Ability ability in abilitiesFound)
        {
            StartCoroutine(ability.Enable(0.0f, meEntity));
            AddToDiagnosticLog(ability.name + " enabled due to after event ability: " + AbilityEvent.ToString());
        }
    }



    /*    ACTIVE MELEE ABILITIES    */

    /// <summary>
    /// Adds a passed ability to the activeMeleeAbilities dictionary plus its associated objects.
    /// </summary>
    /// <param name="Ability">An instance of the ability</param>
    /// <param name="AbilityObject">The ability object to associate with the ability</param>
    public void AddToActiveMeleeAbilities(ABC_Ability Ability, GameObject AbilityObject)
    {
        // One ability can own several live objects, so later objects are appended to the existing
        // list rather than replacing it.
        if (activeMeleeAbilities.ContainsKey(Ability))
            activeMeleeAbilities[Ability].Add(AbilityObject);
        else
        {
            List<GameObject> objects = new List<GameObject>();
            objects.Add(AbilityObject);
            activeMeleeAbilities.Add(Ability, objects);
        }
    }



    /// <summary>
    /// Removes an ability from the active melee abilities list. If more than one ability object exists in the dictionary. The ability will not be removed
    /// until all ability objects are disabled.
    /// </summary>
    /// <param name="Ability">The instance of the ability to remove.</param>
    /// <param name="AbilityObjDisabledCountToRemove">The number of ability objects that need to be disabled before the ability can be removed.</param>
    public void RemoveFromActiveMeleeAbilities(ABC_Ability Ability, int AbilityObjDisabledCountToRemove = 0)
    {
        if (!activeMeleeAbilities.ContainsKey(Ability)) { return; }

        if (AbilityObjDisabledCountToRemove > 0)
        {
            // Only objects no longer active in the hierarchy count towards removal. Example: three
            // objects with two disabled and a required count of 3 keep the ability tracked.
            if (activeMeleeAbilities[Ability].Where(obj => !obj.activeInHierarchy).Count() < AbilityObjDisabledCountToRemove)
                return;
        }

        // Removing the entry also ends IsActivatingAbility for it once no other abilities remain
        // tracked.
        activeMeleeAbilities.Remove(Ability);
        // Blocking is held off for 0.7 seconds after every removal, including ones forced with a
        // count of 0.
        StartCoroutine(PreventWeaponBlockingForDuration(0.7f)); //Disable weapon blocking so there is never an issue with toggling a weapon back on after an ability.
    }

    /*    ACTIVATING ABILITIES    */

    /// <summary>
    /// Adds an ability to the activatingAbilities list
    /// </summary>
    /// <param name="Ability">The ability to add</param>
    public void AddToActivatingAbilities(ABC_Ability Ability)
    {
        activatingAbilities.Add(Ability);
    }

    /// <summary>
    /// Remove the ability from the activatingAbilities list.
    /// </summary>
    /// <param name="Ability">The ability to remove</param>
    public void RemoveFromActivatingAbilities(ABC_Ability Ability)
    {
        // Removes one occurrence only. AddToActivatingAbilities does not guard against duplicates,
        // so an ability added twice has to be removed twice.
        if (activatingAbilities.Contains(Ability))
            activatingAbilities.Remove(Ability);
    }

    /// <summary>
    /// Returns whether the controller is currently activating an ability. Checks both activeMeleeAbilities and activatingAbilities lists.
    /// </summary>
    /// <returns>True if an ability is currently being activated</returns>
    public bool IsActivatingAbility()
    {
        // Either an activating or an active melee ability counts. Target removal and ability
        // activation are both gated on this.
        if (activatingAbilities.Count > 0 || activeMeleeAbilities.Count > 0)
            return true;

        return false;
    }

    /*    ABILITY ACTIVATION     */

    /// <summary>
    /// Determines whether the entity can activate an ability based on if its still activating an ability, the interval since the last ability activation, if ability activation
    /// has been disabled and if idle mode has been enabled.
    /// </summary>
    /// <returns>Returns true if you are allowed to activate abilities and false if you are not allowed to activate abilities.</returns>
    public bool AbilityActivationPermitted()
    {
        // All four conditions must hold. Idle mode only blocks activation when ability input is
        // not set to end idle mode.
        if (!IsActivatingAbility() && !AbilitiesBlockedByActivationInterval() && canActivateAbilities && !toggledAbilityRestrictsAbilityActivation)
            if (!inIdleMode || (inIdleMode && deactiveIdleModeOnAbilityInput))
                return true;

        return false;
    }

    /// <summary>
    /// Disable ability activation by setting canActivateAbilities variable to false (to re-enable, call EnableAbilityActivation
    /// </summary>
    public void DisableAbilityActivation()
    {
        canActivateAbilities = false;
    }

    /// <summary>
    /// Enable ability activation by setting canActivateAbilities variable to true (to re-disable, call
    /// DisableAbilityActivation.
    /// </summary>
    public void EnableAbilityActivation()
    {
        canActivateAbilities = true;
    }

    /// <summary>
    /// Temporarily adjust ability activation interval by adding or subtracting from abilityActivationInterval. The adjustment is only applied to the next ability.
    /// </summary>
    /// <param name="IntervalAdjustment">By how much to adjust the ability activation interval. It can be positive or negative.</param>
    public void TemporarilyAdjustAbilityActivationInterval(float IntervalAdjustment)
    {
        tempAbilityActivationIntervalAdjustment = IntervalAdjustment;
    }

    /// <summary>
    /// Temporarily disable ability activation by calling DisableAbilityActivation and enabling it after a duration (by default its 1second). If ability activation has already
    /// been disabled the function will do nothing.
    /// </summary>
    /// <param name="Duration">The duration of to disable ability activation for (default: 1second)</param>
    public void TemporarilyDisableAbilityActivation(float Duration = 1.0f)
    {
        // Skipping when activation is already disabled stops this timer from re-enabling
        // activation that something else turned off.
        if (canActivateAbilities)
        {
            DisableAbilityActivation();
            // Invoke looks the method up by name, so renaming EnableAbilityActivation silently
            // stops the re-enable.
            Invoke("EnableAbilityActivation", Duration);
        }
    }

    /*    ABILITY INTERRUPTION    */

    /// <summary>
    /// Returns whether an ability has had its activation interrupted.
    /// </summary>
    /// <returns></returns>
    public bool AbilityActivationCurrentlyInterrupted()
    {
        foreach (ABC_Ability ability in activeMeleeAbilities.Keys)
        {
            if (ability.AbilityActivationInterrupted()) { return true; }
        }

        foreach (ABC_Ability ability in activatingAbilities)
        {
            if (ability.AbilityActivationInterrupted()) { return true; }
        }

        return false;
    }

    /// <summary>
    /// Interrupt ability activation of all active melee and activating abilities, clearing the recorded key input history.
    /// </summary>
    /// <param name="HitInterrupted">Passed into the ability for ability to track whether hit interruption has happened during ability activation.</param>
    public void InterruptAbilityActivation(bool HitInterrupted = false)
    {
        // The input history is cleared first, so a combo in progress cannot continue after the
        // interrupt.
        recordedKeyInputHistory.Clear();

        foreach (ABC_Ability ability in activeMeleeAbilities.Keys)
            ability.InterruptAbilityActivation(meEntity, HitInterrupted);

        foreach (ABC_Ability ability in activatingAbilities)
            ability.InterruptAbilityActivation(meEntity, HitInterrupted);
    }

    /// <summary>
    /// Allow hits to interrupt ability activation by calling InterruptAbilityActivation.
    /// </summary>
    public void ActivateHitInterruptsAbilityActivation()
    {
        if (hitsInterruptCasting)
            InterruptAbilityActivation(true);
    }

    /// <summary>
    /// Allow hits to prevent ability activation (for a period of time set by the unit) by calling DisableHitRestrictsAbilityActivation after a hit.
    /// </summary>
    public void ActivateHitRestrictsAbilityActivation()
    {
        if (!hitsPreventCasting) { return; }

        hitRestrictsAbilityActivation = true;
        AddToDiagnosticLog("Hit has prevented casting for a duration " + gameObject.name + " will not be able to attack (unless special conditions)");
        // Cancelling the pending re-enable lets a new hit restart the timer instead of an earlier
        // hit ending the restriction early.
        CancelInvoke("DisableHitRestrictsAbilityActivation");
        Invoke("DisableHitRestrictsAbilityActivation", hitsPreventCastingDuration);
    }

    /// <summary>
    /// Allow hits to prevent ability activation (for a period of time set by the unit) by calling DisableHitRestrictsAbilityActivation after a hit.
    /// </summary>
    /// <param name="Duration">If the hitsPreventCastingDuration is less than this duration, the duration will be set to this value.</param>
    public void ActivateHitRestrictsAbilityActivation(float Duration)
    {
        if (!hitsPreventCasting) { return; }

        hitRestrictsAbilityActivation = true;
        AddToDiagnosticLog("Hit has prevented casting for a duration " + gameObject.name + " will not be able to attack (unless special conditions)");
        CancelInvoke("DisableHitRestrictsAbilityActivation");

        // The longer of the configured duration and the passed duration wins. Example: configured
        // 1.5 and passed 2.0 gives 2.0, and passed 1.0 still gives 1.5.
        float newDuration = hitsPreventCastingDuration;
        if (Duration > newDuration)
            newDuration = Duration;

        Invoke("DisableHitRestrictsAbilityActivation", newDuration);
    }

    /*    INPUT FUNCTIONS     */

    /// <summary>
    /// Returns whether the current scroll ability activation button has been pressed on key down (or button is held)
    /// </summary>
    /// <param name="OnPress">True means it will return true on the keyDown button press</param>
    /// <returns>Returns whether the current scroll ability activation button has been pressed</returns>
    public bool CurrentScrollAbilityButtonPressed(bool OnPress = true)
    {
        if (OnPress && ButtonPressed(ControllerButtonPressState.ActivateCurrentScrollAbility, ControllerButtonPressType.Press, playerNumber))
            return true;
        else if (!OnPress && ButtonPressed(ControllerButtonPressState.ActivateCurrentScrollAbility, ControllerButtonPressType.Hold, playerNumber))
            return true;

        return false;
    }

    /// <summary>
    /// Returns whether the cancel button has been pressed
    /// </summary>
    /// <returns>Returns whether the CancelTriggered has been pressed</returns>
    public bool CancelTriggered()
    {
        if (enableAI && aiRestrictSystemTriggers) { return false; }

        if (!inputCancelEnabled) { return false; }

        if (ButtonPressed(ControllerButtonPressState.Cancel, ControllerButtonPressType.Press, playerNumber))
            return true;

        return false;
    }

    /// <summary>
    /// Will return a missed position Vector3 (found by abilityMissMinOffset and abilityMissMaxOffset variables) if the miss calculation has been successful.
    /// The globalAbilityMissChance is used to calculate the chance of success.
    /// </summary>
    /// <returns>Returns a position offset Vector3 randomly calculated by x, y, and z miss min and max offset variables</returns>
    public Vector3 GetMissChancePositionOffset()
    {
        Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);

        // A chance of zero skips the roll entirely, and a failed roll leaves the zero offset, so
        // most calls return Vector3.zero.
        if (globalAbilityMissChance == 0.0f || !ABC_Utilities.DiceRoll(1.0f, globalAbilityMissChance)) { return offset; }

        // Each axis is drawn on its own between its min and max offset.
        offset = new Vector3(Random.Range(abilityMissMinOffset.x, abilityMissMaxOffset.x), Random.Range(abilityMissMinOffset.y, abilityMissMaxOffset.y), Random.Range(abilityMissMinOffset.z, abilityMissMaxOffset.z));

        return offset;

    }


    /*    TARGETTING    */

    /// <summary>
    /// Gets the target gameObject selected (if one exists)
    /// </summary>
    /// <returns>The current targetObject if it is not null (otherwise returns null)</returns>
    public GameObject GetCurrentTarget()
    {
        if (targetObject != null)
            return targetObject;

        return null;
    }

    /// <summary>
    /// Gets the soft target gameObject selected (if one exists).
    /// </summary>
    /// <returns>The current softTarget if it is not null (otherwise returns null).</returns>
    public GameObject GetCurrentSoftTarget()
    {
        if (softTarget != null)
            return softTarget;

        return null;
    }

    /// <summary>
    /// Sets the object passed as the new target (so long as the new target is active in the hierarchy).
    /// </summary>
    /// <param name="Target">The object to set as the new target</param>
    public void SetNewTarget(GameObject Target)
    {
        // Inactive objects are ignored, so a target that has been disabled cannot be set this way.
        if (Target.activeInHierarchy)
            SetTarget(Target, false, true, false);
    }

    /// <summary>
    /// Selects a new ability target or soft target via mouse click depending on the function called.
    /// </summary>
    /// <param name="Type">The type of target select - Target, Mouse or World</param>
    /// <param name="SoftTargetOverride">The soft target override setting to store.</param>
    public void SelectNewTarget(TargetType Type = TargetType.Target, bool SoftTargetOverride = false)
    {
        // The override is stored even for types that do not use it, and it stays until the next
        // call.
        softTargetOverride = SoftTargetOverride;

        switch (Type)
        {
            case TargetType.Target:
                waitingOnNewTarget = true;
                break;
            case TargetType.Mouse:
                waitingOnNewMouseTarget = true;
                break;
            case TargetType.World:
                waitingOnNewWorldTarget = true;
                break;
        }
    }

    /// <summary>
    /// Returns whether a new target has been selected (or different target based on Type) via mouse click.
    /// </summary>
    /// <param name="Type"></param>
    /// <returns></returns>
    public bool NewTargetSelected(TargetType Type = TargetType.Target)
    {
        switch (Type)
        {
            case TargetType.Target:
                // The waiting flag is cleared elsewhere when selection completes. A type that was
                // never requested therefore reports as already selected.
                if (!waitingOnNewTarget) { return true; }
                break;
            case TargetType.Mouse:
                if (!waitingOnNewMouseTarget) { return true; }
                break;
            case TargetType.World:
                if (!waitingOnNewWorldTarget) { return true; }
                break;
        }

        return false;
    }

    /// <summary>
    /// Removes any target from the ABC Controller by nulling out the target object referenc. Will not be able to be called whilst
    /// an ability is being activated. This can be overrided using BypassRestrictions.
    /// </summary>
    /// <param name="BypassRestrictions">True will override whether a unit can have its targtet deselected (like casting or using disableDeselect) and will null out a target anyway.</param>
    public void RemoveTarget(bool BypassRestrictions = false)
    {
        // Deselection is refused while disableDeselect is set or an ability is activating, unless
        // BypassRestrictions is true.
        if (disableDeselect || IsActivatingAbility())
            if (!BypassRestrictions)
                return;

        ShowTargetIndicator(false, null);
        // The old target's tracker is updated before the reference is nulled, so it stops listing
        // this entity as a targeter.
        if (targetObject != null) { ABC_Utilities.GetStaticABCEntity(targetObject).RemoveObjectFromTargeterTracker(meEntity.gameObject); }
        targetObject = null;
        if (targetSelectRaiseEvent) { meEntity.RaiseTargetSetEvent(null); }
    }

    /// <summary>
    /// Removes any soft target from the ABC Controller by nulling out the soft target object reference. Will not be able to be called whilst
    /// an ability is being activated. This can be overrided using BypassRestrictions.
    /// </summary>
    /// <param name="BypassRestrictions">True will override whether a unit can have its targtet deselected (like casting or using disableDeselect) and will null out a target anyway.</param>
    public void RemoveSoftTarget(bool BypassRestrictions = false)
    {
        if (disableDeselect || IsActivatingAbility())
            if (!BypassRestrictions)
                return;

        ShowSoftTargetIndicator(false, null);
        softTarget = null;
        if (softTargetSetRaiseEvent) { meEntity.RaiseSoftTargetSetEvent(null); }
    }

    /// <summary>
    /// Removes the world target information (world target gameObject and Vector3 position).
    /// </summary>
    public void RemoveWorldTarget(bool BypassRestrictions = false)
    {
        // Clears the stored world target unconditionally. BypassRestrictions has no effect here.
        worldTargetObject = null;
        worldTargetPosition = Vector3.zero;
    }

    /// <summary>
    /// Raises the onTargetSet event.
    /// </summary>
    /// <param name="Target">The target object that has been set</param>
    public void RaiseTargetSetEvent(GameObject Target)
    {
        if (onTargetSet != null)
            onTargetSet(Target);
    }

    /// <summary>
    /// Raises the onSoftTargetSet event.
    /// </summary>
    /// <param name="SoftTarget">The target object that has been soft set</param>
    public void RaiseSoftTargetSetEvent(GameObject SoftTarget)
    {
        if (onSoftTargetSet != null)
            onSoftTargetSet(SoftTarget);
    }

    /*     GUI FUNCTIONS     */

    /// <summary>
    /// Returns whether the entity's cross hair override is active.
    /// </summary>
    /// <param name="ReturnTrueIfNotSetup">If true, this function will return true if the cross hair has not been setup. Leave as false if you plan on using this for HUD setups.</param>
    /// <returns>Returns true if the cross hair override is active (or, with ReturnTrueIfNotSetup, the cross hair is not enabled or not shown on key), otherwise false.</returns>
    public bool IsCrossHairOverrideActive(bool ReturnTrueIfNotSetup = false)
    {
        // With ReturnTrueIfNotSetup, a disabled crosshair or one not shown on key also counts as
        // an active override.
        if (showCrossHairOverride || (ReturnTrueIfNotSetup && (!crosshairEnabled || !showCrossHairOnKey)))
            return true;

        return false;
    }

    /// <summary>
    /// Restores the current mana to the maximum mana value
    /// </summary>
    public void RestoreMana()
    {
        currentMana = currentMaxMana;
    }

    /// <summary>
    /// Adjust the current maximum mana by an amount. Can be positive or negative. If RestoreFullMana is true, the current mana will be restored to full after the max mana is
    /// adjusted.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    /// <param name="RestoreFullMana">Whether to fully restore the unit's mana after the maximum mana adjustment</param>
    public void AdjustMaxMana(float Amount, bool RestoreFullMana = false)
    {
        // The max is not clamped, and current mana is not trimmed here. RegenMana caps current
        // mana at the next tick.
        currentMaxMana += Amount;
        if (RestoreFullMana)
            RestoreMana();
    }

    /// <summary>
    /// Adjust the current mana by an amount. Can be positive or negative.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    public void AdjustMana(float Amount)
    {
        // Only the lower bound is applied here. Amounts above the max are trimmed by RegenMana on
        // its next tick.
        currentMana += Amount;
        if (currentMana < 0)
            currentMana = 0;
    }

    /// <summary>
    /// Adjust the amount of mana regeneration a unit has per second. Can be positive or negative.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    public void AdjustManaRegen(float Amount)
    {
        manaRegenPerSecond += Amount;
        // Negative regen is clamped to zero, so regen cannot drain mana.
        if (manaRegenPerSecond < 0)
            manaRegenPerSecond = 0;
    }

    /// <summary>
    /// Restores the current block durability to the maximum block durability value
    /// </summary>
    public void RestoreBlockDurability()
    {
        currentBlockDurability = currentMaxBlockDurability;
    }

    /// <summary>
    /// Adjust the current maximum block durability by an amount. Can be positive or negative. If RestoreFullBlockDurability is true, the current block durability will be restored
    /// to full after the max block durability is adjusted.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    /// <param name="RestoreFullBlockDurability">Whether to fully restore the unit's block durability after the maximum block durability adjustment</param>
    public void AdjustMaxBlockDurability(float Amount, bool RestoreFullBlockDurability = false)
    {
        // Like max mana, this is not clamped, and current durability is not trimmed to it here.
        currentMaxBlockDurability += Amount;
        if (RestoreFullBlockDurability)
            RestoreBlockDurability();
    }

    /// <summary>
    /// Adjust the current block durability by an amount. Can be positive or negative.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    public void AdjustBlockDurability(float Amount)
    {
        currentBlockDurability += Amount;
        // Clamped only at zero. There is no upper clamp in this method.
        if (currentBlockDurability < 0)
            currentBlockDurability = 0;
    }

    /// <summary>
    /// Adjust the amount of block durability regeneration a unit has per second. Can be positive or negative.
    /// </summary>
    /// <param name="Amount">The amount to adjust by</param>
    public void AdjustBlockDurabilityRegen(float Amount)
    {
        blockDurabilityRegenPerSecond += Amount;
        if (blockDurabilityRegenPerSecond < 0)
            blockDurabilityRegenPerSecond = 0;
    }


    /*    PRIVATE FUNCTIONS   */
    #region Private Functions

    #region Setup Functions

    /// <summary>
    /// Initialises the controller for first use: creates pools, sets up input combos, mana, block durability, GUI, ability groups, weapons and scroll abilities,
    /// then starts the repeating regen, targeting and AI handlers.
    /// </summary>
    /// <param name="GameReload">If true, global elements are reloaded and mana/block durability are not restored to full</param>
    /// <param name="WeaponEquipID">The weapon ID of a weapon to equip as the intial weapon during setup.</param>
    /// <returns></returns>
    private IEnumerator InitialiseComponent(bool GameReload = false, int WeaponEquipID = -1)
    {
        //Some Reset Functions
        if (GameReload) { ReloadGlobalElements(); }

        CreatePools();

        GenerateListOfAbilityInputComboKeys();

        EnableAbilityActivation();

        // A reload keeps current mana and durability, and only a fresh start restores them to
        // full.
        if (fullManaOnEnable && !GameReload) { RestoreMana(); }
        if (fullBlockDurabilityOnEnable && !GameReload) { RestoreBlockDurability(); }
        ShowManaGUI(false);

        SetupUIIcons();

        ShowAbilityGroupsGUI(false);

        //Check if first time controller has included ability group or whether controller has been reloaded.
        yield return StartCoroutine(SetupAbilityGroups(!GameReload));

        weaponBeingToggled = false;
        // Weapon and scroll setup are awaited before blocking is re-enabled, so no block starts
        // mid-toggle.
        yield return StartCoroutine(SetupWeaponsAndScrollAbilities(WeaponEquipID, true));
        weaponBlockingDisabled = false;

        // Trigger links are set up after abilities and weapons exist.
        SetupAbilityTriggerLinks();

        //Setup information for regen mana every second
        InvokeRepeating("RegenMana", 1.0f, 1.0f);
        InvokeRepeating("RegenBlockDurability", 1.0f, 1.0f);

        //Invoke Targetting If Allowed 
        //Target Select 
        if (targetSelectType != TargetType.Manual && targetSelectInterval > 0.0f)
            InvokeRepeating("TargetSelectHandler", 1.0f, targetSelectInterval);
        //Auto Target
        if (autoTargetSelect && autoTargetInterval > 0.0f)
            InvokeRepeating("AutoTargetHandler", 2.0f, autoTargetInterval);

        if (allowAbilitiesToRandomlySwapPositions)
            InvokeRepeating("RandomlySwapAbilityPositions", 1.0f, abilityRandomPositionSwapInterval);

        // INVOKING AI Operations 

        BlockAINavigation(false);
        // Zero would make the repeat rate below zero-length. The AI check rate is capped at 0.2
        // seconds even for larger intermissions.
        if (minimumAICheckIntermission == 0.0f)
            minimumAICheckIntermission = 0.2f;
        InvokeRepeating("AutoCastHandler", 0.0f, Mathf.Min(0.2f, minimumAICheckIntermission));
        // A random start delay spreads navigation checks across entities so they do not all run on
        // the same frame.
        InvokeRepeating("AINavigationWanderHandler", Random.Range(0.0f, 2.0f), 1.0f);
        InvokeRepeating("AINavigationHandler", Random.Range(0.0f, 3.0f), 0.3f);
        // A zero aiNavNewDestinationInterval makes InvokeRepeating's repeat rate zero.
        InvokeRepeating("AINavigationNewTargetInterval", aiNavNewDestinationInterval, aiNavNewDestinationInterval);
    }

    /// <summary>
    /// Setups up the weapons that the ability controller contains. Will equip a weapon based on an equip weapon ID provided or will find the first available weapon to equip.
    /// </summary>
    /// <param name="QuickToggle">If true, the weapon will be enabled/disabled without playing the weapon aesthetic (if it has one) to decrease block duration when swapping.</param>
    /// <param name="EquipWeaponID">Equip the weapon corresponding to the weapon ID provided as the current weapon. Set to -1 to find the first available weapon.</param>
    /// <returns></returns>
    private IEnumerator SetupWeapons(int EquipWeaponID = -1, bool QuickToggle = true)
    {
        //Make Sure at least one weapon
        if (CurrentWeapons.Count() != 0)
        {
            //Disable All Other Enabled Weapons First
            foreach (Weapon weapon in CurrentWeapons.ToList().Where(w => w.IsEnabled() && w != CurrentEquippedWeapon))
            {
                yield return StartCoroutine(ToggleWeapon(weapon, WeaponState.UnEquip));
            }

            //If No Weapon Equipped Equip One
            if (CurrentEquippedWeapon == null || !CurrentEquippedWeapon.IsEnabled() || EquipWeaponID > -1)
            {
                CurrentEquippedWeapon = null;

                //Use the equip weapon ID
                if (EquipWeaponID > -1)
                {
                    CurrentEquippedWeapon = FindWeapon(EquipWeaponID);
                    // A disabled weapon with the requested ID is not equipped, and setup falls
                    // back to the first enabled weapon.
                    if (CurrentEquippedWeapon != null && !CurrentEquippedWeapon.IsEnabled()) { CurrentEquippedWeapon = null; }
                }

                //Else use the first found weapon
                if (CurrentEquippedWeapon == null)
                {
                    // Stays null when no weapon is enabled.
                    CurrentEquippedWeapon = CurrentWeapons.Where(w => w.IsEnabled()).FirstOrDefault();
                }
            }

            //Equip The Current Weapon if not currently idle
            if (inIdleMode)
                StartCoroutine(ToggleWeapon(CurrentEquippedWeapon, WeaponState.UnEquip, QuickToggle));
            else
                StartCoroutine(ToggleWeapon(CurrentEquippedWeapon, WeaponState.Equip, QuickToggle));
        }
    }

    /// <summary>
    /// Setups up the scroll abilities that the ability controller contains. Will equip a scroll ability.
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetupScrollAbilities()
    {
        //Make Sure at least one scroll ability
        if (CurrentAbilities.Where(a => a.IsAnEnabledScrollAbility()).Count() == 0) { yield break; }
        {
            //Disable All Scroll Abilities First
            foreach (ABC_Ability ability in CurrentAbilities.Where(a => a.IsAScrollAbility()))
            {
                // Every scroll ability is disabled first, so only one ends up enabled afterwards.
                yield return StartCoroutine(DisableScrollAbility(ability, false));
            }

            //If No Ability Equipped Equip One
            if (CurrentScrollAbility == null || !CurrentScrollAbility.IsAnEnabledScrollAbility())
                CurrentScrollAbility = CurrentAbilities.Where(a => a.IsAnEnabledScrollAbility()).FirstOrDefault();

            //Enable The Current Ability if not currently idle
            if (inIdleMode)
                StartCoroutine(DisableScrollAbility(CurrentScrollAbility));
            else
                StartCoroutine(EnableScrollAbility(CurrentScrollAbility, playScrollAnimationOnEnable));
        }
    }

    #endregion

    #region Ability Activation

    /// <summary>
    /// Returns whether abilities are currently blocked by the ability activation interval.
    /// </summary>
    /// <returns>Returns true if abilities are blocked from being activated by the ability activation interval and false otherwise.</returns>
    private bool AbilitiesBlockedByActivationInterval()
    {
        // Zero last-activation time means nothing has been activated yet, so the interval never
        // blocks the first ability. The temporary adjustment is cleared only when the interval
        // check passes, so it applies to exactly one gap. Example: interval 1.0, adjustment -0.4,
        // last activation at 10.0 gives the next activation from 10.6 on, and after that the full
        // 1.0 applies again.
        if (timeOfLastAbilityActivation == 0.0f || Time.time - timeOfLastAbilityActivation >= abilityActivationInterval + tempAbilityActivationIntervalAdjustment)
        {
            // Cleared every time the check passes, so a later
            // TemporarilyAdjustAbilityActivationInterval call replaces rather than adds to an
            // unused adjustment.
            tempAbilityActivationIntervalAdjustment = 0.0f;
            return false;
        }

        return true;
    }

    #endregion

    #region Input Functions

    /// <summary>
    /// Returns whether the button type stated by the State variable has been pressed on the state PressType. Depending on the input type set for that button,
    /// it will look for the key or the button.
    /// 
    /// If cycling weapons using the mouse scroll is enabled, the mouse scroll wheel will also register for the next and previous weapon buttons.
    /// </summary>
    /// <param name="State">The button press state - normally the type of button e.g. Cancel</param>
    /// <param name="PressType">The press state type either on press of button or button being held down.</param>
    /// <param name="playerNumber">The player whose input is checked.</param>
    /// <returns>True if the button has been pressed</returns>
    private bool ButtonPressed(ControllerButtonPressState State, ControllerButtonPressType PressType = ControllerButtonPressType.Press, TiltFive.PlayerIndex playerNumber = TiltFive.PlayerIndex.One)
    {
        InputType inputType = InputType.Button;
        // KeyCode defaults to its zero value when the state has no case here.
        KeyCode keyCode = new KeyCode();
        string buttonCode = "";
        bool mouseScrollDown = false, mouseScrollUp = false;

        //Get The Specific Key / Button To Press
        switch (State)
        {
            case ControllerButtonPressState.TargetClick:
                inputType = clickForTargetInputType;
                keyCode = clickForTargetKey;
                buttonCode = clickForTargetButton;
                break;

            case ControllerButtonPressState.Cancel:
                inputType = inputCancelInputType;
                keyCode = inputCancelKey;
                buttonCode = inputCancelButton;
                break;

            case ControllerButtonPressState.IdleToggle:
                inputType = idleToggleInputType;
                keyCode = idleToggleKey;
                buttonCode = idleToggleButton;
                break;

            case ControllerButtonPressState.NextTarget:
                inputType = tabTargetNextInputType;
                keyCode = tabTargetNextKey;
                buttonCode = tabTargetNextButton;
                break;

            case ControllerButtonPressState.PreviousTarget:
                inputType = tabTargetPrevInputType;
                keyCode = tabTargetPrevKey;
                buttonCode = tabTargetPrevButton;
                break;

            case ControllerButtonPressState.ConfirmSoftTarget:
                inputType = softTargetConfirmInputType;
                keyCode = softTargetConfirmKey;
                buttonCode = softTargetConfirmButton;
                break;

            case ControllerButtonPressState.AutoTarget:
                inputType = autoTargetInputType;
                keyCode = autoTargetKey;
                buttonCode = autoTargetButton;
                break;

            case ControllerButtonPressState.ActivateCurrentScrollAbility:
                inputType = activateCurrentScrollAbilityInputType;
                keyCode = activateCurrentScrollAbilityKey;
                buttonCode = activateCurrentScrollAbilityButton;
                break;

            case ControllerButtonPressState.NextScrollAbility:
                inputType = nextScrollInputType;
                keyCode = nextScrollKey;
                buttonCode = nextScrollButton;
                break;

            case ControllerButtonPressState.PreviousScrollAbility:
                inputType = previousScrollInputType;
                keyCode = previousScrollKey;
                buttonCode = previousScrollButton;
                break;

            case ControllerButtonPressState.ShowCrossHair:
                inputType = showCrossHairInputType;
                keyCode = showCrossHairKey;
                buttonCode = showCrossHairButton;
                break;

            case ControllerButtonPressState.ScrollAbilityReload:
                inputType = reloadScrollAbilityInputType;
                keyCode = reloadScrollAbilityKey;
                buttonCode = reloadScrollAbilityButton;
                break;

            case ControllerButtonPressState.WeaponReload:
                inputType = reloadWeaponInputType;
                keyCode = reloadWeaponKey;
                buttonCode = reloadWeaponButton;
                break;

            case ControllerButtonPressState.NextWeapon:
                inputType = nextWeaponInputType;
                keyCode = nextWeaponKey;
                buttonCode = nextWeaponButton;
                // The mouse wheel is checked in addition to the configured key or button.
                if (cycleWeaponsUsingMouseScroll)
                    mouseScrollDown = true;
                break;

            case ControllerButtonPressState.PreviousWeapon:
                inputType = previousWeaponInputType;
                keyCode = previousWeaponKey;
                buttonCode = previousWeaponButton;
                if (cycleWeaponsUsingMouseScroll)
                    mouseScrollUp = true;
                break;

            case ControllerButtonPressState.DropCurrentWeapon:
                inputType = weaponDropInputType;
                keyCode = weaponDropKey;
                buttonCode = weaponDropButton;
                break;

            case ControllerButtonPressState.WeaponBlock:
                inputType = weaponBlockInputType;
                keyCode = weaponBlockKey;
                buttonCode = weaponBlockButton;

                break;

            case ControllerButtonPressState.WeaponParry:
                inputType = weaponParryInputType;
                keyCode = weaponParryKey;
                buttonCode = weaponParryButton;

                break;
        }

        //If we're using Press
        if (PressType == ControllerButtonPressType.Press)
        {
            if (inputType == InputType.Key)
                if (ABC_InputManager.GetKeyDown(keyCode, playerNumber))
                    return true;

            if (inputType == InputType.Button)
                if (ABC_InputManager.GetButtonDown(buttonCode, playerNumber))
                    return true;

            // A positive wheel axis means next weapon and a negative one means previous weapon.
            // With Hold, the axis is read the same way as with Press.
            if (mouseScrollDown)
                if (ABC_InputManager.GetAxis("Mouse ScrollWheel") > 0.0f)
                    return true;

            if (mouseScrollUp)
                if (ABC_InputManager.GetAxis("Mouse ScrollWheel") < 0.0f)
                    return true;
        }
        else if (PressType == ControllerButtonPressType.Hold)
        {
            if (inputType == InputType.Key)
                if (ABC_InputManager.GetKey(keyCode, playerNumber))
                    return true;

            if (inputType == InputType.Button)
                if (ABC_InputManager.GetButton(buttonCode, playerNumber))
                    return true;

            if (mouseScrollDown)
                if (ABC_InputManager.GetAxis("Mouse ScrollWheel") > 0.0f)
                    return true;

            if (mouseScrollUp)
                if (ABC_InputManager.GetAxis("Mouse ScrollWheel") < 0.0f)
                    return true;
        }

        return false;
    }

    #endregion

    #region Mana Functions

    /// <summary>
    /// Adjust the current amount of mana a unit has by the set manaRegenPerSecond. This is invoked from script and is run every second. It is limited by max mana so it cannot
    /// go over max mana.
    /// </summary>
    private void RegenMana()
    {
        // A max of zero or below forces mana to zero every tick.
        if (currentMaxMana > 0.0f)
        {
            // Regen adds the full per-second amount, then the cap below trims overshoot. Example:
            // 95 of 100 with regen 10 becomes 105 and then 100.
            if (manaRegenPerSecond > 0.0f && currentMana < currentMaxMana)
                currentMana += manaRegenPerSecond;

            if (currentMana > currentMaxMana)
                currentMana = currentMaxMana;

            if (currentMana < 0.0f) { currentMana = 0.0f; }
        }
        else
            currentMana = 0.0f;
    }

    #endregion

    #region GUI Functions

    /// <summary>
    /// Updates the mana GUI with the current mana value and the current max mana value.
    /// </summary>
    private void UpdateManaGUI()
    {
        // Returns early with no GUI elements, so nothing is updated.
        if (ManaGUIList.Count == 0) { return; }

        foreach (ManaGUI manaGUI in ManaGUIList)
            manaGUI.UpdateGUI(currentMana, currentMaxMana);
    }

    #endregion

    #endregion
}
