/*
 * Keeps runtime working copies of the configured weapons and abilities, and routes mana and block
 * durability to either local fields or the entity's GC stats. Entries linked to a global element
 * are replaced by JSON-cloned copies that carry local overrides. The equipped weapon and the
 * scroll ability are cached objects kept in step with an integer ID and looked up again through
 * FindWeapon or FindAbility when the two disagree. Pooling, icon UI registration, AI navigation
 * reset, idle-mode coroutines and a rolling ability log all work on these working lists. The ID-
 * and name-based wrappers at the end return quietly when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;


public partial class ABC_Controller : MonoBehaviour
{
	/// <summary>
	/// Builds the working weapon list lazily from Weapons on the first read that finds it empty.
	/// Global-linked entries become new Weapon objects filled from the global element's weapon, so
	/// edits to the working copy land on a separate instance.
	/// </summary>
	public List<Weapon> CurrentWeapons
	{
		get
		{
			// A rebuild happens only while the cache is empty and Weapons has entries. If Weapons
			// is empty, every read returns the same empty list, and assigning an empty list
			// triggers a rebuild on the next read.
			if (_currentWeapons.Count == 0 && Weapons.Count > 0)
			{
				foreach (Weapon w in Weapons)
				{
					if (w.globalWeapon != null)  //if the weapon has a global element reference, follow it...
					{
						//...then make a new weapon using the global one and set override values
						Weapon wGlobal = new Weapon();
						// FromJsonOverwrite over a fresh Weapon copies every serialized field of
						// the global weapon into the new instance.
						JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(w.globalWeapon.ElementWeapon), wGlobal);
						// The enabled flag is the only local setting that may override the global
						// copy here. Everything else comes from the global element.
						if (w.globalWeaponOverrideEnableStatus)
						{
							wGlobal.weaponEnabled = w.weaponEnabled;
						}
						// Records which global element produced this copy, so the copy can be
						// traced back to it.
						wGlobal.globalElementSource = w.globalWeapon;
						_currentWeapons.Add(wGlobal);
					}
					else
					{
						// Local weapons are added by reference, so Weapons and the working list
						// share these objects.
						_currentWeapons.Add(w);
					}

				}
			}
			
			return _currentWeapons;
		}
		set
		{
			_currentWeapons = value;
		}
	}

	/// <summary>
	/// On the first read with an empty cache, the whole Abilities list is passed through the setter
	/// below, which does the expansion.
	/// </summary>
	public List<ABC_Ability> CurrentAbilities
	{
		get
		{
			if (_currentAbilities.Count == 0 && Abilities.Count > 0)
			{
				CurrentAbilities = Abilities;
			}

			return _currentAbilities;
		}
		// The setter appends to _currentAbilities rather than replacing it. Assigning a list adds
		// its entries to whatever is already there, and one global element can expand into several
		// abilities.
		set
		{
			foreach (ABC_Ability a in value)
			{
				if (a.globalAbilities != null)  //if the ability has a global element reference, follow it...
				{
                    //...then make a new ability using the global one and set override values
                    foreach (ABC_Ability globalAbility in ABC_Utilities.GetAbilitiesFromGlobalElement(a.globalAbilities))
                    {
                        // Skips a global ability whose ID is already in the list. For example, if
                        // the element yields IDs 5 and 7 and 5 is present, only 7 is added. Local
                        // abilities get no such check.
                        if (_currentAbilities.Where(existing => existing.abilityID == globalAbility.abilityID).Count() > 0)
                        {
                            continue;
                        }
                        ABC_Ability aGlobal = new ABC_Ability();
                        JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(globalAbility), aGlobal);
                        // Enable status and trigger key are taken from the local entry only when
                        // its override flags are set.
                        if (a.globalAbilityOverrideEnableStatus)
                        {
                            aGlobal.abilityEnabled = a.abilityEnabled;
                        }
                        if (a.globalAbilityOverrideKeyTrigger)
                        {
                            aGlobal.key = a.key;
                        }
                        aGlobal.globalElementSource = a.globalAbilities;
                        // Game-type settings come from the local entry, and the conversion runs on
                        // the copy after cloning, so the global source itself is never converted.
                        aGlobal.globalAbilitiesEnableGameTypeModification = a.globalAbilitiesEnableGameTypeModification;
                        aGlobal.globalAbilitiesGameTypeModification = a.globalAbilitiesGameTypeModification;
                        if (aGlobal.globalAbilitiesEnableGameTypeModification)
                        {
                            aGlobal.ConvertToGameType(aGlobal.globalAbilitiesGameTypeModification);
                        }
                        _currentAbilities.Add(aGlobal);
                    }
				}
				else
				{
					// Local abilities are added by reference, sharing the object with Abilities.
					_currentAbilities.Add(a);
                }
			}
		}
	}
	
	/// <summary>
	/// In ABC mode the local maxMana is used; otherwise the entity's GC max attribute for gcManaID
	/// is used. Outside ABC mode the setter ignores assignments.
	/// </summary>
	public float currentMaxMana
	{
		get
		{
			return manaIntergrationType == ManaIntergrationType.ABC ? maxMana : meEntity.GetGCMaxAttributeValue(gcManaID);
		}
		set
		{
			if (manaIntergrationType == ManaIntergrationType.ABC)
			{
				maxMana = value;
			}

		}
	}

	/// <summary>
	/// Outside ABC mode both reads and writes go through the entity's GC stat methods for gcManaID,
	/// so no local value is kept.
	/// </summary>
	public float currentMana
	{
		get
		{
			return manaIntergrationType == ManaIntergrationType.ABC ? manaABC : meEntity.GetGCStatValue(gcManaID, GCStatType.Attribute);
		}
		set
		{
			if (manaIntergrationType == ManaIntergrationType.ABC)
			{
				manaABC = value;
			}
			else
			{
				meEntity.SetGCStatValue(gcManaID, value, GCStatType.Attribute);
			}

		}
	}

	/// <summary>
	/// Same split as the mana max: assignments only take effect in ABC mode.
	/// </summary>
	public float currentMaxBlockDurability
	{
		get
		{
			return blockDurabilityIntergrationType == BlockDurabilityIntergrationType.ABC ? maxBlockDurability : meEntity.GetGCMaxAttributeValue(gcBlockDurabilityID);
		}
		set
		{
			if (blockDurabilityIntergrationType == BlockDurabilityIntergrationType.ABC)
			{
				maxBlockDurability = value;
			}

        }
	}

	/// <summary>
	/// Outside ABC mode, reads and writes go to the GC attribute for gcBlockDurabilityID instead of
	/// blockDurabilityABC.
	/// </summary>
	public float currentBlockDurability
	{
		get
		{
			return blockDurabilityIntergrationType == BlockDurabilityIntergrationType.ABC ? blockDurabilityABC : meEntity.GetGCStatValue(gcBlockDurabilityID, GCStatType.Attribute);
		}
		set
		{
			if (blockDurabilityIntergrationType == BlockDurabilityIntergrationType.ABC)
			{
				blockDurabilityABC = value;
			}
			else
			{
				meEntity.SetGCStatValue(gcBlockDurabilityID, value, GCStatType.Attribute);
			}

		}
	}

    /// <summary>
    /// The cached weapon is paired with currentEquippedWeaponID, where -1 means none. It is looked
    /// up again when the cache is null but an ID is set, or when the cached weapon's ID differs. A
    /// direct change to the ID therefore takes effect on the next read.
    /// </summary>
    public Weapon CurrentEquippedWeapon
    {
        get
        {
            if (_currentEquippedWeapon == null && currentEquippedWeaponID > -1 ||
                _currentEquippedWeapon != null && _currentEquippedWeapon.weaponID != currentEquippedWeaponID)
            {
                _currentEquippedWeapon = FindWeapon(currentEquippedWeaponID);
            }

            return _currentEquippedWeapon;
        }
        set
        {
            // The setter keeps the ID in step with the object, and null maps to -1.
            _currentEquippedWeapon = value;
            if (value != null)
            {
                currentEquippedWeaponID = value.weaponID;
            }
            else
            {
                currentEquippedWeaponID = -1;
            }
        }
    }

    /// <summary>
    /// Both helpers return false when no weapon is equipped, so callers need no null check.
    /// </summary>
    private bool isCurrentlyWeaponParrying
    {
        get{
            if (CurrentEquippedWeapon == null){ return false;}
            return CurrentEquippedWeapon.IsWeaponParrying();
        }
    }
    private bool isCurrentlyWeaponBlocking
    {
        get{
            if (CurrentEquippedWeapon == null){ return false;}
            return CurrentEquippedWeapon.IsWeaponBlocking();
        }
    }

    /// <summary>
    /// Uses the same cache-and-ID pattern as the equipped weapon, with -1 meaning no scroll
    /// ability.
    /// </summary>
    public ABC_Ability CurrentScrollAbility
    {
        get
        {
            if (_currentScrollAbility == null && currentScrollAbilityID > -1 ||
                _currentScrollAbility != null && _currentScrollAbility.abilityID != currentScrollAbilityID)
            {
                _currentScrollAbility = FindAbility(currentScrollAbilityID);
            }

            return _currentScrollAbility;
        }
        set
        {
            _currentScrollAbility = value;
            if (value != null)
            {
                currentScrollAbilityID = value.abilityID;
            }
            else
            {
                currentScrollAbilityID = -1;
            }
        }
    }
	#region Diagnostics
	/// <summary>
	/// The two flags are independent, so a message can go to the console, to the stored log, to
	/// both or to neither. Stored entries are prefixed with the local time.
	/// </summary>
	public void AddToDiagnosticLog(string TextLog)
	{
		if (logDiagnosticToConsole)
		{
			Debug.Log(TextLog);
		}
		if (enableDiagnosticLogging)
		{
			diagnosticLog.Add(DateTime.Now.ToString() + ": " + TextLog);
		}
	}

	public void ClearDiagnosticLog()
	{
		diagnosticLog.Clear();
	}
	#endregion

	/// <summary>
	/// Cancels pending invokes and stops this behaviour's coroutines before rerunning Awake. No
	/// earlier coroutine then keeps running against the freshly reset state while initialisation
	/// restarts.
	/// </summary>
	public void Reload()
	{
		CancelInvoke();
		StopAllCoroutines();
		Awake();
		StartCoroutine(InitialiseComponent(true, -1));
	}

    /// <summary>
    /// Reapplies global elements to the working lists. A matching entry is replaced at the same
    /// index with runtime state kept; an entry not yet present is appended.
    /// </summary>
    public void ReloadGlobalElements()
    {
        foreach (ABC_Ability a in Abilities)
        {
            if (a.globalAbilities != null)  //if the ability has a global element reference, follow it...
            {
                //...then make a new ability using the global one and set override values
                foreach (ABC_Ability globalAbility in ABC_Utilities.GetAbilitiesFromGlobalElement(a.globalAbilities))
                {
                    ABC_Ability aGlobal = new ABC_Ability();
                    JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(globalAbility), aGlobal);
                    aGlobal.globalElementSource = a.globalAbilities;
                    aGlobal.globalAbilitiesEnableGameTypeModification = a.globalAbilitiesEnableGameTypeModification;
                    aGlobal.globalAbilitiesGameTypeModification = a.globalAbilitiesGameTypeModification;
                    if (a.globalAbilityOverrideEnableStatus)
                    {
                        aGlobal.abilityEnabled = a.abilityEnabled;
                    }
                    if (a.globalAbilityOverrideKeyTrigger)
                    {
                        aGlobal.key = a.key;
                    }

                    if (aGlobal.globalAbilitiesEnableGameTypeModification)
                    {
                        aGlobal.ConvertToGameType(aGlobal.globalAbilitiesGameTypeModification);
                    }
                    //The following checks if the global element has already been applied, Updating it if so
                    ABC_Ability updateThisAbility = CurrentAbilities.Where(existing => existing.abilityID == globalAbility.abilityID).FirstOrDefault();
                    if (updateThisAbility != null)
                    {
                        aGlobal.abilityEnabled = updateThisAbility.abilityEnabled;
                        aGlobal.ammoCount = updateThisAbility.ammoCount;
                        aGlobal.globalAbilitiesEnableGameTypeModification = updateThisAbility.globalAbilitiesEnableGameTypeModification;
                        aGlobal.globalAbilitiesGameTypeModification = updateThisAbility.globalAbilitiesGameTypeModification;
                        if (aGlobal.globalAbilitiesEnableGameTypeModification)
                        {
                            aGlobal.ConvertToGameType(aGlobal.globalAbilitiesGameTypeModification);
                        }
                        // Replacing at the same index keeps the list order unchanged.
                        CurrentAbilities[CurrentAbilities.IndexOf(updateThisAbility)] = aGlobal;
                    }
                    else
                    {
                        CurrentAbilities.Add(aGlobal);
                    }
                }
            }
        }

        // Weapons are matched by the global weapon's ID, and only the enabled flag and ammo are
        // carried over from the old copy.
        foreach (Weapon w in Weapons)
        {
            if (w.globalWeapon != null)  //if the weapon has a global element reference, follow it...
            {
				//...then make a new weapon using the global one and set override values
				Weapon wGlobal = new Weapon();
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(w.globalWeapon.ElementWeapon), wGlobal);
                wGlobal.globalElementSource = w.globalWeapon;
                if (w.globalWeaponOverrideEnableStatus)
                {
                    wGlobal.weaponEnabled = w.weaponEnabled;
                }
                //The following checks if the global element has already been applied, Updating it if so
                Weapon updateThisWeapon = CurrentWeapons.Where(existing => existing.weaponID == w.globalWeapon.ElementWeapon.weaponID).FirstOrDefault();
                if (updateThisWeapon != null)
                {
					// The replaced copy's pools are cleared before it drops out of the list.
					updateThisWeapon.ClearObjectPools();
                    wGlobal.weaponEnabled = updateThisWeapon.weaponEnabled;

                    wGlobal.weaponAmmoCount = updateThisWeapon.weaponAmmoCount;
                    CurrentWeapons[CurrentWeapons.IndexOf(updateThisWeapon)] = wGlobal;
                    // If the replaced copy was equipped, the setter repoints the cache and
                    // currentEquippedWeaponID to the new copy.
                    if (CurrentEquippedWeapon != null)
                    {
						if (CurrentEquippedWeapon == updateThisWeapon)
						{
							CurrentEquippedWeapon = wGlobal;
						}
                    }
                }
                else
                {
                    CurrentWeapons.Add(wGlobal);
                }
            }
        }

    }

	/// <summary>
	/// Clears the pools of every current weapon, ability group and ability, then destroys the
	/// indicator and crosshair objects that CreatePools instantiates.
	/// </summary>
	public void ClearAllPools()
	{
        foreach (Weapon weapon in CurrentWeapons)
        {
            weapon.ClearObjectPools();
        }
        foreach (AbilityGroup abilityGroup in AbilityGroups)
        {
            abilityGroup.ClearObjectPools();
        }
		foreach (ABC_Ability ability in CurrentAbilities)
		{
			ability.ClearObjectPools();
		}

		if (targetIndicator != null)
		{
			Destroy(targetIndicator);
		}
		if (targetIndicatorSoft != null)
		{
			Destroy(targetIndicatorSoft);
		}
		if (abilityRangeIndicatorObj != null)
		{
			Destroy(abilityRangeIndicatorObj);
		}
		if (abilityWorldTargetIndicatorObj != null)
		{
			Destroy(abilityWorldTargetIndicatorObj);
		}
		if (abilityMouseTargetIndicatorObj != null)
		{
			Destroy(abilityMouseTargetIndicatorObj);
		}
		if (abilityWorldTargetIndicatorObj != null)
		{
			Destroy(abilityWorldTargetIndicatorObj);
		}
		if (CrossHairOverrideGraphic != null)
		{
			Destroy(CrossHairOverrideGraphic);
		}
	}


	/// <summary>
	/// Always clears first, so repeated calls don't pile up duplicates. With pooling disabled it
	/// stops after clearing, leaving no pools or indicators. Each created object is then handed to
	/// ABC_Utilities.PoolObject.
	/// </summary>
	public void CreatePools()
	{
		ClearAllPools();
		if (!enablePooling)
		{
			return;
		}
		foreach (Weapon weapon in CurrentWeapons)
		{
			weapon.CreateObjectPools();
		}
		foreach (AbilityGroup abilityGroup in AbilityGroups)
		{
			abilityGroup.CreateObjectPools();
		}
		foreach (ABC_Ability ability in CurrentAbilities)
		{
			ability.CreateObjectPools();
		}
		// Target indicators are named after the entity's transform, and ABC_FreezeRotation is
		// added when the matching flag is set.
		if (selectedTargetIndicator.GameObject != null)
		{
			targetIndicator = Instantiate(selectedTargetIndicator.GameObject);
			targetIndicator.name = meTransform.name + "_ABC_TargetIndicator";
			if (targetIndicatorFreezeRotation)
			{
				targetIndicator.AddComponent<ABC_FreezeRotation>();
			}
			ABC_Utilities.PoolObject(targetIndicator);
		}
		if (softTargetIndicator.GameObject != null)
		{
			targetIndicatorSoft = Instantiate(softTargetIndicator.GameObject);
			targetIndicatorSoft.name = meTransform.name + "_ABC_SoftTargetIndicator";
			if (softTargetIndicatorFreezeRotation)
			{
				targetIndicatorSoft.AddComponent<ABC_FreezeRotation>();
			}
			ABC_Utilities.PoolObject(targetIndicatorSoft);
		}

		// The three indicator prefabs load from fixed Resources paths, and a missing prefab is
		// skipped. Their names use this component's GameObject name rather than meTransform.name.
		GameObject indicatorPrefab = (GameObject)Resources.Load("ABC-TargetIndicator/ABC_AbilityWorldTargetIndicator");
		if (indicatorPrefab != null)
		{
			abilityWorldTargetIndicatorObj = Instantiate(indicatorPrefab);
			abilityWorldTargetIndicatorObj.name = name + "_ABC_WorldTargetIndicator";
			ABC_Utilities.PoolObject(abilityWorldTargetIndicatorObj);
		}

		indicatorPrefab = (GameObject)Resources.Load("ABC-TargetIndicator/ABC_AbilityRangeIndicator");
		if (indicatorPrefab != null)
		{
			abilityRangeIndicatorObj = Instantiate(indicatorPrefab);
			abilityRangeIndicatorObj.name = name + "_ABC_AbilityRangeIndicator";
			ABC_Utilities.PoolObject(abilityRangeIndicatorObj);
		}

		indicatorPrefab = (GameObject)Resources.Load("ABC-TargetIndicator/ABC_AbilityMouseTargetIndicator");
		if (indicatorPrefab != null)
		{
			abilityMouseTargetIndicatorObj = Instantiate(indicatorPrefab);
			abilityMouseTargetIndicatorObj.name = name + "_ABC_AbilityMouseTargetIndicator";
			ABC_Utilities.PoolObject(abilityMouseTargetIndicatorObj);
		}
		// The crosshair is built only when all three conditions hold. The optional child object is
		// aligned to the graphic's position and rotation before parenting, so it moves with the
		// graphic.
		if (showCrossHairOnKey && useCrossHairOverrideAesthetics && crossHairOverrideParticle.GameObject != null)
		{
			CrossHairOverrideGraphic = Instantiate(crossHairOverrideParticle.GameObject);
			CrossHairOverrideGraphic.name = crossHairOverrideParticle.GameObject.name;
			if (crossHairOverrideObject.GameObject != null)
			{
				GameObject crossHairObject = Instantiate(crossHairOverrideObject.GameObject);
				crossHairObject.name = crossHairOverrideObject.GameObject.name;
				crossHairObject.transform.position = CrossHairOverrideGraphic.transform.position;
				crossHairObject.transform.rotation = CrossHairOverrideGraphic.transform.rotation;
				crossHairObject.transform.parent = CrossHairOverrideGraphic.transform;
			}
			ABC_Utilities.PoolObject(CrossHairOverrideGraphic);
		}
	}

	/// <summary>
	/// Gives every current ability, global copies included, this entity for its trigger links.
	/// </summary>
	public void SetupAbilityTriggerLinks()
	{
		foreach (ABC_Ability ability in CurrentAbilities)
		{
			ability.AbilityTriggerLinkSetup(meEntity);
		}
	}

	/// <summary>
	/// Returns the first icon with a matching ID, or null. When IDs are duplicated, the earlier
	/// icon wins.
	/// </summary>
	public ABC_IconUI FindIconUI(int IconID)
	{
		return IconUIs.Where(a => a.iconID == IconID).FirstOrDefault();
	}

	public ABC_IconUI FindIconUI(string IconName)
	{
		return IconUIs.Where(a => a.iconName == IconName).FirstOrDefault();
	}

	/// <summary>
	/// Initialises every registered icon with this entity and -1.
	/// </summary>
	public void SetupUIIcons()
	{
		for (int i = 0; i < IconUIs.Count(); i++)
		{
			IconUIs[i].Initialise(meEntity, -1);
		}
	}

	/// <summary>
	/// Only sets the flag; whatever reads enableAI acts on it.
	/// </summary>
	public void ToggleAI(bool Enabled = true)
	{
		enableAI = Enabled;
	}

	public void BlockAINavigation(bool Enabled = true)
	{
		blockNavAI = Enabled;
	}

	/// <summary>
	/// Each active movement behaviour has its flag cleared and its animation ended on both the
	/// Animator and the animation runner. Rotate-around ends both left and right animations because
	/// the direction isn't checked, and move-towards also resets its starting distance to 0.
	/// </summary>
	public void AINavigationStopDestinationBehaviours()
	{
		if (navAIChangeDestinationMovingAway)
		{
			navAIChangeDestinationMovingAway = false;
			EndAnimation(ControllerAnimationState.AINavMoveBack, Ani);
			EndAnimationRunner(ControllerAnimationState.AINavMoveBack, meEntity.animationRunner);
		}
		if (navAIChangeDestinationMovingTowards)
		{
			navAIChangeDestinationMovingTowards = false;
			navAIChangeDestinationMoveTowardsStartingDistance = 0f;
			EndAnimation(ControllerAnimationState.AINavMoveForward, Ani);
			EndAnimationRunner(ControllerAnimationState.AINavMoveForward, meEntity.animationRunner);
		}
		if (navAIRotateAroundDestination)
		{
			navAIRotateAroundDestination = false;
			navAIRotateAroundDirection = 0;
			EndAnimation(ControllerAnimationState.AINavRotateAroundRight, Ani);
			EndAnimationRunner(ControllerAnimationState.AINavRotateAroundRight, meEntity.animationRunner);
			EndAnimation(ControllerAnimationState.AINavRotateAroundLeft, Ani);
			EndAnimationRunner(ControllerAnimationState.AINavRotateAroundLeft, meEntity.animationRunner);
		}
	}

	/// <summary>
	/// Icons are initialised as they are added, so they work without a later SetupUIIcons call.
	/// </summary>
	public void AddIconUI(ABC_IconUI Icon)
	{
		IconUIs.Add(Icon);
		Icon.Initialise(meEntity, -1);
	}

	public void RemoveIconUI(ABC_IconUI Icon)
	{
		IconUIs.Remove(Icon);
	}

	/// <summary>
	/// Does nothing when no icon has the name.
	/// </summary>
	public void DeleteIconUI(string IconName)
	{
		ABC_IconUI iconUI = FindIconUI(IconName);
		if (iconUI == null)
		{
			return;
		}
		RemoveIconUI(iconUI);
	}

	/// <summary>
	/// Does nothing when no icon has the ID.
	/// </summary>
	public void DeleteIconUI(int IconID)
	{
		ABC_IconUI iconUI = FindIconUI(IconID);
		if (iconUI == null)
		{
			return;
		}
		RemoveIconUI(iconUI);
	}

	/// <summary>
	/// Returns matching icon IDs in list order, or an empty list, never null.
	/// </summary>
	public List<int> FindIconsLinkedToWeapon(int WeaponID)
	{
		List<int> list = new List<int>();
		foreach (ABC_IconUI iconUI in IconUIs)
		{
			if (iconUI.iconUIWeaponID == WeaponID)
			{
				list.Add(iconUI.iconID);
			}
		}
		return list;
	}

	/// <summary>
	/// Falls back to Camera.main when no camera is assigned. That can itself be null when no camera
	/// is tagged MainCamera.
	/// </summary>
	public Camera GetEntitiesCamera()
	{
		if (entityCamera.Camera == null)
		{
			return Camera.main;
		}
		return entityCamera.Camera;
	}

	/// <summary>
	/// Calls SwitchIdleMode only when the requested state differs from the current one, so repeated
	/// calls with the same value do nothing.
	/// </summary>
	public IEnumerator ToggleIdleMode(bool Enabled, bool Instant = false)
	{
		if (Enabled && !inIdleMode)
		{
			yield return StartCoroutine(SwitchIdleMode(Instant));
		}
		else if (!Enabled && inIdleMode)
		{
			yield return StartCoroutine(SwitchIdleMode(Instant));
		}
	}

	/// <summary>
	/// Does nothing while disabled or while a switch is already running. The busy flag stays set
	/// through the delay and the awaited equip work, so overlapping calls are dropped. Instant
	/// skips the delay, is passed on to ToggleWeapon and is inverted for the scroll ability calls.
	/// </summary>
	public IEnumerator SwitchIdleMode(bool Instant = false)
	{
		if (enableIdleModeToggle && !idleModeBeingToggled)
		{
			idleModeBeingToggled = true;
			if (!Instant && idleToggleDelay > 0f)
			{
				yield return new WaitForSeconds(idleToggleDelay);
			}
			// inIdleMode flips before the awaited work, so other code sees the new stance during
			// the transition.
			if (inIdleMode)
			{
				inIdleMode = false;
				if (logReadyToCastAgain)
				{
					StartCoroutine(AddToAbilityLog("Switching out of Idle stance"));
				}
				yield return StartCoroutine(EnableScrollAbility(CurrentScrollAbility, !Instant));
                if (CurrentEquippedWeapon != null)
                {
				yield return StartCoroutine(ToggleWeapon(CurrentEquippedWeapon, WeaponState.Equip, Instant));
                }
			}
			else
			{
				inIdleMode = true;
				if (logReadyToCastAgain)
				{
					StartCoroutine(AddToAbilityLog("Switching into Idle stance"));
				}

				yield return StartCoroutine(DisableScrollAbility(CurrentScrollAbility, !Instant));
                if (CurrentEquippedWeapon != null)
                {
				yield return StartCoroutine(ToggleWeapon(CurrentEquippedWeapon, WeaponState.UnEquip, Instant));
                }
			}
			idleModeBeingToggled = false;
		}
	}

	/// <summary>
	/// Returns early when a destination already exists, navigation is off or blocked, an ability is
	/// activating, or the entity lacks a destination tag. A dot product of at least 0.3 (about 72.5
	/// degrees or less from forward) counts as already in front. An entity directly behind gives
	/// -1, so the controller turns to it.
	/// </summary>
	public void AINavigationAlert(ABC_IEntity EntityToBeAwareOf)
	{
		if (currentNavAIDestination != null || !navAIEnabled || blockNavAI || IsActivatingAbility() || !ABC_Utilities.ObjectHasTag(EntityToBeAwareOf.gameObject, ABC_Utilities.ConvertTags(meEntity, destinationTags)))
		{
			return;
		}
		if (Vector3.Dot((EntityToBeAwareOf.transform.position - meEntity.transform.position).normalized, meEntity.transform.forward) >= 0.3)
		{
			return;
		}
		meEntity.TurnTo(EntityToBeAwareOf.gameObject);
	}

	/// <summary>
	/// Does nothing when navigation is disabled. The agent is stopped and its path reset only when
	/// it is on a NavMesh, since Unity reports errors for those calls otherwise. Then all
	/// destination flags are cleared and every navigation animation is ended.
	/// </summary>
	public void ClearAINavigationDestination()
	{
		if (!navAIEnabled)
		{
			return;
		}
		if (meNavAgent != null && meNavAgent.isOnNavMesh)
		{
			meNavAgent.isStopped = true;
			meNavAgent.ResetPath();
		}
		currentNavAIDestination = null;
		navAIDestinationSet = false;
		navAIWanderSet = false;
		EndAnimation(ControllerAnimationState.AINavMoveToDestination, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavMoveToDestination, meEntity.animationRunner);
		EndAnimation(ControllerAnimationState.AINavWander, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavWander, meEntity.animationRunner);
		EndAnimation(ControllerAnimationState.AINavRotateAroundLeft, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavRotateAroundLeft, meEntity.animationRunner);
		EndAnimation(ControllerAnimationState.AINavRotateAroundRight, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavRotateAroundRight, meEntity.animationRunner);
		EndAnimation(ControllerAnimationState.AINavMoveBack, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavMoveBack, meEntity.animationRunner);
		EndAnimation(ControllerAnimationState.AINavMoveForward, Ani);
		EndAnimationRunner(ControllerAnimationState.AINavMoveForward, meEntity.animationRunner);
	}

	/// <summary>
	/// Shows or hides both the slider and the text for every mana GUI, and does nothing when the
	/// list is empty.
	/// </summary>
	public void ShowManaGUI(bool Enabled = true)
	{
		if (ManaGUIList.Count == 0)
		{
			return;
		}
		foreach (ManaGUI manaGUI in ManaGUIList)
		{
			manaGUI.ToggleSliderGUI(Enabled);
			manaGUI.ToggleTextGUI(Enabled);
		}
	}

	/// <summary>
	/// Maps each logging type to its flag, and any unlisted value returns false.
	/// </summary>
	public bool LogInformationAbout(LoggingType LoggingType)
	{
		switch (LoggingType)
		{
		case LoggingType.AbilityActivation:
			return logAbilityActivation;
		case LoggingType.AbilityActivationError:
			return logAbilityActivationError;
		case LoggingType.AbilityInterruption:
			return logAbilityInterruption;
		case LoggingType.AmmoInformation:
			return logAmmoInformation;
		case LoggingType.FacingTarget:
			return logFacingTarget;
		case LoggingType.FpsSelection:
			return logFpsSelection;
		case LoggingType.Initiating:
			return logInitiating;
		case LoggingType.NoMana:
			return logNoMana;
		case LoggingType.Preparing:
			return logPreparing;
		case LoggingType.Range:
			return logRange;
		case LoggingType.ReadyToCastAgain:
			return logReadyToCastAgain;
		case LoggingType.ScrollAbilityEquip:
			return logScrollAbilityEquip;
		case LoggingType.SoftTargetSelection:
			return logSoftTargetSelection;
		case LoggingType.TargetSelection:
			return logTargetSelection;
		case LoggingType.WorldSelection:
			return logWorldSelection;
		case LoggingType.BlockingInformation:
			return logBlockingInformation;
		case LoggingType.WeaponInformation:
			return logWeaponInformation;
		case LoggingType.ParryInformation:
			return logParryInformation;
		default:
			return false;
		}
	}

	/// <summary>
	/// Returns the field itself, so callers that change the list change the recorded history.
	/// </summary>
	public List<KeyCode> GetRecordedKeyInputHistory()
	{
		return recordedKeyInputHistory;
	}

	/// <summary>
	/// Caps the log at 10 by dropping index 9 before inserting, and tags each entry with an
	/// increasing order number. After the 4-second wait it removes whatever sits at index 0 at that
	/// moment.
	/// </summary>
	public IEnumerator AddToAbilityLog(string Text)
	{
		tempWait = 4f;
		if (abilityRecorder.Count >= 10)
		{
			abilityRecorder.RemoveAt(9);
		}
		// recordCounter cycles 1..9 then 0, and gives the insert position, at most the end of the
		// list. For example, after a value of 9 the next insert goes to index 0.
		if (recordCounter == 9)
		{
			recordCounter = 0;
		}
		else
		{
			recordCounter++;
		}
		// For example, with 3 entries and recordCounter at 5, Mathf.Min gives 3, so the entry is
		// appended.
		abilityRecorder.Insert(Mathf.Min(recordCounter, abilityRecorder.Count), new AbilityRecorder(Text, abilityRecorderOrder));
		abilityRecorderOrder++;
		yield return new WaitForSeconds(tempWait);
		abilityRecorder.RemoveAt(0);
	}

	#region Ability Activation
    /// <summary>
    /// Sets the Key to activate/trigger a specific ability
    /// </summary>
	/// <param name="AbilityID"> The ID of the ability that should have a new Key</param>
	/// <param name="Key"> The Key that the overridden ability should trigger on</param>
	public void SetAbilityKey(int AbilityID, KeyCode Key, ABC_IEntity Originator = null)
	{
        ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return;
		}
		ab.SetKey(Key, Originator);
	}

	/// <summary>
	/// Does nothing when no ability has the ID; otherwise the ability applies the button name
	/// itself.
	/// </summary>
	public void SetAbilityKey(int AbilityID, string KeyButton, ABC_IEntity Originator = null)
	{
		ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return;
		}
		ab.SetKey(KeyButton, Originator);
	}

	/// <summary>
	/// Goes through the ability's AutoCast with this entity, and an unknown ID is ignored.
	/// </summary>
	public void TriggerAbility(int AbilityID)
	{
		ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return;
		}
		ab.AutoCast(meEntity);
	}

	public void TriggerAbility(string AbilityName)
	{
		ABC_Ability ab = FindAbility(AbilityName);
		if (ab == null)
		{
			return;
		}
		ab.AutoCast(meEntity);
	}
	/// <summary>
	/// Skips AutoCast and calls ActivateAbility directly with all three flags set, and an unknown
	/// ID is ignored.
	/// </summary>
	public void ForceAbilityActivation(int AbilityID)
	{
		ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return;
		}
		ActivateAbility(ab, true, true, true);
	}

	public void ForceAbilityActivation(string AbilityName)
	{
		ABC_Ability ab = FindAbility(AbilityName);
		if (ab == null)
		{
			return;
		}
		ActivateAbility(ab, true, true, true);
	}

	/// <summary>
	/// Triggers by ID through TriggerAbility, so FindAbility resolves the ability again.
	/// </summary>
	public void TriggerCurrentScrollAbility()
	{
		if (CurrentScrollAbility != null)
		{
			TriggerAbility(CurrentScrollAbility.abilityID);
		}
	}

	/// <summary>
	/// With no subscribers the event is skipped, so raising it is always allowed.
	/// </summary>
	public void RaiseAbilityActivationEvent(string AbilityName, int AbilityID)
	{
		if (onAbilityActivation != null)
		{
			onAbilityActivation(AbilityName, AbilityID);
		}
	}

	public void RaiseAbilityActivationCompleteEvent(string AbilityName, int AbilityID)
	{
		if (onAbilityActivationComplete != null)
		{
			onAbilityActivationComplete(AbilityName, AbilityID);
		}
	}

	public void RaiseAbilityBeforeTargetEvent(int AbilityID, bool Enabled)
	{
		if (onAbilityBeforeTarget != null)
		{
			onAbilityBeforeTarget(AbilityID, Enabled);
		}
	}
	/// <summary>
	/// Returns null when the ability isn't found, which callers can tell apart from an empty effect
	/// list.
	/// </summary>
	public List<Effect> GetAbilitiesEffects(int AbilityID)
	{
		ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return null;
		}
		return ab.GetAllEffects();
	}

	public List<Effect> GetAbilitiesEffects(string AbilityName)
	{
		ABC_Ability ab = FindAbility(AbilityName);
		if (ab == null)
		{
			return null;
		}
		return ab.GetAllEffects();
	}

	/// <summary>
	/// Applies the effects to the target with this entity as originator, passing no extra object
	/// and a zero position.
	/// </summary>
	public void ApplyAbilitiesEffects(int AbilityID, GameObject EffectTarget, bool AddedBySplash = false)
	{
		ABC_Ability ab = FindAbility(AbilityID);
		if (ab == null)
		{
			return;
		}
		ab.ApplyAbilityEffectsToObject(EffectTarget, meEntity, null, default(Vector3), AddedBySplash, true);
	}

	public void ApplyAbilitiesEffects(string AbilityName, GameObject EffectTarget, bool AddedBySplash = false)
	{
		ABC_Ability ab = FindAbility(AbilityName);
		if (ab == null)
		{
			return;
		}
		ab.ApplyAbilityEffectsToObject(EffectTarget, meEntity, null, default(Vector3), AddedBySplash, false);
	}

	/// <summary>
	/// Reads CurrentAbilities, so expanded global abilities are included in list order, and
	/// duplicate names are kept.
	/// </summary>
	public List<string> GetAllAbilityNames(bool EnabledOnly = false)
	{
		if (EnabledOnly)
		{
			return (from ability in CurrentAbilities
                    where ability.abilityEnabled
					select ability.name).ToList();
		}
		return (from ability in CurrentAbilities
				select ability.name).ToList();
	}
	#endregion
}
