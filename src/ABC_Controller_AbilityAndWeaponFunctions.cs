using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

# region  Class - ABC_Controller
public partial class ABC_Controller : MonoBehaviour
{
    #region ABILITIES

    public ABC_Ability FindAbility(int AbilityID)
    {
        return CurrentAbilities.Where(a => a.abilityID == AbilityID).FirstOrDefault();
    }

    public ABC_Ability FindAbility(string AbilityName)
    {
        return CurrentAbilities.Where(a => a.name == AbilityName).FirstOrDefault();
    }

    public Dictionary<string, string> GetAbilityDetails(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability != null)
        {
            return ability.GetAbilityDetails(meEntity);
        }

        return null;
    }

    public Dictionary<string, string> GetAbilityDetails(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability != null)
        {
            return ability.GetAbilityDetails(meEntity);
        }

        return null;
    }

    /// <summary>
    /// Return assigned Ability Icon.
    /// </summary>
    /// <param name="AbilityID"></param>
    /// <returns></returns>
    public Texture2D GetAbilityIcon(int AbilityID)
    {
        Texture2D icon = null;

        ABC_Ability ability = FindAbility(AbilityID);

        if (ability != null)
        {
            icon = ability.iconImage.Texture2D;
        }

        return icon;
    }

    /// <summary>
    /// Return assigned Ability key value or button number.
    /// </summary>
    /// <returns></returns>
    public string GetScrollAbilityActivationKey()
    {
        if (activateCurrentScrollAbilityInputType == InputType.Button)
        {
            return activateCurrentScrollAbilityButton;
        }

        return activateCurrentScrollAbilityKey.ToString();
    }

    /// <summary>
    /// Return assigned Ability key value or button number.
    /// </summary>
    /// <param name="AbilityID"></param>
    /// <returns></returns>
    public string GetAbilityKey(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return "";
        }

        return ability.GetKey();
    }

    public string GetAbilityKey(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return "";
        }

        return ability.GetKey();
    }

    /// <summary>
    /// Returns assigned Ability ID if another compatible combo Ability is found, otherwise returns -1 if unavailable.
    /// </summary>
    /// <param name="AbilityID"></param>
    /// <returns></returns>
    public int GetAbilityNextAvaliableComboID(int AbilityID, bool AIActivated = false)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return -1;
        }

        List<ABC_Ability> abilities = CurrentAbilities.Where(a => a.abilityEnabled == true && a.abilityCombo == true && a.keyInputType == ability.keyInputType).ToList();

        for (int i = abilities.IndexOf(ability) + 1; i < abilities.Count(); i++)
        {
            if (abilities[i].keyInputType == InputType.Key)
            {
                if (abilities[i].key == ability.key && abilities[i].IsComboBlocked(meEntity, true, AIActivated) == false)
                {
                    return abilities[i].abilityID;
                }
            }
            else
            {
                if (ability.keyInputType == InputType.Button)
                {
                    if (abilities[i].keyButton == ability.keyButton && abilities[i].IsComboBlocked(meEntity, true, AIActivated) == false)
                    {
                        return abilities[i].abilityID;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns assigned Ability ID if another compatible combo Ability is found, otherwise returns -1 if unavailable.
    /// </summary>
    /// <param name="AbilityName"></param>
    /// <returns></returns>
    public int GetAbilityNextAvaliableComboID(string AbilityName, bool AIActivated = false)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return -1;
        }

        List<ABC_Ability> abilities = CurrentAbilities.Where(a => a.abilityEnabled == true && a.abilityCombo == true && a.keyInputType == ability.keyInputType).ToList();

        for (int i = abilities.IndexOf(ability) + 1; i < abilities.Count(); i++)
        {
            if (abilities[i].keyInputType == InputType.Key)
            {
                if (abilities[i].key == ability.key && abilities[i].IsComboBlocked(meEntity, true, AIActivated) == false)
                {
                    return abilities[i].abilityID;
                }
            }
            else
            {
                if (ability.keyInputType == InputType.Button)
                {
                    if (abilities[i].keyButton == ability.keyButton && abilities[i].IsComboBlocked(meEntity, true, AIActivated) == false)
                    {
                        return abilities[i].abilityID;
                    }
                }
            }
        }

        return -1;
    }

    public bool IsAbilityLastInComboChain(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return true;
        }

        List<ABC_Ability> abilities = CurrentAbilities.Where(a => a.abilityEnabled == true && a.abilityCombo == true && ((a.keyInputType == InputType.Key && ability.keyInputType == InputType.Key && a.key == ability.key) || (a.keyInputType == InputType.Button && ability.keyInputType == InputType.Button && a.keyButton == ability.keyButton))).ToList();
        int abilityIndex = abilities.IndexOf(ability);

        if (abilityIndex == -1 || abilityIndex == abilities.Count - 1)
        {
            return true;
        }

        return false;
    }

    public bool IsAbilityLastInComboChain(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return true;
        }

        List<ABC_Ability> abilities = CurrentAbilities.Where(a => a.abilityEnabled == true && a.abilityCombo == true && ((a.keyInputType == InputType.Key && ability.keyInputType == InputType.Key && a.key == ability.key) || (a.keyInputType == InputType.Button && ability.keyInputType == InputType.Button && a.keyButton == ability.keyButton))).ToList();
        int abilityIndex = abilities.IndexOf(ability);

        if (abilityIndex == -1 || abilityIndex == abilities.Count - 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check if ability is enabled.
    /// </summary>
    /// <param name="AbilityID"></param>
    /// <returns></returns>
    public bool IsAbilityEnabled(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return false;
        }

        return ability.isEnabled();
    }

    public bool IsAbilityEnabled(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return false;
        }

        return ability.isEnabled();
    }

    /// <summary>
    /// Check if ability is enabled and primed.
    /// </summary>
    /// <param name="AbilityName"></param>
    /// <returns></returns>
    public bool IsAbilityPrimed(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return false;
        }

        return ability.isPrimed();
    }

    /// <summary>
    /// Check if ability is enabled and primed.
    /// </summary>
    /// <param name="AbilityID"></param>
    /// <returns></returns>
    public bool IsAbilityPrimed(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return false;
        }

        return ability.isPrimed();
    }

    /// <summary>
    /// Check if can activate Abilities from triggers.
    /// </summary>
    public bool CanActivateAbilitiesFromTriggers()
    {
        if (enableAI && aiRestrictSystemTriggers == true)
        {
            return false;
        }

        return true;
    }

    public void AdjustGlobalAbilityMissChance(float Value)
    {
        globalAbilityMissChance += Value;
        globalAbilityMissChance = Mathf.Clamp(globalAbilityMissChance, 0f, 100f);
    }

    public float GetAbilityGlobalPrepareTimeAdjustment()
    {
        if (globalAbilityPrepareTimeAdjustment == 0)
        {
            return 100f;
        }

        return globalAbilityPrepareTimeAdjustment;
    }

    public void AdjustAbilityGlobalPrepareTime(float Value)
    {
        globalAbilityPrepareTimeAdjustment += Value;
        if (globalAbilityPrepareTimeAdjustment < 0)
        {
            globalAbilityPrepareTimeAdjustment = 0.1f;
        }
    }

    public float GetAbilityGlobalInitiationSpeedAdjustment()
    {
        if (globalAbilityInitiationSpeedAdjustment == 0)
        {
            return 100f;
        }

        return globalAbilityInitiationSpeedAdjustment;
    }

    public void AdjustAbilityGlobalInitiationSpeedAdjustment(float Value)
    {
        globalAbilityInitiationSpeedAdjustment += Value;
        if (globalAbilityInitiationSpeedAdjustment < 0)
        {
            globalAbilityInitiationSpeedAdjustment = 0.1f;
        }
    }

    public float GetAbilityGlobalCooldownAdjustment()
    {
        if (globalAbilityCoolDownAdjustment == 0)
        {
            return 100f;
        }

        return globalAbilityCoolDownAdjustment;
    }

    public void AdjustAbilityGlobalCooldown(float Value)
    {
        globalAbilityCoolDownAdjustment += Value;
        if (globalAbilityCoolDownAdjustment< 0)
        {
            globalAbilityCoolDownAdjustment = 0.1f;
        }
    }

    public float GetAbilityRemainingCooldown(string AbilityName, bool ReturnPercentage = false)
    {
        ABC_Ability ability = FindAbility(AbilityName);

        if (ability == null)
        {
            return 0;
        }

        return ability.GetRemainingCooldown(meEntity, ReturnPercentage);
    }

    public float GetAbilityRemainingCooldown(int AbilityID, bool ReturnPercentage = false)
    {
        ABC_Ability ability = FindAbility(AbilityID);

        if (ability == null)
        {
            return 0;
        }

        return ability.GetRemainingCooldown(meEntity, ReturnPercentage);
    }

    /// <summary>
    /// External call to enable an Ability using the unique AbilityID on the Ability Manager.
    /// E.g. Can be used to re-enable an ability when a Collectible is gathered.
    /// </summary>
    /// <param name="AbilityID"></param>
    public void EnableAbility(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);
        if (ability == null)
        {
            return;
        }

        StartCoroutine(ability.Enable(0, meEntity));
    }

    /// <summary>
    /// External call to enable an Ability using the unique name on the Ability Manager.
    /// E.g. Can be used to re-enable an ability when a Collectible is gathered.
    /// </summary>
    /// <param name="AbilityName"></param>
    public void EnableAbility(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);
        if (ability == null)
        {
            return;
        }

        StartCoroutine(ability.Enable(0, meEntity));
    }

    public IEnumerator EnableAbilityForDuration(int AbilityID, float Duration)
    {
        EnableAbility(AbilityID);
        yield return new WaitForSeconds(Duration);
        DisableAbility(AbilityID);
    }

    /// <summary>
    /// External call to disable an Ability using the unique name on the Ability Manager.
    /// </summary>
    /// <param name="AbilityName"></param>
    public void DisableAbility(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);
        if (ability == null)
        {
            return;
        }

        ability.Disable(meEntity);
    }

    /// <summary>
    /// External call to disable an Ability using the unique AbilityID on the Ability Manager.
    /// </summary>
    /// <param name="AbilityID"></param>
    public void DisableAbility(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);
        if (ability == null)
        {
            return;
        }

        ability.Disable(meEntity);
    }

    /// <summary>
    /// General Functions to Toggle - For set-up of grants, gems, collectibles and related external events.
    /// </summary>
    /// <param name="AbilityName"></param>
    public void ToggleAbilityEnableState(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);
        if (ability == null)
        {
            return;
        }

        if (ability.isEnabled())
        {
            ability.Disable(meEntity);
        }
        else
        {
            StartCoroutine(ability.Enable(0, meEntity));
        }
    }

    /// <summary>
    /// General Functions to Toggle - For set-up of grants, gems, collectibles and related external events.
    /// </summary>
    /// <param name="AbilityID"></param>
    public void ToggleAbilityEnableState(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);
        if (ability == null)
        {
            return;
        }

        if (ability.isEnabled())
        {
            ability.Disable(meEntity);
        }
        else
        {
            StartCoroutine(ability.Enable(0, meEntity));
        }
    }

    public void DeleteAbility(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);
        if (ability == null)
        {
            return;
        }

        CurrentAbilities.Remove(ability);
    }

    public void DeleteAbility(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);
        if (ability == null)
        {
            return;
        }

        CurrentAbilities.Remove(ability);
    }

    #endregion

    #region WEAPON

    public Weapon FindWeapon(int WeaponID)
    {
        return CurrentWeapons.Where(w => w.weaponID == WeaponID).FirstOrDefault();
    }

    public Weapon FindWeapon(string WeaponName)
    {
        return CurrentWeapons.Where(w => w.weaponName == WeaponName).FirstOrDefault();
    }

    public Dictionary<string, string> GetWeaponDetails(int WeaponID)
    {
        Weapon weapon = FindWeapon(WeaponID);

        if (weapon != null)
        {
            return weapon.GetWeaponDetails(meEntity);
        }

        return null;
    }

    public Dictionary<string, string> GetWeaponDetails(string WeaponName)
    {
        Weapon weapon = FindWeapon(WeaponName);

        if (weapon != null)
        {
            return weapon.GetWeaponDetails(meEntity);
        }

        return null;
    }

    public int NoOfEnabledWeapons()
    {
        return CurrentWeapons.Where(w => w.IsEnabled()).ToList().Count;
    }

    /// <summary>
    /// Return assigned Weapon Icon.
    /// </summary>
    /// <param name="WeaponID"></param>
    /// <returns></returns>
    public Texture2D GetWeaponIcon(int WeaponID)
    {
        Texture2D icon = null;

        Weapon weapon = FindWeapon(WeaponID);

        if (weapon != null)
        {
            icon = weapon.weaponIconImage.Texture2D;
        }

        return icon;
    }

    /// <summary>
    /// Return assigned Weapon key value or button number.
    /// </summary>
    /// <param name="WeaponID"></param>
    /// <returns></returns>
    public string GetWeaponEquipKey(int WeaponID)
    {
        Weapon weapon = FindWeapon(WeaponID);

        if (weapon == null)
        {
            return "";
        }

        return weapon.GetEquipKey();
    }

    /// <summary>
    /// Return assigned Weapon key value or button number.
    /// </summary>
    /// <param name="WeaponName"></param>
    /// <returns></returns>
    public string GetWeaponEquipKey(string WeaponName)
    {
        Weapon weapon = FindWeapon(WeaponName);

        if (weapon == null)
        {
            return "";
        }

        return weapon.GetEquipKey();
    }

    public void AdjustCurrentEquippedWeaponAmmo(int Value, bool AdjustAmmoOnly = false)
    {
        if (CurrentEquippedWeapon == null)
        {
            return;
        }

        CurrentEquippedWeapon.AdjustWeaponAmmo(Value, meEntity, AdjustAmmoOnly);
    }

    public bool CurrentEquippedWeaponHasAmmo()
    {
        if (CurrentEquippedWeapon == null)
        {
            return false;
        }

        return CurrentEquippedWeapon.HasAmmo();
    }

    public void AdjustWeaponAmmo(int WeaponID, int Value)
    {
        Weapon w = FindWeapon(WeaponID);

        if (w != null)
        {
            w.AdjustWeaponAmmo(Value, meEntity, true);            
        }
    }

    public void SetWeaponAmmo(int WeaponID, int Value)
    {
        Weapon w = FindWeapon(WeaponID);

        if (w != null)
        {
            w.SetWeaponAmmo(Value, meEntity);
        }
    }

    public bool IsReloading()
    {
        if (CurrentEquippedWeapon != null)
        {
            if (CurrentEquippedWeapon.IsReloading())
            {
                return true;
            }
        }

        if (CurrentScrollAbility != null)
        {
            if (CurrentScrollAbility.IsReloading())
            {
                return true;
            }
        }

        return false;
    }

    public bool CurrentEquippedWeaponReloadRequired()
    {
        if (CurrentEquippedWeapon == null)
        {
            return false;
        }

        return CurrentEquippedWeapon.ReloadRequired();
    }

    public bool EnableWeapon(int WeaponID, bool EquipWeapon = false, bool RunSetup = true)
    {
        Weapon weaponToEnable = FindWeapon(WeaponID);
        if (weaponToEnable == null)
        {
            return false;
        }

        StartCoroutine(weaponToEnable.Enable(0, meEntity, RunSetup, EquipWeapon));

        return true;
    }

    public bool EnableWeapon(string WeaponName, bool EquipWeapon = false, bool RunSetup = true)
    {
        Weapon weaponToEnable = FindWeapon(WeaponName);
        if (weaponToEnable == null)
        {
            return false;
        }

        StartCoroutine(weaponToEnable.Enable(0, meEntity, RunSetup, EquipWeapon));

        return true;
    }

    public bool DisableWeapon(int WeaponID)
    {
        Weapon weaponToDisable = FindWeapon(WeaponID);
        if (weaponToDisable == null)
        {
            return false;
        }

        weaponToDisable.Disable(meEntity, true);

        return true;
    }

    public bool DisableWeapon(string WeaponName)
    {
        Weapon weaponToDisable = FindWeapon(WeaponName);
        if (weaponToDisable == null)
        {
            return false;
        }

        weaponToDisable.Disable(meEntity, true);

        return true;
    }

    public void ToggleWeaponEnableState(string WeaponName)
    {
        Weapon weaponToEnable = FindWeapon(WeaponName);
        if (weaponToEnable == null)
        {
            return;
        }

        if (weaponToEnable.IsEnabled())
        {
            weaponToEnable.Disable(meEntity, true);
        }
        else
        {
            StartCoroutine(weaponToEnable.Enable(0, meEntity, true, false));
        }
    }

    /// <summary>
    /// General Functions to Toggle - For set-up of grants, gems, collectibles and related external events.
    /// </summary>
    /// <param name="WeaponID"></param>
    public void ToggleWeaponEnableState(int WeaponID)
    {
        Weapon weaponToEnable = FindWeapon(WeaponID);
        if (weaponToEnable == null)
        {
            return;
        }

        if (weaponToEnable.IsEnabled())
        {
            weaponToEnable.Disable(meEntity, true);
        }
        else
        {
            StartCoroutine(weaponToEnable.Enable(0, meEntity, true, false));
        }
    }

    public void DeleteWeapon(string WeaponName)
    {
        Weapon weapon = FindWeapon(WeaponName);
        if (weapon == null)
        {
            return;
        }

        CurrentWeapons.Remove(weapon);
    }

    public void DeleteWeapon(int WeaponID)
    {
        Weapon weapon = FindWeapon(WeaponID);
        if (weapon == null)
        {
            return;
        }

        CurrentWeapons.Remove(weapon);
    }

    public IEnumerator DropCurrentWeapon(bool SkipNextWeaponEquip = false)
    {
        if (allowWeaponDrop == false)
        {
            yield break;
        }

        if (CurrentEquippedWeapon == null)
        {
            yield break;
        }

        if (restrictDropWeaponCount && NoOfEnabledWeapons() <= restrictDropWeaponIfWeaponCountLessOrEqualTo)
        {
            yield break;
        }

        if (inIdleMode == true)
        {
            StartCoroutine(SwitchIdleMode(true));
        }

        float duration = CurrentEquippedWeapon.DropWeapon(meEntity);
        if (duration > 0)
        {
            CurrentEquippedWeapon = null;
            yield return new WaitForSeconds(duration);

            if (!SkipNextWeaponEquip)
            {
                StartCoroutine(EquipNextWeapon());
            }
        }
    }

    /// <summary>
    /// Check if specified weapon is enabled.
    /// </summary>
    /// <param name="WeaponID"></param>
    /// <returns></returns>
    public bool IsWeaponEnabled(int WeaponID)
    {
        Weapon weapon = FindWeapon(WeaponID);

        if (weapon == null)
        {
            return false;
        }

        return weapon.IsEnabled();
    }

    /// <summary>
    /// Check if specified weapon is enabled.
    /// </summary>
    public bool IsWeaponEnabled(string WeaponName)
    {
        Weapon weapon = FindWeapon(WeaponName);

        if (weapon == null)
        {
            return false;
        }

        return weapon.IsEnabled();
    }

    public IEnumerator EquipWeapon(int WeaponID, bool QuickToggle = false)
    {
        Weapon currentEquippedWeapon = CurrentEquippedWeapon;
        Weapon weaponToEnable = FindWeapon(WeaponID);

        if (weaponToEnable == null)
        {
            yield break;
        }

        if (weaponToEnable.IsEnabled() == false)
        {
            yield break;
        }

        if (CurrentEquippedWeapon == weaponToEnable)
        {
            yield break;
        }
        else
        {
            if (inIdleMode == false)
            {
                yield return StartCoroutine(ToggleWeapon(currentEquippedWeapon, WeaponState.UnEquip, QuickToggle));
            }

            yield return StartCoroutine(ToggleWeapon(weaponToEnable, WeaponState.Equip, QuickToggle));
        }
    }

    public IEnumerator EquipWeapon(string WeaponName, bool QuickToggle = false)
    {
        Weapon currentEquippedWeapon = CurrentEquippedWeapon;
        Weapon weaponToEnable = FindWeapon(WeaponName);

        if (weaponToEnable == null)
        {
            yield break;
        }

        if (weaponToEnable.IsEnabled() == false)
        {
            yield break;
        }

        if (CurrentEquippedWeapon == weaponToEnable)
        {
            yield break;
        }
        else
        {
            if (inIdleMode == false)
            {
                yield return StartCoroutine(ToggleWeapon(currentEquippedWeapon, WeaponState.UnEquip, QuickToggle));
            }

            yield return StartCoroutine(ToggleWeapon(weaponToEnable, WeaponState.Equip, QuickToggle));
        }
    }

    public IEnumerator EquipWeapon(Weapon Weapon)
    {
        Weapon currentEquippedWeapon = CurrentEquippedWeapon;
        Weapon weaponToEnable = Weapon;

        if (weaponToEnable == null)
        {
            yield break;
        }

        if (weaponToEnable.IsEnabled() == false)
        {
            yield break;
        }

        if (CurrentEquippedWeapon == weaponToEnable)
        {
            yield break;
        }
        else
        {
            if (inIdleMode == false)
            {
                yield return StartCoroutine(ToggleWeapon(currentEquippedWeapon, WeaponState.UnEquip, false));
            }

            yield return StartCoroutine(ToggleWeapon(weaponToEnable, WeaponState.Equip, false));
        }
    }

    public IEnumerator UnEquipCurrentEquippedWeapon(bool QuickToggle = false)
    {
        Weapon weaponToUnEquip = CurrentEquippedWeapon;

        CurrentEquippedWeapon = null;

        if (weaponToUnEquip == null)
        {
            yield break;
        }

        if (weaponToUnEquip.IsEnabled() == false)
        {
            yield break;
        }

        if (inIdleMode == true)
        {
            yield return StartCoroutine(ToggleWeapon(weaponToUnEquip, WeaponState.UnEquip, true));
        }
        else
        {
            yield return StartCoroutine(ToggleWeapon(weaponToUnEquip, WeaponState.UnEquip, QuickToggle));
        }
    }

    public IEnumerator EquipNextWeapon(bool QuickToggle = false)
    {
        if (CurrentWeapons.Count < 2)
        {
            yield break;
        }

        if (CurrentWeapons.Where(w => w.IsEnabled()).Count() < 2)
        {
            yield break;
        }

        Weapon weaponToEnable = null;
        Weapon currentEquippedWeapon = CurrentEquippedWeapon;

        int startWeapon = 0;

        if (CurrentEquippedWeapon != null)
        {
            startWeapon = CurrentWeapons.FindIndex(w => w == CurrentEquippedWeapon) + 1;
        }

        // One pass round the list at most; with no weapon to cycle to, nothing changes.
        for (int i = startWeapon, tried = 0; tried < CurrentWeapons.Count; i++, tried++)
        {
            if (i >= CurrentWeapons.Count())
            {
                i = 0;
            }

            if (CurrentWeapons[i].IsEnabled() == true && CurrentWeapons[i].enableWeaponOnCycle == true)
            {
                weaponToEnable = CurrentWeapons[i];
                break;
            }
        }

        if (weaponToEnable == null)
        {
            yield break;
        }

        if (inIdleMode == false)
        {
            yield return StartCoroutine(ToggleWeapon(currentEquippedWeapon, WeaponState.UnEquip, QuickToggle));
        }

        yield return StartCoroutine(ToggleWeapon(weaponToEnable, WeaponState.Equip, QuickToggle));
    }

    public IEnumerator EquipPreviousWeapon(bool QuickToggle = false)
    {
        if (CurrentWeapons.Count < 2)
        {
            yield break;
        }

        if (CurrentWeapons.Where(w => w.IsEnabled()).Count() < 2)
        {
            yield break;
        }

        Weapon weaponToEnable = null;
        Weapon currentEquippedWeapon = CurrentEquippedWeapon;

        int startWeapon = 0;

        if (CurrentEquippedWeapon != null)
        {
            startWeapon = CurrentWeapons.FindIndex(w => w == CurrentEquippedWeapon) - 1;
        }

        // One pass round the list at most; with no weapon to cycle to, nothing changes.
        for (int i = startWeapon, tried = 0; tried < CurrentWeapons.Count; i--, tried++)
        {
            if (i < 0)
            {
                i = CurrentWeapons.Count() - 1;
            }

            if (CurrentWeapons[i].IsEnabled() == true && CurrentWeapons[i].enableWeaponOnCycle == true)
            {
                weaponToEnable = CurrentWeapons[i];
                break;
            }
        }

        if (weaponToEnable == null)
        {
            yield break;
        }

        if (inIdleMode == false)
        {
            yield return StartCoroutine(ToggleWeapon(currentEquippedWeapon, WeaponState.UnEquip, QuickToggle));
        }

        yield return StartCoroutine(ToggleWeapon(weaponToEnable, WeaponState.Equip, QuickToggle));
    }

    public void ActivateWeaponParry()
    {
        if (CurrentEquippedWeapon == null)
        {
            return;
        }

        if (inIdleMode == true)
        {
            return;
        }

        if (AbilityActivationPermitted() == false)
        {
            return;
        }

        if (isCurrentlyWeaponBlocking == true)
        {
            return;
        }

        if (isCurrentlyWeaponParrying == true)
        {
            return;
        }

        if (weaponParryingDisabled == true)
        {
            return;
        }

        if (hitRestrictsAbilityActivation == true)
        {
            return;
        }

        if (activeMeleeAbilities.Count > 0)
        {
            return;
        }

        if (weaponBeingToggled == true)
        {
            return;
        }

        StartCoroutine(CurrentEquippedWeapon.ActivateWeaponParry(meEntity));
    }

    public IEnumerator PreventWeaponParryForDuration(float Duration)
    {
        weaponParryingDisabled = true;
        yield return new WaitForSeconds(Duration);
        weaponParryingDisabled = false;
    }

    public bool ActivateCurrentEquippedWeaponParryHandler(ABC_IEntity BlockedEntity, AbilityType AbilityType, Vector3 AbilityHitPoint = default, bool IgnoreWeaponParry = false)
    {
        if (CurrentEquippedWeapon == null)
        {
            return false;
        }

        if (isCurrentlyWeaponParrying == false)
        {
            return false;
        }

        if (weaponParryingDisabled == true)
        {
            return false;
        }

        bool parried = CurrentEquippedWeapon.ActivateParryHandler(meEntity, BlockedEntity, AbilityType, AbilityHitPoint, IgnoreWeaponParry);

        if (parried == true)
        {
            AddToDiagnosticLog(name + " parried " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
            if (LogInformationAbout(LoggingType.ParryInformation))
            {
                AddToAbilityLog(name + " parried " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
            }
        }

        return parried;
    }

    public IEnumerator ActivateAutoWeaponBlock(float Duration, float Cooldown)
    {
        autoWeaponBlock = true;

        if (Duration > 0)
        {
            yield return new WaitForSeconds(Duration);

            if (Cooldown > 0)
            {
                StartCoroutine(PreventWeaponBlockingForDuration(Cooldown));
            }

            autoWeaponBlock = false;
        }
    }

    public void StartWeaponBlocking()
    {
        if (CurrentEquippedWeapon == null)
        {
            return;
        }

        if (inIdleMode == true)
        {
            return;
        }

        if (AbilityActivationPermitted() == false)
        {
            return;
        }
        
        if (isCurrentlyWeaponBlocking == true)
        {
            return;
        }

        if (isCurrentlyWeaponParrying == true)
        {
            return;
        }

        if (weaponBlockingDisabled == true)
        {
            return;
        }

        if (hitRestrictsAbilityActivation == true)
        {
            return;
        }

        if (activeMeleeAbilities.Count > 0)
        {
            return;
        }

        if (weaponBeingToggled == true)
        {
            return;
        }

        CurrentEquippedWeapon.ToggleWeaponBlock(meEntity, WeaponState.Block, false);
    }

    public void StopWeaponBlocking()
    {
        if (CurrentEquippedWeapon == null)
        {
            return;
        }

        if (inIdleMode == true)
        {
            return;
        }

        if (isCurrentlyWeaponBlocking == false)
        {
            return;
        }

        CurrentEquippedWeapon.ToggleWeaponBlock(meEntity, WeaponState.UnBlock, false);
    }

    public IEnumerator PreventWeaponBlockingForDuration(float Duration)
    {
        weaponBlockingDisabled = true;
        yield return new WaitForSeconds(Duration);
        weaponBlockingDisabled = false;
    }

    public IEnumerator RefreshWeaponBlocking(float Delay = 0.0f)
    {
        if (Delay > 0.0f)
        {
            yield return new WaitForSeconds(Delay);
        }

        if (CurrentEquippedWeapon != null)
        {
            CurrentEquippedWeapon.ToggleWeaponBlock(meEntity, isCurrentlyWeaponBlocking ? WeaponState.Block : WeaponState.UnBlock, true);
        }
    }

    public bool ActivateCurrentEquippedWeaponBlockHandler(ABC_IEntity BlockedEntity, AbilityType AbilityType, Vector3 AbilityHitPoint = default, bool InterruptWeaponBlock = false, bool ReduceWeaponBlockDurability = true)
    {
        if (CurrentEquippedWeapon == null)
        {
            return false;
        }

        if (isCurrentlyWeaponBlocking == false)
        {
            return false;
        }

        float duration = CurrentEquippedWeapon.ActivateBlockHandler(meEntity, BlockedEntity, AbilityType, AbilityHitPoint, InterruptWeaponBlock, ReduceWeaponBlockDurability);

        if (duration == -1.0f)
        {
            AddToDiagnosticLog(name + " blocking breaked due to " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
            if (LogInformationAbout(LoggingType.BlockingInformation))
            {
                AddToAbilityLog(name + " blocking breaked due to " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
            }

            return false;
        }

        StartCoroutine(RefreshWeaponBlocking(duration));
        AddToDiagnosticLog(name + " blocked " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
        if (LogInformationAbout(LoggingType.BlockingInformation))
        {
            AddToAbilityLog(name + " blocked " + BlockedEntity.gameObject.name + " " + AbilityType.ToString() + " ability");
        }

        return true;
    }

    public void ActivateCurrentEquippedWeaponMeleeAttackBlockedReaction()
    {
        if (CurrentEquippedWeapon == null)
        {
            return;
        }

        CurrentEquippedWeapon.ActivateMeleeAttackReflectedReaction(meEntity);
    }

    public List<ABC_AnimationsRunner> GetCurrentEquippedWeaponAnimationRunners()
    {
        if (CurrentEquippedWeapon != null)
        {
            return CurrentEquippedWeapon.GetWeaponAnimationRunners();
        }

        return null;
    }

    public List<Animator> GetCurrentEquippedWeaponAnimators()
    {
        if (CurrentEquippedWeapon != null)
        {
            return CurrentEquippedWeapon.GetWeaponAnimators();
        }

        return null;
    }

    #endregion

    #region SCROLL ABILITIES
    /// <summary>
    /// Returns count of available scroll abilities.
    /// </summary>
    /// <returns></returns>
    public int ScrollAbilityCount()
    {
        int value = 0;

        foreach (ABC_Ability ability in CurrentAbilities)
        {
            if (ability.IsAnEnabledScrollAbility() == true)
            {
                value++;
            }
        }

        return value;
    }

    /// <summary>
    /// Equip specific scroll ability.
    /// </summary>
    /// <param name="AbilityID"></param>
    public void EquipScrollAbility(int AbilityID)
    {
        ABC_Ability ability = FindAbility(AbilityID);
        if (ability == null)
        {
            return;
        }

        if (ability.scrollAbility == true && ability.abilityEnabled == true)
        {
            StartCoroutine(JumpToScrollAbility(AbilityID));
        }
    }

    public void EquipScrollAbility(string AbilityName)
    {
        ABC_Ability ability = FindAbility(AbilityName);
        if (ability == null)
        {
            return;
        }

        if (ability.scrollAbility == true && ability.abilityEnabled == true)
        {
            StartCoroutine(JumpToScrollAbility(ability.abilityID));
        }
    }
    #endregion

}
#endregion  - ABC_Controller
