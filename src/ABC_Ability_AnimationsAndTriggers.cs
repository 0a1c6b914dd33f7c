/*
 * Decides whether the ability fires, checks that its targets and starting position are usable, and
 * drives its animations and target markers. Trigger checks read the configured key or button
 * through ButtonPressed or the originator's scroll button, and Triggered, ScrollAbilityTriggered
 * and ToggleOffTriggered each consume the one-shot autoCast flag. Toggle state is shared through
 * toggled and toggledAbilityObj: ToggleOn sets both, and ToggleOff clears them, destroys the
 * object and undoes the initiating animation and movement stop. TargetExists may switch travelType
 * to Forward when no target exists and restores it at the start of its next call. Animation
 * helpers map an AbilityAnimationState to that state's clip or Animator parameter, and the
 * indicator helpers place pooled markers from a camera raycast.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class ABC_Ability
{
    /// <summary>
    /// Shows or hides the originator's world target marker. When enabled, it casts a ray from the
    /// camera through the mouse or crosshair, places the marker on the surface hit, and dims it
    /// when that point is out of range. When disabled, it returns the marker to the pool.
    /// </summary>
    private void ToggleAbilityWorldTargetIndicator(bool Enabled, ABC_IEntity Originator)
    {
        // Nothing can be drawn without both the marker object and a texture, so the call is a
        // no-op, whichever way it is toggled.
        if (Originator.abilityWorldTargetIndicator == null || abilityWorldTargetIndicatorImage.Texture == null)
        {
            return;
        }
        if (Enabled)
        {
            var worldTargetIndicatorPosition = Vector3.zero;
            var ray = new Ray();

            // For any other select type the ray stays a default Ray, so the raycast below runs
            // from the world origin.
            if (Originator.targetSelectType == TargetSelectType.Mouse || Originator.targetSelectType == TargetSelectType.Keyboard)
            {
                ray = Originator.Camera.ScreenPointToRay(ABC_InputManager.GetMousePosition());
            }
            else if (Originator.targetSelectType == TargetSelectType.Crosshair)
            {
                ray = Originator.Camera.ViewportPointToRay(Originator.crossHairPosition);
            }

            // A ray that hits nothing leaves no point to mark. The method then calls itself with
            // false, which pools the marker instead of leaving it at its previous position.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                worldTargetIndicatorPosition = hit.point;
            }
            else
            {
                ToggleAbilityWorldTargetIndicator(false, Originator);
                return;
            }

            // The true argument also searches inactive children, because a pooled marker may still
            // be inactive at this point.
            var indicatorRawImage = Originator.abilityWorldTargetIndicator.GetComponentInChildren<RawImage>(true);
            indicatorRawImage.texture = abilityWorldTargetIndicatorImage.Texture;

            // Distance is measured from the originator to the hit point. With a range of 2 to 10,
            // a hit 12 units away dims the marker to 0.3 alpha, and a hit 5 units away shows it
            // fully.
            var distance = Vector3.Distance(Originator.transform.position, worldTargetIndicatorPosition);
            if (useRange)
            {
                if (distance < selectedTargetRangeGreaterThan || distance > selectedTargetRangeLessThan)
                {
                    // A duration of zero makes the alpha change at once rather than fade, so the
                    // marker reflects range on the same frame.
                    indicatorRawImage.CrossFadeAlpha(0.3f, 0.0f, true);
                }
                else
                {
                    indicatorRawImage.CrossFadeAlpha(1.0f, 0.0f, true);
                }
            }
            else
            {
                indicatorRawImage.CrossFadeAlpha(1.0f, 0.0f, true);
            }

            // Lifted 0.1 units so the marker sits just above the surface it was placed on.
            Originator.abilityWorldTargetIndicator.transform.position = worldTargetIndicatorPosition + new Vector3(0, 0.1f, 0);

            // Unparented so the marker stays at the chosen world point instead of following
            // whatever it was attached to.
            Originator.abilityWorldTargetIndicator.transform.SetParent(null);

            Originator.abilityWorldTargetIndicator.SetActive(true);

            // Scaling either matches the effect area, via effectRangeLocalScale, or uses one
            // uniform configured scale on all three axes.
            if (abilityBeforeTargetWorldIndicatorScaleToEffectRadius)
            {
                Originator.abilityWorldTargetIndicator.transform.localScale = effectRangeLocalScale;
            }
            else
            {
                Originator.abilityWorldTargetIndicator.transform.localScale = new Vector3(abilityBeforeTargetWorldIndicatorScale, abilityBeforeTargetWorldIndicatorScale, abilityBeforeTargetWorldIndicatorScale);
            }
        }
        else
        {
            ABC_Utilities.PoolObject(Originator.abilityWorldTargetIndicator, 0f);
        }
    }

  /// <summary>
  /// Shows or hides a directional marker attached to the originator and turned toward the point
  /// under the mouse. When disabled, it returns the marker to the pool.
  /// </summary>
  private void ToggleAbilityMouseTargetIndicator(bool Enabled, ABC_IEntity Originator)
    {
        if (Originator.abilityMouseTargetIndicator == null || abilityMouseTargetIndicatorImage.Texture == null)
        {
            return;
        }
        if (Enabled)
        {
            var ray = Originator.Camera.ScreenPointToRay(ABC_InputManager.GetMousePosition());
            var targetPosition = Vector3.zero;

            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                // If the ray hits the originator itself, a point 30 units along the ray is used,
                // so the marker does not aim at the originator's own body. If nothing is hit,
                // targetPosition stays at the world origin.
                if (hit.transform == Originator.transform)
                {
                    targetPosition = ray.GetPoint(30);
                }
                else
                {
                    targetPosition = hit.point;
                }
            }

            var targetRawImageComponent = Originator.abilityMouseTargetIndicator.GetComponentInChildren<RawImage>(true);
            targetRawImageComponent.texture = abilityMouseTargetIndicatorImage.Texture;

            // Unlike the world marker, this one is parented to the originator, so it moves with it
            // and sits 0.1 units above its pivot.
            Originator.abilityMouseTargetIndicator.transform.SetParent(Originator.transform);
            Originator.abilityMouseTargetIndicator.transform.localPosition = new Vector3(0f, 0.1f, 0f);

            Originator.abilityMouseTargetIndicator.SetActive(true);

            // The configured length stretches the marker along its forward axis, and the other two
            // axes are a third of that. For example, a length of 9 gives a scale of (3, 3, 9).
            Originator.abilityMouseTargetIndicator.transform.localScale = new Vector3(
                abilityBeforeTargetMouseTargetIndicatorLength / 3.0f,
                abilityBeforeTargetMouseTargetIndicatorLength / 3.0f,
                abilityBeforeTargetMouseTargetIndicatorLength);

            // The rotation looks from the originator toward the target point, with the
            // quaternion's x and z components zeroed before it is applied.
            var newRotation = Quaternion.LookRotation(targetPosition - Originator.transform.position);
            newRotation.x = 0f;
            newRotation.z = 0f;

            // A Lerp factor of 0 returns the first argument, so the new rotation is applied
            // directly.
            Originator.abilityMouseTargetIndicator.transform.rotation = Quaternion.Lerp(newRotation, Originator.abilityMouseTargetIndicator.transform.rotation, 0.0f);
        }
        else
        {
            ABC_Utilities.PoolObject(Originator.abilityMouseTargetIndicator, 0f);
        }
    }

    /// <summary>
    /// Collects the clip, speed, delay and mask configured for the given state, then asks the
    /// runner to play it. Nothing plays if that state has no clip or there is no runner.
    /// </summary>
    private void StartAnimationRunner(AbilityAnimationState State, ABC_AnimationsRunner AnimationRunner)
    {
        AnimationClip clip = null;
        float clipSpeed = 1;
        float clipDelay = 0;
        AvatarMask avatarMask = null;
        bool force = false;

        switch (State)
        {
            case AbilityAnimationState.Initiate:
                clip = initiatingAnimationRunnerClip.AnimationClip;
                clipSpeed = initiatingAnimationRunnerClipSpeed;
                clipDelay = initiatingAnimationRunnerClipDelay;
                avatarMask = initiatingAnimationRunnerMask.AvatarMask;
                // The initiating clip is forced only when activation is forced and there is no
                // preparation phase. Otherwise forcing would start initiation before preparation
                // had run.
                if (forceActivation && prepareTime == 0)
                {
                    force = true;
                }
                // When the ability is held down with a shortened activation interval, the repeated
                // initiate call leaves the clip running if it is under 90 progress. It restarts
                // only near the end of the clip.
                if (onKeyDown && tempAbilityActivationIntervalAdjustment < 0 && AnimationRunner != null && AnimationRunner.IsAnimationRunning(clip))
                    if (AnimationRunner.GetCurrentAnimationProgress() < 90)
                        return;
                
                break;
            case AbilityAnimationState.Preparation:
                clip = preparingAnimationRunnerClip.AnimationClip;
                clipSpeed = preparingAnimationRunnerClipSpeed;
                clipDelay = preparingAnimationRunnerClipDelay;
                avatarMask = preparingAnimationRunnerMask.AvatarMask;

                // Preparation forcing depends only on forceActivation, unlike initiation, which
                // also needs a zero prepareTime.
                if (forceActivation)
                {
                    force = true;
                }
                break;
            case AbilityAnimationState.ScrollActivate:
                clip = scrollAbilityAnimationRunnerClip.AnimationClip;
                clipSpeed = scrollAbilityAnimationRunnerClipSpeed;
                clipDelay = scrollAbilityAnimationRunnerClipDelay;
                avatarMask = scrollAbilityAnimationRunnerMask.AvatarMask;
                break;
            case AbilityAnimationState.ScrollDeactivate:
                clip = scrollAbilityDeactivateAnimationRunnerClip.AnimationClip;
                clipSpeed = scrollAbilityDeactivateAnimationRunnerClipSpeed;
                clipDelay = scrollAbilityDeactivateAnimationRunnerClipDelay;
                avatarMask = scrollAbilityDeactivateAnimationRunnerMask.AvatarMask;
                break;
            case AbilityAnimationState.Reload:
                clip = reloadAbilityAnimationRunnerClip.AnimationClip;
                clipSpeed = reloadAbilityAnimationRunnerClipSpeed;
                clipDelay = reloadAbilityAnimationRunnerClipDelay;
                avatarMask = reloadAbilityAnimationRunnerMask.AvatarMask;
                break;
        }

        // Both the state's clip and the runner must exist. Scroll, reload and unlisted states may
        // have no clip configured.
        if (clip == null || AnimationRunner == null)
        {
            return;
        }
        AnimationRunner.StartAnimation(clip, clipDelay, clipSpeed, avatarMask, true, true, force);
    }

    /// <summary>
    /// Stops the clip configured for the given state on the runner, optionally after Delay. It
    /// picks the same per-state clip as StartAnimationRunner, so a start and end for one state
    /// refer to the same clip.
    /// </summary>
    private void EndAnimationRunner(AbilityAnimationState State, ABC_AnimationsRunner AnimationRunner, float Delay = 0)
    {
        AnimationClip clip = null;

        switch (State)
        {
            case AbilityAnimationState.Initiate:
                clip = initiatingAnimationRunnerClip.AnimationClip;
                break;
            case AbilityAnimationState.Preparation:
                clip = preparingAnimationRunnerClip.AnimationClip;
                break;
            case AbilityAnimationState.ScrollActivate:
                clip = scrollAbilityAnimationRunnerClip.AnimationClip;
                break;
            case AbilityAnimationState.ScrollDeactivate:
                clip = scrollAbilityDeactivateAnimationRunnerClip.AnimationClip;
                break;
            case AbilityAnimationState.Reload:
                clip = reloadAbilityAnimationRunnerClip.AnimationClip;
                break;
        }
        if (clip == null || AnimationRunner == null)
        {
            return;
        }
        AnimationRunner.EndAnimation(clip, Delay);
    }

    /// <summary>
    /// Sets the Animator parameter configured for the given state to its "on" value. The value is
    /// stored as a string and parsed according to the parameter type.
    /// </summary>
    private void StartAnimation(AbilityAnimationState State, Animator Animator)
    {
        AnimatorParameterType animationParameterType = AnimatorParameterType.Trigger;
        string animationParameter = "";
        string animationOnValue = "";

        switch (State)
        {
            case AbilityAnimationState.Initiate:
                animationParameterType = initiatingAnimatorParameterType;
                animationParameter = initiatingAnimatorParameter;
                animationOnValue = initiatingAnimatorOnValue;
                break;
            case AbilityAnimationState.Preparation:
                animationParameterType = preparingAnimatorParameterType;
                animationParameter = preparingAnimatorParameter;
                animationOnValue = preparingAnimatorOnValue;
                break;
            case AbilityAnimationState.ScrollActivate:
                animationParameterType = scrollAbilityAnimatorParameterType;
                animationParameter = scrollAbilityAnimatorParameter;
                animationOnValue = scrollAbilityAnimatorOnValue;
                break;
            case AbilityAnimationState.ScrollDeactivate:
                animationParameterType = scrollAbilityDeactivateAnimatorParameterType;
                animationParameter = scrollAbilityDeactivateAnimatorParameter;
                animationOnValue = scrollAbilityDeactivateAnimatorOnValue;
                break;
            case AbilityAnimationState.Reload:
                animationParameterType = reloadAbilityAnimatorParameterType;
                animationParameter = reloadAbilityAnimatorParameter;
                animationOnValue = reloadAbilityAnimatorOnValue;
                break;
        }

        // An empty parameter name means no Animator animation is configured for this state, so
        // nothing is set.
        if (animationParameter == "" || Animator == null)
        {
            return;
        }

        switch (animationParameterType)
        {
            default:
                return;
            case AnimatorParameterType.Float:
                // The on-value string must parse as the parameter's type, for example "1.5" for
                // Float or "2" for integer, or the parse call throws.
                Animator.SetFloat(animationParameter, float.Parse(animationOnValue));
                return;
            case AnimatorParameterType.integer:
                Animator.SetInteger(animationParameter, int.Parse(animationOnValue));
                return;
            case AnimatorParameterType.Bool:
                // Bool parameters expect the strings True or False. Any other value is logged
                // before parsing.
                if (animationOnValue != "True" && animationOnValue != "False")
                {
                    Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                }
                Animator.SetBool(animationParameter, bool.Parse(animationOnValue));
                return;
            case AnimatorParameterType.Trigger:
                // Triggers carry no value, so the on-value string is not read.
                Animator.SetTrigger(animationParameter);
                return;
        }
    }

    /// <summary>
    /// Resets the state's Animator parameter to its "off" value. It mirrors StartAnimation, but
    /// also skips Animators whose object is inactive in the hierarchy.
    /// </summary>
    private void EndAnimation(AbilityAnimationState State, Animator Animator)
    {
        // The default here is Bool rather than Trigger, but it is replaced whenever State matches
        // one of the cases.
        AnimatorParameterType animationParameterType = AnimatorParameterType.Bool;
        string animationParameter = "";
        string animationOffValue = "";

        switch (State)
        {
            case AbilityAnimationState.Initiate:
                animationParameterType = initiatingAnimatorParameterType;
                animationParameter = initiatingAnimatorParameter;
                animationOffValue = initiatingAnimatorOffValue;
                break;
            case AbilityAnimationState.Preparation:
                animationParameterType = preparingAnimatorParameterType;
                animationParameter = preparingAnimatorParameter;
                animationOffValue = preparingAnimatorOffValue;
                break;
            case AbilityAnimationState.ScrollActivate:
                animationParameterType = scrollAbilityAnimatorParameterType;
                animationParameter = scrollAbilityAnimatorParameter;
                animationOffValue = scrollAbilityAnimatorOffValue;
                break;
            case AbilityAnimationState.ScrollDeactivate:
                animationParameterType = scrollAbilityDeactivateAnimatorParameterType;
                animationParameter = scrollAbilityDeactivateAnimatorParameter;
                animationOffValue = scrollAbilityDeactivateAnimatorOffValue;
                break;
            case AbilityAnimationState.Reload:
                animationParameterType = reloadAbilityAnimatorParameterType;
                animationParameter = reloadAbilityAnimatorParameter;
                animationOffValue = reloadAbilityAnimatorOffValue;
                break;
        }

        // The hierarchy check lets an ability end its animation after the entity or weapon has
        // been disabled without touching that inactive Animator.
        if (animationParameter == "" || Animator == null || !Animator.gameObject.activeInHierarchy)
        {
            return;
        }

        switch (animationParameterType)
        {
            default:
                return;
            case AnimatorParameterType.Float:
                Animator.SetFloat(animationParameter, float.Parse(animationOffValue));
                return;
            case AnimatorParameterType.integer:
                Animator.SetInteger(animationParameter, int.Parse(animationOffValue));
                return;
            case AnimatorParameterType.Bool:
                if (animationOffValue != "True" && animationOffValue != "False")
                {
                    Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                }
                Animator.SetBool(animationParameter, bool.Parse(animationOffValue));
                return;
            // A trigger is consumed by the Animator itself, so there is no off value to restore.
            case AnimatorParameterType.Trigger:
                return;
        }
    }

    /// <summary>
    /// Reads one of the ability's configured inputs for the given player. Press mode is true only
    /// on the frame the key or button goes down, and Hold mode is true every frame it is held. The
    /// input type chooses between a KeyCode and a named button.
    /// </summary>
    private bool ButtonPressed(AbilityButtonPressState State, AbillityButtonPressType PressType = AbillityButtonPressType.Press, TiltFive.PlayerIndex playerNumber = TiltFive.PlayerIndex.One)
    {
        var buttonInputType = InputType.Button;
        var inputKey = KeyCode.None;
        var inputButton = "";



        // Each state has its own input type, key and button fields. An unmatched state keeps
        // Button with an empty name.
        switch (State)
        {
            case AbilityButtonPressState.AbilityTrigger:
                buttonInputType = keyInputType;
                inputKey = key;
                inputButton = keyButton;
                break;
            case AbilityButtonPressState.AdditionalAbilityTrigger:
                buttonInputType = additionalKeyInputType;
                inputKey = additionalKey;
                inputButton = additionalKeyButton;
                break;
            case AbilityButtonPressState.ColliderDelayTrigger:
                buttonInputType = colliderDelayInputType;
                inputKey = colliderDelayKey;
                inputButton = colliderDelayButton;
                break;
            case AbilityButtonPressState.WaitBeforeInitiating:
                buttonInputType = waitBeforeInitiatingInputType;
                inputKey = waitBeforeInitiatingKey;
                inputButton = waitBeforeInitiatingButton;
                break;
            case AbilityButtonPressState.ScrollQuickKey:
                buttonInputType = scrollQuickInputType;
                inputKey = scrollQuickKey;
                inputButton = scrollQuickButton;
                break;
            case AbilityButtonPressState.CollisionEnabledAfterTrigger:
                buttonInputType = enableCollisionAfterKeyInputType;
                inputKey = enableCollisionAfterKey;
                inputButton = enableCollisionAfterKeyButton;
                break;
        }

        // Key and Button are checked independently, so only the branch matching the configured
        // input type can return true.
        if (PressType == AbillityButtonPressType.Press)
        {
            if (buttonInputType == InputType.Key)
            {
                if (ABC_InputManager.GetKeyDown(inputKey, playerNumber))
                {
                    return true;
                }
            }

            if (buttonInputType == InputType.Button)
            {
                if (ABC_InputManager.GetButtonDown(inputButton, playerNumber))
                {
                    return true;
                }
            }
        }
        else if (PressType == AbillityButtonPressType.Hold)
        {
            if (buttonInputType == InputType.Key)
            {
                if (ABC_InputManager.GetKey(inputKey, playerNumber))
                {
                    return true;
                }
            }

            if (buttonInputType == InputType.Button)
            {
                if (ABC_InputManager.GetButton(inputButton, playerNumber))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Decides whether a non-scroll ability fires this frame, using autoCast, the originator's
    /// permission, and the configured input or key combo.
    /// </summary>
    private bool Triggered(ABC_IEntity Originator)
    {
        // autoCast is a one-shot request: it fires once and is cleared, so the next frame falls
        // back to normal input.
        if (autoCast)
        {
            autoCast = false;
            return true;
        }

        // Scroll abilities are activated through ScrollAbilityTriggered instead, so they never
        // fire from this path except through autoCast.
        if (scrollAbility)
        {
            return false;
        }

        if (!Originator.CanActivateAbilitiesFromTriggers())
        {
            return false;
        }

        switch (triggerType)
        {
            case TriggerType.Input:


                // The additional key is a gate that must be satisfied in its own mode before the
                // main key counts. If either enabled mode is not met, the ability does not fire,
                // even if the main key is pressed.
                if (requireAdditionalKeyInput)
                {
                    if ((additionalOnKeyPress && !ButtonPressed(AbilityButtonPressState.AdditionalAbilityTrigger, AbillityButtonPressType.Press, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)) ||
                        (additionalOnKeyDown && !ButtonPressed(AbilityButtonPressState.AdditionalAbilityTrigger, AbillityButtonPressType.Hold, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)))
                    {
                        return false;
                    }
                }

                // onKeyPress fires on the frame of the press, while onKeyDown fires on every frame
                // the key is held, so a held key can trigger repeatedly.
                if ((onKeyPress && ButtonPressed(AbilityButtonPressState.AbilityTrigger, AbillityButtonPressType.Press, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)) ||
                    (onKeyDown && ButtonPressed(AbilityButtonPressState.AbilityTrigger, AbillityButtonPressType.Hold, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber)))
                {
                    return true;
                }

                return false;
            case TriggerType.InputCombo:
                // An empty combo never matches, which stops a combo ability with no keys set from
                // firing on an empty history.
                if (keyInputCombo.Count == 0)
                {
                    return false;
                }

                // The recorded history must equal the combo exactly, in order and length. A combo
                // of [A, B] matches a history of [A, B] but not [X, A, B].
                if (keyInputCombo.SequenceEqual(Originator.GetRecordedKeyInputHistory().ToList()))
                {
                    return true;
                }

                return false;

        }

        return false;
    }

    /// <summary>
    /// Scroll-ability counterpart of Triggered. It fires only when this ability is the originator's
    /// current scroll ability, passing true for press mode and false for hold mode to the
    /// originator's scroll button check.
    /// </summary>
    private bool ScrollAbilityTriggered(ABC_IEntity Originator)
    {
        // autoCast is checked and cleared before the scroll checks, so an auto-cast fires even
        // when this is not the current scroll ability.
        if (autoCast)
        {
            autoCast = false;
            return true;
        }

        if (!scrollAbility || !IsCurrentScrollAbilityFor(Originator))
        {
            return false;
        }

        if ((onKeyPress && Originator.CurrentScrollAbilityActivationButtonPressed(true)) ||
            (onKeyDown && Originator.CurrentScrollAbilityActivationButtonPressed(false)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reports whether activation is forced. When the interrupt option is set, it cancels whatever
    /// the originator is currently activating, as a side effect of the check.
    /// </summary>
    private bool ActivationForced(ABC_IEntity Originator)
    {
        if (forceActivation)
        {
            if (forceActivationInterruptCurrentActivation)
            {
                Originator.InterruptAbilityActivation();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks the ability as toggled and remembers the spawned object, which ToggleOff later
    /// destroys. Unless casting is allowed while toggled, it also blocks the originator's other
    /// activations until ToggleOff releases them.
    /// </summary>
    private void ToggleOn(ABC_IEntity Originator, GameObject AbilityObj)
    {
        toggled = true;
        toggledAbilityObj = AbilityObj;

        if (!canCastWhenToggled)
        {
            Originator.ToggledAbilityRestrictsAbilityActivation(true);
        }

        if (Originator.LogInformationAbout(LoggingType.AbilityActivation))
        {
            Originator.AddToAbilityLog(name + " toggled on");
        }
    }

    /// <summary>
    /// Decides whether an active toggle should end this frame, from autoCast, a cancel, the scroll
    /// activation button or the main key.
    /// </summary>
    private bool ToggleOffTriggered(ABC_IEntity Originator)
    {
        // When a crosshair override is required and is not active, nothing can end the toggle, and
        // autoCast is left unconsumed.
        if (requireCrossHairOverride)
        {
            if (!Originator.crosshairOverrideActive)
            {
                return false;
            }
        }

        if (autoCast)
        {
            autoCast = false;
            return true;
        }

        if (Originator.CancelTriggered())
        {
            return true;
        }

        // For a current scroll ability, Hold mode ends when the scroll button is released, and
        // OnOff mode ends on a fresh press of it.
        if (IsCurrentScrollAbilityFor(Originator))
        {
            if ((abilityToggle == AbilityToggle.Hold && !Originator.CurrentScrollAbilityActivationButtonPressed(false)) || (abilityToggle == AbilityToggle.OnOff && Originator.CurrentScrollAbilityActivationButtonPressed(true)))
            {
                return true;
            }
        }

        // By operator precedence, the OnOff half does not check scrollAbility. The main key is
        // read for the originator's own player.
        if (!scrollAbility && abilityToggle == AbilityToggle.Hold && !ButtonPressed(AbilityButtonPressState.AbilityTrigger, AbillityButtonPressType.Hold, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber) ||
                abilityToggle == AbilityToggle.OnOff && ButtonPressed(AbilityButtonPressState.AbilityTrigger, AbillityButtonPressType.Press, Originator.GetABCControllerObject().GetComponent<ABC_Controller>().playerNumber))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ends the toggle when it is active and its off-trigger fires, or when a scroll ability stops
    /// being current and casting is not allowed while toggled, or always when forced. It returns
    /// whether the toggle was ended.
    /// </summary>
    private bool ToggleOff(ABC_IEntity Originator, bool ForceToggleOff = false)
    {
        // ToggleOffTriggered runs only if isToggled is true, so autoCast is not consumed while
        // nothing is toggled. ForceToggleOff skips every check.
        if ((isToggled() && (ToggleOffTriggered(Originator) || (scrollAbility && !IsCurrentScrollAbilityFor(Originator) && !canCastWhenToggled))) || ForceToggleOff)
        {
            toggled = false;
            if (toggledAbilityObj != null && toggledAbilityObj.activeInHierarchy)
            {
                // The object is destroyed only while active, because an inactive object has
                // already been returned or removed.
                DestroyAbility(toggledAbilityObj);
            }
            toggledAbilityObj = null;
            if (Originator.LogInformationAbout(LoggingType.AbilityActivation))
            {
                Originator.AddToAbilityLog(name + " toggled off");
            }
            
            // Initiation animation
            if (!canCastWhenToggled && repeatInitiatingAnimationWhilstToggled)
            {
                // First handle any animation/graphic or activation changes
                // Animation Runners
                if (initiatingAnimationRunnerOnEntity)
                {
                    EndAnimationRunner(AbilityAnimationState.Initiate, Originator.animationRunner);
                }
                if (initiatingAnimationRunnerOnScrollGraphic)
                {
                    EndAnimationRunner(AbilityAnimationState.Initiate, GetCurrentScrollAbilityAnimationRunner(Originator));
                }
                if (initiatingAnimationRunnerOnWeapon)
                {
                    Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach(ar =>
                    {
                        EndAnimationRunner(AbilityAnimationState.Initiate, ar);
                    });
                }

                // Animators
                if (initiatingAnimateOnEntity)
                {
                    EndAnimation(AbilityAnimationState.Initiate, Originator.animator);
                }
                if (initiatingAnimateOnScrollGraphic)
                {
                    EndAnimation(AbilityAnimationState.Initiate, GetCurrentScrollAbilityAnimator(Originator));
                }
                if (initiatingAnimateOnWeapon)
                {
                    Originator.GetCurrentEquippedWeaponAnimators().ForEach(a =>
                    {
                        EndAnimation(AbilityAnimationState.Initiate, a);
                    });
                }

                // Then restore movement
                if (stopMovementOnInitiate)
                {
                    // Movement restoration runs as a coroutine on the shared surrogate
                    // MonoBehaviour, because this class starts coroutines through it.
                    ABC_Utilities.mbSurrogate.StartCoroutine(ToggleOriginatorsMovement(Originator, true, stopMovementOnInitiateFreezePosition, stopMovementOnInitiateDisableComponents));
                }
                if (stopMovementOnInitiateRaiseEvent)
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(RaiseOriginatorsToggleMovementEvent(Originator, true));
                }
            }
            
            // The activation restriction is released whenever a toggle ends, including when
            // ToggleOn never set it because casting was allowed.
            Originator.ToggledAbilityRestrictsAbilityActivation(false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for a scroll ability that is the originator's currently selected scroll ability.
    /// </summary>
    private bool IsCurrentScrollAbilityFor(ABC_IEntity Originator)
    {
        if (!scrollAbility)
        {
            return false;
        }
        if (Originator.currentScrollAbility == this)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The toggle counts as active only while its object still exists and is active. If the object
    /// was deactivated elsewhere, the ability reads as not toggled even though toggled is still
    /// true.
    /// </summary>
    private bool isToggled()
    {
        if (toggled && toggledAbilityObj != null && toggledAbilityObj.activeInHierarchy)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Blocks activation while the originator is hit-restricted, unless this ability is allowed to
    /// be cast during hit prevention.
    /// </summary>
    private bool RestrictedByHit(ABC_IEntity Originator)
    {
        if (!castableDuringHitPrevention)
        {
            if (Originator.abilityActivationHitRestricted)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks that the targets and starting position the ability needs are available. It logs the
    /// reason and returns false on the first missing one, and may adjust travelType along the way.
    /// </summary>
    private bool TargetExists(ABC_IEntity Originator)
    {
        // Undoes a fallback made on an earlier call. travelType goes back to the type stored in
        // noTargetStillTravelActivated, so each activation re-evaluates from the configured travel
        // type.
        if (noTargetStillTravel)
        {
            if (noTargetStillTravelActivated != NoTargetStillTravelPreviousType.None)
            {
                travelType = (TravelType)System.Enum.Parse(typeof(TravelType), noTargetStillTravelActivated.ToString());
                noTargetStillTravelActivated = NoTargetStillTravelPreviousType.None;
            }
        }

        if (Originator.target == null)
        {
            if (!auxiliarySoftTarget || (auxiliarySoftTarget && Originator.softTarget == null))
            {
                if (travelType == TravelType.SelectedTarget && noTargetStillTravel && !abilityBeforeTarget)
                {
                    // The enum value is converted by name, so the two enums must share member
                    // names. For example, SelectedTarget is saved, travel switches to Forward, and
                    // SelectedTarget is restored on the next call.
                    noTargetStillTravelActivated = (NoTargetStillTravelPreviousType)System.Enum.Parse(typeof(NoTargetStillTravelPreviousType), travelType.ToString());
                    travelType = TravelType.Forward;
                    Originator.AddToDiagnosticLog("Casting " + name + " with forward projection as no target has been selected");
                }
            }
        }

        // Ray casts support only the listed travel types. Any other type is changed to Forward,
        // and unlike the no-target fallback this change is not restored.
        if (abilityType == AbilityType.RayCast &&
            (travelType != TravelType.Self &&
            travelType != TravelType.SelectedTarget &&
            travelType != TravelType.NearestTag &&
            travelType != TravelType.Crosshair &&
            travelType != TravelType.Forward &&
            travelType != TravelType.MouseForward &&
            travelType != TravelType.MouseTarget &&
            travelType != TravelType.Mouse2D))
        {
            travelType = TravelType.Forward;
        }

        if (startingPosition == StartingPosition.OnObject)
        {
            if (startingPositionOnObject.GameObject == null)
            {
                Originator.AddToDiagnosticLog("Can't spawn " + name + " OnObject as it doesn't exist");
                if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                {
                    Originator.AddToAbilityLog("Can't spawn OnObject as it doesn't exist");
                }
                return false;
            }
        }

        if (travelType == TravelType.NearestTag && !noTargetStillTravel)
        {
            GameObject excluded = null;
            if (travelNearestTagIgnoreOriginator)
            {
             excluded = Originator.gameObject;
            }
            // The nearest-tag search starts from the ability's starting position and can exclude
            // the originator, so an entity tagged like its targets does not count as one.
            if (GetObjectWithNearestTag(GetStartingPosition(Originator), travelNearestTagRange, ABC_Utilities.ConvertTags(Originator, travelNearestTagList), excluded) == null)
            {
                Originator.AddToDiagnosticLog("No tagged targets are in range to activate " + name);
                if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                {
                    Originator.AddToAbilityLog("No tagged targets are in range to activate " + name);
                }
                return false;
            }
        }

        // By operator precedence this fails when a tag start has an empty tag, when OnTag finds no
        // object with the tag in the scene, or when OnSelfTag finds no tagged object within the
        // originator.
        if ((startingPosition == StartingPosition.OnTag || startingPosition == StartingPosition.OnSelfTag) &&
            startingPositionOnTag == string.Empty ||
            (startingPosition == StartingPosition.OnTag && GameObject.FindGameObjectWithTag(startingPositionOnTag) == null ||
            startingPosition == StartingPosition.OnSelfTag && ABC_Utilities.TraverseObjectForTag(Originator, startingPositionOnTag, true, true) == null))
        {
            Originator.AddToDiagnosticLog("Can't spawn " + name + " OnTag as it doesn't exist");
            if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
            {
                Originator.AddToAbilityLog("Can't spawn OnTag as it doesn't exist");
            }
            return false;
        }

        if (startingPosition == StartingPosition.OnWorld && Originator.worldTargetObj == null && !abilityBeforeTarget)
        {
            // Selected-target, self and mouse travel need no world target.
            if (travelType != TravelType.SelectedTarget && travelType != TravelType.Self && travelType != TravelType.MouseTarget && travelType != TravelType.Mouse2D)
            {
                Originator.AddToDiagnosticLog("Need to pick a world location to activate " + name);
                if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                {
                    Originator.AddToAbilityLog("Need to pick a world location to start this ability");
                }
                return false;
            }
        }

        if (travelType == TravelType.ToWorld && Originator.worldTargetObj == null && !abilityBeforeTarget)
        {
            Originator.AddToDiagnosticLog("Need to pick a world location to activate " + name);
            if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
            {
                Originator.AddToAbilityLog("Need to pick a world location to start this ability");
            }
            return false;
        }

        // A target start with no hard target can still pass through a soft target. Either
        // selected-target travel with the auxiliary soft target enabled, or the starting-position
        // soft-target option, is enough.
        if (startingPosition == StartingPosition.Target && Originator.target == null && !abilityBeforeTarget)
        {
            if (travelType != TravelType.SelectedTarget || !(auxiliarySoftTarget && Originator.softTarget != null))
            {
                if (!(Originator.softTarget != null && startingPositionAuxiliarySoftTarget && startingPosition == StartingPosition.Target))
                {
                    Originator.AddToDiagnosticLog("Unable to active " + name + " a target needs selecting first");
                    if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                    {
                        Originator.AddToAbilityLog("Need to select a target first");
                    }
                    return false;
                }
            }
        }

        // Repeats the selected-target requirement for travel. It is reached only if the earlier
        // fallback did not switch travelType to Forward.
        if (travelType == TravelType.SelectedTarget && Originator.target == null && !abilityBeforeTarget)
        {
            if (!auxiliarySoftTarget || (auxiliarySoftTarget && Originator.softTarget == null))
            {
                Originator.AddToDiagnosticLog("Unable to active " + name + " a target needs selecting first");
                if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                {
                    Originator.AddToAbilityLog("Need to select a target first");
                }
                return false;
            }
        }

        // Melee needs a target unless no-target travel is enabled, and a soft target is accepted
        // only when auxiliarySoftTarget is on.
        if (abilityType == AbilityType.Melee)
        {
            if (!noTargetStillTravel && Originator.target == null)
            {
                if (!auxiliarySoftTarget || (auxiliarySoftTarget && Originator.softTarget == null))
                {
                    Originator.AddToDiagnosticLog("Unable to active " + name + " a target needs selecting first");
                    if (Originator.LogInformationAbout(LoggingType.AbilityActivationError))
                    {
                        Originator.AddToAbilityLog("Need to select a target first");
                    }
                    return false;
                }
            }
        }

        // When targets are picked before activation, these checks are deferred. Otherwise targets
        // are set first, then range and facing are checked, because both use the targets just set.
        if (!abilityBeforeTarget)
        {
            if (travelType == TravelType.SelectedTarget || travelType == TravelType.ToWorld || travelType == TravelType.Self || abilityType == AbilityType.Melee)
            {
                if (!SetAbilityTargets(Originator))
                {
                    return false;
                }
                if (!OriginatorInRangeOfTarget(Originator))
                {
                    return false;
                }
                if (!OriginatorFacingTarget(Originator))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the originator's height above ground against the ability's land or air requirement.
    /// Unmatched settings always pass.
    /// </summary>
    private bool CorrectElevation(ABC_IEntity Originator)
    {
        switch (LandOrAir)
        {
            default:
                return true;
            case AbilityLandOrAir.LandOrAir:
                return true;
            case AbilityLandOrAir.Air:
                // Air abilities need at least airAbilityDistanceFromGround of clearance. Land
                // abilities allow up to 1.0, so a small gap above uneven ground still counts as
                // grounded.
                return ABC_Utilities.EntityDistanceFromGround(Originator.transform) >= airAbilityDistanceFromGround;
            case AbilityLandOrAir.Land:
                return ABC_Utilities.EntityDistanceFromGround(Originator.transform) <= 1.0f;
        }
    }
    /// <summary>
    /// Clears the combo lock, lock time and lock-hit flag on every combo ability the originator
    /// has, this one included, unless this ability is set never to reset other combos and no bypass
    /// is given.
    /// </summary>
    private void ResetAllComboLocks(ABC_IEntity Originator, bool BypassResetRestriction = false)
    {
        if (neverResetOtherCombos && !BypassResetRestriction)
        {
            return;
        }

        // The list is copied with ToList before the loop, so the loop walks a snapshot of the
        // originator's combo abilities.
        List<ABC_Ability> comboAbilities = Originator.CurrentAbilities.Where(item => item.abilityCombo == true).ToList();
        foreach (ABC_Ability ability in comboAbilities)
        {
            ability.comboLocked = false;
            ability.comboLockedTime = 0;
            ability.comboLockHit = false;
        }
    }
}
