/*
 * Defines the weapon enums, a pooled weapon graphic object, a stat-modification settings row, and
 * the weapon's ammo, reload, crosshair-override and drop behaviour. Ammo is kept as a reserve
 * count and a clip count. AdjustWeaponAmmo clamps both counts, and when the clip empties it flags
 * that a reload is required and may start ReloadWeaponAmmo. ReloadWeaponAmmo polls in 0.1 second
 * steps, is cancelled when the originator activates an ability, and refills the clip either all at
 * once or one round at a time through AdjustWeaponAmmo. Coroutines started from these methods run
 * on ABC_Utilities.mbSurrogate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ABC_Controller : MonoBehaviour
{
  public partial class Weapon
  {
    /// <summary>
    /// Tells StartAndStopAnimationRunner and StartAndStopAnimation which phase to run. Reload and
    /// crosshair overrides call Start and Stop separately, while DropWeapon uses StartAndStop in a
    /// single call.
    /// </summary>
    public enum WeaponAnimationType { StartAndStop, Start, Stop}
    public enum WeaponButtonPressState { EnableWeapon }
    /// <summary>
    /// DropWeapon disables the weapon for any value other than None; DeleteWeapon also removes it
    /// through Originator.DeleteWeapon.
    /// </summary>
    public enum WeaponDropAction { None, DisableWeapon, DeleteWeapon }
    public enum WeaponGraphicType { WeaponDropObject, WeaponReload, WeaponBlockEffect, WeaponParryEffect }
    /// <summary>
    /// Chooses the parent in ToggleGraphic. Self uses the Originator, OnObject uses a configured
    /// object, OnTag uses a scene-wide tag search, and OnSelfTag searches from the Originator. A
    /// failed lookup falls back to the Originator.
    /// </summary>
    public enum WeaponPositionType { OnObject, OnSelfTag, OnTag, Self }

    [System.Serializable]
    public class WeaponObj
    {
      [Tooltip("Used by inspector only - determines if the effect settings are collapsed out or not ")]
      public bool foldOut = false;

      [Tooltip("The main weapon graphic object")]
      public ABC_GameObjectReference weaponObjMainGraphic;
      [Tooltip("the graphic object which will become a child of the main graphic")]
      public ABC_GameObjectReference weaponObjSubGraphic;

      [Tooltip("The delay before the weapon graphic appears")]
      public float equipDelay = 0.0f;
      [Tooltip("The position type for the weapon obj graphic when enabled")]
      public WeaponPositionType weaponObjEnabledPositionType;
      [Tooltip("used for weapon starting position if weapon is enabled and OnObject is selected. Determines what object the weapon will be attached too")]
      public ABC_GameObjectReference weaponEnabledPositionOnObject;
      [Tooltip("Tag which the weapon will attach to when Enabled. Does not work for ABC tags. ")]
      public string weaponEnabledPositionOnTag;
      [Tooltip("Offset of the weapon Enabled position")]
      public Vector3 weaponEnabledPositionOffset;
      [Tooltip("Determines the direction of the weapon when Enabled")]
      public Vector3 weaponEnabledStartingRotation;
      [Tooltip("If true then the euler rotation of the ability will be set to the starting points euler rotation")]
      public bool weaponEnabledSetEulerRotation = false;

      [Tooltip("The delay before the weapon graphic is disabled")]
      public float unequipDelay = 0.0f;
      [Tooltip("If enabled then the weapon will always show when disabled, else it will dissapear when disabled")]
      public bool showWeaponWhenDisabled = false;
      [Tooltip("The position type for the weapon object when disabled and always showing")]
      public WeaponPositionType weaponObjDisabledPositionType;
      [Tooltip("used for weapon starting position if weapon is disabled and OnObject is selected. Determines what object the weapon will be attached too")]
      public ABC_GameObjectReference weaponDisabledPositionOnObject;
      [Tooltip("Tag which the weapon will attach to when Disabled. Does not work for ABC tags. ")]
      public string weaponDisabledPositionOnTag;
      [Tooltip("Offset of the weapon Disabled position")]
      public Vector3 weaponDisabledPositionOffset;
      [Tooltip("Determines the direction of the weapon when Disabled")]
      public Vector3 weaponDisabledStartingRotation;
      [Tooltip("If true then the euler rotation of the weapon will be set to the starting points euler rotation")]
      public bool weaponDisabledSetEulerRotation = false;

      /// <summary>
      /// The one stored graphic instance that ToggleGraphic, DisableGraphicObject and the animator
      /// lookups all share. It stays null until CreateGraphicObject runs without CreateOne, and
      /// ClearGraphicObject sets it back to null.
      /// </summary>
      private GameObject weaponPool;

      /// <summary>
      /// Filled lazily by GetAnimator and GetAnimationRunner from weaponPool and its children, so
      /// each later call reuses the component found the first time.
      /// </summary>
      private Animator weaponObjAnimator;
      private ABC_AnimationsRunner weaponObjAnimationRunner;

      /// <summary>
      /// Without CreateOne, an existing weaponPool is returned as is; otherwise a new instance is
      /// built, pooled and stored. With CreateOne, a fresh copy is built on every call, is not
      /// pooled and is not stored, so the caller owns it.
      /// </summary>
      public GameObject CreateGraphicObject(bool CreateOne = false)
      {
        if (weaponPool != null && !CreateOne)
        {
          return weaponPool;
        }

        GameObject weaponGraphicObject = null;

        // Nothing is instantiated when no main graphic reference is set; callers get null.
        if (weaponObjMainGraphic == null)
        {
          return null;
        }

        // With maxCount at 1 the loop body runs once, so each call builds exactly one main
        // instance and at most one sub-graphic.
        float maxCount = 1;

        for (int i = 0; i < maxCount; i++)
        {
          weaponGraphicObject = Instantiate(weaponObjMainGraphic.GameObject);
          // Copying the source name drops the "(Clone)" suffix that Instantiate appends.
          weaponGraphicObject.name = weaponObjMainGraphic.GameObject.name;

          if (weaponObjSubGraphic.GameObject != null)
          {
            GameObject weaponGraphicSubObject;

            weaponGraphicSubObject = Instantiate(weaponObjSubGraphic.GameObject);
            weaponGraphicSubObject.name = weaponObjSubGraphic.GameObject.name;

            //set parent and position
            weaponGraphicSubObject.transform.position = weaponGraphicObject.transform.position;
            weaponGraphicSubObject.transform.rotation = weaponGraphicObject.transform.rotation;
            weaponGraphicSubObject.transform.parent = weaponGraphicObject.transform;
          }

          if (!CreateOne)
          {
            // Storing the instance after pooling it means later calls without CreateOne return
            // this same object instead of building another.
            ABC_Utilities.PoolObject(weaponGraphicObject, 0.0f);
            weaponPool = weaponGraphicObject;
          }
        }

        return weaponGraphicObject;
      }

      /// <summary>
      /// Destroys the stored instance and clears the reference, so the next CreateGraphicObject or
      /// ToggleGraphic call builds a new one.
      /// </summary>
      public void ClearGraphicObject()
      {
        if (weaponPool != null)
        {
          Destroy(weaponPool);
          weaponPool = null;
        }
      }

      /// <summary>
      /// Pools the instance but keeps the reference, so ToggleGraphic can reuse the same object on
      /// the next equip.
      /// </summary>
      public void DisableGraphicObject()
      {
        if (weaponPool != null)
        {
          ABC_Utilities.PoolObject(weaponPool, 0.0f);
        }
      }

      //handles toggling the effect graphic between positions on equip and unequip
      public IEnumerator ToggleGraphic(ABC_IEntity Originator, WeaponState WeaponToggleType, bool QuickToggle = false)
      {
        // These defaults are overwritten by the Equip or UnEquip case. Equip reads the
        // enabled-position fields and UnEquip reads the disabled ones. Both cases use the shared
        // weaponPool instance and create it on first use.
        WeaponPositionType startingPosition = WeaponPositionType.Self;
        GameObject positionOnObject = null;
        string positionOnTag = null;
        Vector3 positionOffset = new Vector3(0.0f, 0.0f, 0.0f);
        bool setEulerRotation = false;

        Vector3 rotation = new Vector3(0.0f, 0.0f, 0.0f);
        float delay = 0.0f;

        GameObject graphicObj = null;

        switch (WeaponToggleType)
        {
          case WeaponState.Equip:
            startingPosition = weaponObjEnabledPositionType;
            positionOnObject = weaponEnabledPositionOnObject.GameObject;
            positionOnTag = weaponEnabledPositionOnTag;
            positionOffset = weaponEnabledPositionOffset;
            setEulerRotation = weaponEnabledSetEulerRotation;
            rotation = weaponEnabledStartingRotation;
            delay = equipDelay;
            graphicObj = weaponPool;

            if (graphicObj == null)
            {
              graphicObj = CreateGraphicObject();
            }

            break;
          case WeaponState.UnEquip:
            startingPosition = weaponObjDisabledPositionType;
            positionOnObject = weaponDisabledPositionOnObject.GameObject;
            positionOnTag = weaponDisabledPositionOnTag;
            positionOffset = weaponDisabledPositionOffset;
            setEulerRotation = weaponDisabledSetEulerRotation;
            rotation = weaponDisabledStartingRotation;
            delay = unequipDelay;
            graphicObj = weaponPool;

            if (graphicObj == null)
            {
              graphicObj = CreateGraphicObject();
            }

            break;
        }

        // The delay is honoured only when it is positive and QuickToggle is false. For example, an
        // equipDelay of 0.5 waits half a second before the graphic is placed, while QuickToggle
        // places it at once.
        if (delay > 0 && !QuickToggle)
        {
          yield return new WaitForSeconds(delay);
        }

        // These defaults stay in use when the tag or object lookup finds nothing. In that case the
        // graphic is parented to the Originator and placed as for Self.
        Vector3 startingPos = Vector3.zero + positionOffset;
        GameObject parent = Originator.gameObject;

        switch (startingPosition)
        {
          case WeaponPositionType.Self:
            startingPos = Vector3.zero + positionOffset;
            parent = Originator.gameObject;
            break;
          case WeaponPositionType.OnObject:
            if (positionOnObject != null)
            {
              Transform weaponObj = positionOnObject.transform;
              startingPos = Vector3.zero + positionOffset;
              parent = weaponObj.gameObject;
            }
            break;
          case WeaponPositionType.OnTag:
            // This lookup spans the whole scene, whereas OnSelfTag searches only from the
            // Originator through ABC_Utilities.TraverseObjectForTag.
            GameObject weaponObjTag = GameObject.FindGameObjectWithTag(positionOnTag);
            if (weaponObjTag != null)
            {
              Transform weaponObjT = weaponObjTag.transform;
              startingPos = Vector3.zero + positionOffset;
              parent = weaponObjT.gameObject;
            }
            break;

          case WeaponPositionType.OnSelfTag:
            GameObject weaponOnSelfTargTag = ABC_Utilities.TraverseObjectForTag(Originator, positionOnTag, true, true);
            if (weaponOnSelfTargTag != null)
            {
              Transform weaponOnSelfTargTagT = weaponOnSelfTargTag.transform;
              startingPos = Vector3.zero + positionOffset;
              parent = weaponOnSelfTargTagT.gameObject;
            }
            break;
          // All four WeaponPositionType values have their own case, so this branch only logs; the
          // Self placement set before the switch still applies.
          default:
            Originator.AddToDiagnosticLog("Error: starting position for weapon " + startingPosition.ToString() + "  graphic was not correctly determined.");
            break;
        }

        //setup the graphic for display
        graphicObj.transform.parent = parent.transform;
        graphicObj.transform.localPosition = startingPos;
        graphicObj.transform.localRotation = Quaternion.identity * Quaternion.Euler(rotation);

        // This overrides the local rotation just set. For example, a parent with local angles (0,
        // 90, 0) and a rotation of (10, 0, 0) gives the graphic local angles (10, 90, 0).
        if (setEulerRotation)
        {
          graphicObj.transform.localEulerAngles = parent.transform.localEulerAngles + rotation;
        }

        //activate the obj
        graphicObj.SetActive(true);

        // On unequip the graphic is still moved to the disabled anchor and activated first. When
        // it should not show while disabled, it is then handed straight back to the pool.
        if (WeaponToggleType == WeaponState.UnEquip && !showWeaponWhenDisabled)
        {
          ABC_Utilities.PoolObject(graphicObj, 0.0f);
        }
      }

      /// <summary>
      /// Returns the stored instance without creating one, so the result is null before the first
      /// equip or CreateGraphicObject call.
      /// </summary>
      public GameObject GetWeaponPoolObject()
      {
        return weaponPool;
      }

      /// <summary>
      /// Looks for a runner on the instance and its children first. If none is found but
      /// GetAnimator finds an Animator, a runner is added to the root instance. The result is null
      /// when no instance exists or when neither component is present.
      /// </summary>
      public ABC_AnimationsRunner GetAnimationRunner()
      {
        if (weaponObjAnimationRunner == null && weaponPool != null)
        {
          weaponObjAnimationRunner = weaponPool.GetComponentInChildren<ABC_AnimationsRunner>();
        }

        if (GetAnimator() != null && weaponPool != null && weaponObjAnimationRunner == null)
        {
          weaponObjAnimationRunner = weaponPool.AddComponent<ABC_AnimationsRunner>();
        }

        if (weaponObjAnimationRunner != null)
        {
          return weaponObjAnimationRunner;
        }

        return null;
      }

      /// <summary>
      /// Searches the instance and its children once and caches the result. The result stays null
      /// while weaponPool is null.
      /// </summary>
      public Animator GetAnimator()
      {
        if (weaponObjAnimator == null && weaponPool != null)
        {
          weaponObjAnimator = weaponPool.GetComponentInChildren<Animator>();
        }

        if (weaponObjAnimator != null)
        {
          return weaponObjAnimator;
        }

        return null;
      }
    }

    [System.Serializable]
    public class BlockStatModifications
    {
      public ABCIntegrationType statIntegrationType;
      public ArithmeticIncrDecrOperators arithmeticOperator;
      public string statName;
      public float modificationValue = 0.0f;
      public PercentOrBase modifyByPercentOrBaseValue;
      public float finalStatValueModification = 0.0f;
    }

    //adjust the ammo of the weapon - will start reload if ammo hits 0
    public void AdjustWeaponAmmo(int Value, ABC_IEntity Originator = null, bool AdjustAmmoOnly = false)
    {
      // With reload and ammo both in use, AdjustAmmoOnly sends Value to the reserve; otherwise
      // Value goes to the clip. Without reload or ammo in use, Value always goes to the reserve.
      if (useWeaponReload && UseWeaponAmmo)
      {
        if (AdjustAmmoOnly)
        {
          weaponAmmoCount += Value;
        }
        else
        {
          currentWeaponAmmoClipCount += Value;
        }

        // Any clip overflow spills back into the reserve. For example, with a clip size of 10, a
        // clip of 9 and a Value of +3, the clip becomes 12, the reserve gains 2 and the clip is
        // capped at 10. A negative clip is clamped to 0, and the shortfall is dropped.
        if (currentWeaponAmmoClipCount > weaponClipSize)
        {
          weaponAmmoCount += currentWeaponAmmoClipCount - weaponClipSize;
          currentWeaponAmmoClipCount = weaponClipSize;
        }

        if (currentWeaponAmmoClipCount < 0)
        {
          currentWeaponAmmoClipCount = 0;
        }

        // Checking the flag means this runs only once per empty clip, so repeated calls at zero do
        // not start more reload coroutines; ReloadWeaponAmmo also exits while a reload is already
        // running.
        if (currentWeaponAmmoClipCount == 0 && !weaponReloadRequired)
        {
          weaponReloadRequired = true;

          if (autoReloadWeaponWhenRequired && currentWeaponAmmoClipCount == 0 && IsCurrentlyEquippedBy(Originator))
          {
            ABC_Utilities.mbSurrogate.StartCoroutine(ReloadWeaponAmmo(Originator));
          }
        }
      }
      else
      {
        weaponAmmoCount += Value;
      }

      // The reserve never stays negative, whichever branch changed it.
      if (weaponAmmoCount < 0)
      {
        weaponAmmoCount = 0;
      }

      // The GUI is refreshed only when an Originator is passed and the weapon is enabled and
      // equipped by that Originator, so calls with the default null Originator change the counts
      // silently.
      if (Originator != null)
      {
        if (IsEnabled() && IsCurrentlyEquippedBy(Originator))
        {
          DisplayAmmoOnGUI(Originator, true);
        }
      }
    }

    //sets the weapon ammo
    public void SetWeaponAmmo(int Value, ABC_IEntity Originator)
    {
      weaponAmmoCount = Value;

      // The old clip value is discarded, by setting it to -1, before SetWeaponAmmoClipCount is
      // called.
      currentWeaponAmmoClipCount = -1;
      SetWeaponAmmoClipCount();

      if (Originator != null)
      {
        if (IsEnabled() && IsCurrentlyEquippedBy(Originator))
        {
          DisplayAmmoOnGUI(Originator, true);
        }
      }
    }

    //is the weapon executing its reload functionality
    public bool IsReloading()
    {
      return weaponIsReloading;
    }

    //triggers animations and effects and reloads the weapon
    public IEnumerator ReloadWeaponAmmo(ABC_IEntity Originator)
    {
      // The reload exits at once when the reserve is empty, the weapon is disabled, the clip is
      // already full, reload is off, or a reload is already in progress; the last check keeps one
      // reload loop per weapon.
      if (weaponAmmoCount <= 0 || !IsEnabled() || currentWeaponAmmoClipCount == weaponClipSize || !useWeaponReload || weaponIsReloading)
      {
        yield break;
      }

      //stop blocking
      if (IsWeaponBlocking())
      {
        Originator.StopWeaponBlocking();
      }

      // weaponIsReloading drives the loop below and is what IsReloading reports, while
      // weaponReloadRequired stays set until the reload completes.
      weaponIsReloading = true;
      weaponReloadRequired = true;

      Originator.TemporarilyDisableAbilityActivation(weaponReloadRestrictAbilityActivationDuration);

      Originator.AddToDiagnosticLog("Reloading " + weaponName);

      if (Originator.LogInformationAbout(LoggingType.AmmoInformation))
      {
        Originator.AddToAbilityLog("Reloading " + weaponName);
      }

      GameObject reloadGraphic = null;

      bool activateReloadGraphic = false;
      // Animations and runners start here. The reload graphic is only flagged for activation, and
      // it actually activates after the first 0.1 second wait inside the loop.
      if (useReloadWeaponAesthetics)
      {
        activateReloadGraphic = true;

        //start animation runners
        if (reloadWeaponAnimationRunnerOnEntity)
        {
          StartAndStopAnimationRunner(WeaponState.Reload, Originator.animationRunner, WeaponAnimationType.Start);
        }

        if (reloadWeaponAnimationRunnerOnScrollGraphic)
        {
          // Scroll-graphic and weapon targets come from the Originator's current scroll ability
          // and its currently equipped weapons, not from this weapon's own graphic.
          StartAndStopAnimationRunner(WeaponState.Reload, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimationRunner(null), WeaponAnimationType.Start);
        }

        if (reloadWeaponAnimationRunnerOnWeapon)
        {
          Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach(ar => {
            StartAndStopAnimationRunner(WeaponState.Reload, ar, WeaponAnimationType.Start);
          });
        }

        //start animations
        if (reloadWeaponAnimateOnEntity)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, Originator.animator, WeaponAnimationType.Start));
        }

        if (reloadWeaponAnimateOnScrollGraphic)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimator(null), WeaponAnimationType.Start));
        }

        if (reloadWeaponAnimateOnWeapon)
        {
          Originator.GetCurrentEquippedWeaponAnimators().ForEach(a =>
          {
            ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, a, WeaponAnimationType.Start));
          });
        }
      }

      float reloadTimeTracker = Time.time;
      // Each pass waits 0.1 seconds, so completion is checked at that granularity. For example, a
      // duration of 1.0 completes on the first check taken at least 1.0 seconds after the start.
      while (weaponIsReloading)
      {
        yield return new WaitForSeconds(0.1f);

        // While the Originator is activating an ability, the loop waits frame by frame and marks
        // the reload as interrupted, so any ability activation during a reload cancels it.
        while (Originator.activatingAbility)
        {
          yield return new WaitForEndOfFrame();
          weaponReloadInterrupted = true;
        }

        //stop reloading if reload is interrupted - i.e. actually cancel it out if its currently reloading, else let it carry on
        if (weaponReloadInterrupted || weaponAmmoCount == 0)
        {
          if (reloadGraphic != null)
          {
            ABC_Utilities.PoolObject(reloadGraphic, 0.0f);
          }
          weaponIsReloading = false;
        }

        //activate the reload graphic
        if (activateReloadGraphic)
        {
          // The loop waits for ActivateGraphic to finish and then stores
          // currentActiveWeaponReloadGraphic, so that object can be pooled if the reload is
          // cancelled.
          yield return ABC_Utilities.mbSurrogate.StartCoroutine(ActivateGraphic(Originator, WeaponGraphicType.WeaponReload));
          reloadGraphic = currentActiveWeaponReloadGraphic;
          activateReloadGraphic = false;
        }

        //keep checking the time, when the how long it has been reloading is greater than the total reload duration, then reload
        if (Time.time - reloadTimeTracker >= weaponReloadDuration && weaponIsReloading)
        {
          if (!weaponReloadFillClip)
          {
            // In whole-clip mode the clip is filled in one step. For example, with a clip size of
            // 10 and an empty clip, a reserve of 6 gives a clip of 6 and a reserve of 0, while a
            // reserve of 25 gives a clip of 10 and a reserve of 15.
            if (weaponAmmoCount < weaponClipSize)
            {
              currentWeaponAmmoClipCount = weaponAmmoCount;
              weaponAmmoCount = 0;
            }
            else
            {
              weaponAmmoCount -= weaponClipSize;
              currentWeaponAmmoClipCount = weaponClipSize;
            }
            weaponIsReloading = false;
          }
          else
          {
            //reload by 1
            if (weaponReloadFillClipRepeatGraphic && useReloadWeaponAesthetics)
            {
              // When repeated graphics are on, the reload graphic is shown again for every round
              // loaded.
              activateReloadGraphic = true;
            }

            //adjust the value or consume ammo first, then reload
            weaponAmmoCount--;
            AdjustWeaponAmmo(1, Originator);

            // Filling the clip ends the loop. An empty reserve ends it on the next pass through
            // the check above.
            if (currentWeaponAmmoClipCount == weaponClipSize)
            {
              weaponIsReloading = false;
            }

            reloadTimeTracker = Time.time;
          }
        }
      }

      //turn off renders and animations
      if (useReloadWeaponAesthetics)
      {
        // These are the same targets and conditions used at the start, now run with Stop so each
        // animation started earlier is ended.
        if (reloadWeaponAnimationRunnerOnEntity)
        {
          StartAndStopAnimationRunner(WeaponState.Reload, Originator.animationRunner, WeaponAnimationType.Stop);
        }

        if (reloadWeaponAnimationRunnerOnScrollGraphic)
        {
          StartAndStopAnimationRunner(WeaponState.Reload, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimationRunner(null), WeaponAnimationType.Stop);
        }

        if (reloadWeaponAnimationRunnerOnWeapon)
        {
          Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach(ar => {
            StartAndStopAnimationRunner(WeaponState.Reload, ar, WeaponAnimationType.Stop);
          });
        }

        //fade out animations
        if (reloadWeaponAnimateOnEntity)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, Originator.animator, WeaponAnimationType.Stop));
        }

        if (reloadWeaponAnimateOnScrollGraphic)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimator(null), WeaponAnimationType.Stop));
        }

        if (reloadWeaponAnimateOnWeapon)
        {
          Originator.GetCurrentEquippedWeaponAnimators().ForEach(a =>
          {
            ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Reload, a, WeaponAnimationType.Stop));
          });
        }
      }

      //if the reload is interrupted, then dont carry on, however if the fill clip option is active, then reset weapon reload required if the the clip has any shells in - for example when reloading a shot gun
      if (weaponReloadInterrupted)
      {
        // For a one-round-at-a-time reload that loaded some rounds, the weapon counts as usable
        // again. A whole-clip reload that is interrupted leaves the reload still flagged as
        // required.
        if (weaponReloadFillClip && currentWeaponAmmoClipCount > 0)
        {
          weaponReloadRequired = false;
        }

        weaponReloadInterrupted = false;

        yield break;
      }

      //turn off the reload required flag
      weaponReloadRequired = false;

      // The GUI is refreshed only after a completed reload, and only when this weapon is enabled
      // and equipped by the Originator.
      if (Originator != null)
      {
        if (IsEnabled() && IsCurrentlyEquippedBy(Originator))
        {
          DisplayAmmoOnGUI(Originator, true);
        }
      }
    }

    //toggles the weapon crosshair overrides
    public void ToggleCrosshairOverrideAnimation(ABC_IEntity Originator, bool Enabled = true)
    {
      // Enabled chooses Start or Stop for every target. Runner targets run only when a runner clip
      // is set, and animator targets run only when the parameter name is not empty.
      if (!useWeaponCrosshairOverrideAnimations)
      {
        return;
      }

      if (weaponCrosshairOverrideAnimationRunnerClip != null)
      {
        //start animation runners
        if (weaponCrosshairOverrideAnimationRunnerOnEntity)
        {
          StartAndStopAnimationRunner(WeaponState.CrossHairOverride, Originator.animationRunner, Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop);
        }

        if (weaponCrosshairOverrideAnimationRunnerOnScrollGraphic)
        {
          StartAndStopAnimationRunner(WeaponState.CrossHairOverride, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimationRunner(null), Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop);
        }

        if (weaponCrosshairOverrideAnimationRunnerOnWeapon)
        {
          // Unlike the reload, weapon targets here come from GetWeaponAnimationRunners and
          // GetWeaponAnimators rather than from the Originator's currently equipped weapons.
          GetWeaponAnimationRunners().ForEach(ar => {
            StartAndStopAnimationRunner(WeaponState.CrossHairOverride, ar, Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop);
          });
        }
      }

      if (weaponCrosshairOverrideAnimatorParameter != "")
      {
        //start animations
        if (weaponCrosshairOverrideAnimateOnEntity)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.CrossHairOverride, Originator.animator, Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop));
        }

        if (weaponCrosshairOverrideAnimateOnScrollGraphic)
        {
          ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.CrossHairOverride, Originator.currentScrollAbility.GetCurrentScrollAbilityAnimator(null), Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop));
        }

        if (weaponCrosshairOverrideAnimateOnWeapon)
        {
          GetWeaponAnimators().ForEach(a =>
          {
            ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.CrossHairOverride, a, Enabled ? WeaponAnimationType.Start : WeaponAnimationType.Stop));
          });
        }
      }
    }

    //drops the weapon
    public float DropWeapon(ABC_IEntity Originator)
    {
      // The return value is the drop duration; 0 means dropping is switched off and nothing else
      // runs.
      if (!enableWeaponDrop)
      {
        return 0.0f;
      }

      // A zero duration is stored back as 0.1, so an enabled drop never returns 0 and the field
      // keeps the new value.
      if (weaponDropDuration == 0.0f)
      {
        weaponDropDuration = 0.1f;
      }

      //stop weapon blocking
      if (IsWeaponBlocking())
      {
        Originator.StopWeaponBlocking();
      }

      if (weaponDropAnimationRunnerClip != null)
      {
        StartAndStopAnimationRunner(WeaponState.Drop, Originator.animationRunner, WeaponAnimationType.StartAndStop);
      }

      if (weaponDropAnimatorParameter != "")
      {
        ABC_Utilities.mbSurrogate.StartCoroutine(StartAndStopAnimation(WeaponState.Drop, Originator.animator, WeaponAnimationType.StartAndStop));
      }

      if (useWeaponDropObject)
      {
        ABC_Utilities.mbSurrogate.StartCoroutine(ActivateGraphic(Originator, WeaponGraphicType.WeaponDropObject));
      }

      //ability change
      AbilitiesToggleHandler(Originator, WeaponState.Drop);

      //ability group change
      AbilityGroupToggleHandler(Originator, WeaponState.Drop);

      //ui toggling
      UIToggleHandler(Originator, WeaponState.Drop);

      if (weaponDropAction != ABC_Controller.Weapon.WeaponDropAction.None)
      {
        Disable(Originator, false);
      }

      // Deletion happens only after Disable has already run for this weapon.
      if (weaponDropAction == ABC_Controller.Weapon.WeaponDropAction.DeleteWeapon)
      {
        Originator.DeleteWeapon(weaponID);
      }

      return weaponDropDuration;
    }
  }
}
