using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TiltFive;
using TMPro;




public partial class ABC_Controller : MonoBehaviour {
    /// <summary>
    /// Handler signatures for ability and targeting events; each passes the ability name and/or ID,
    /// a flag, or the target object.
    /// </summary>
    public delegate void OnAbilityActivation(string AbilityName, int AbilityID);

    public delegate void OnAbilityActivationCompleted(string AbilityName, int AbilityID);

    public delegate void OnAbilityBeforeTarget(int AbilityID, bool Enabled);

    public delegate void OnScrollAbilitySetAndUnset(int AbilityID, string AbilityName, bool Set);

    public delegate void OnSoftTargetSet(GameObject SoftTargetObj);

    public delegate void OnTargetSet(GameObject TargetObj);


    //Ability group which clusters abilities together
    public partial class AbilityGroup
    {
        /// <summary>
        /// Single-value enums whose member serves as the key when looking up this group's
        /// animation, input button and graphic.
        /// </summary>
        private enum AbilityGroupAnimationState { AbilityGroupEnable }
        public enum AbilityGroupButtonPressState { AbilityGroupEnable }
        public enum AbilityGroupGraphicType { AbilityGroupEnable }

        /// <summary>
        /// Disables all the abilities and weapons under this group.
        /// </summary>
        /// <param name="Originator"></param>
        /// <returns></returns>
        public IEnumerator DisableAllAbilitiesAndWeapons(ABC_IEntity Originator, float delay = 0)
        {
            if (delay > 0) yield return new WaitForSeconds(delay);
            // The group is marked disabled before anything else, so the groups started below will
            // not see it as enabled.
            groupEnabled = false;
            groupEnableTime = 0;

            foreach (ABC_Ability ab in GetOriginatorsAbilitiesAssignedToMyGroup(Originator))
            {
                ab.Disable(Originator);
            }
            foreach (Weapon w in GetOriginatorsWeaponsAssignedToMyGroup(Originator))
            {
                w.Disable(Originator);
            }

            //Return the pooled object which provides the ability group enabled visual effect on the entity.
            if (useAbilityGroupEnableAesthetics)
            {
                // Only a zero duration returns the graphic and ends the animation here; a non-zero
                // duration leaves both in place.
                if (abilityGroupEnableAestheticDuration == 0) ABC_Utilities.PoolObject(activeEnableAbilitiesGraphic, 0);
                if (abilityGroupEnableAnimatorDuration == 0) { EndAnimation(AbilityGroupAnimationState.AbilityGroupEnable, Originator.animator); }
            }

            //Enable a new group when this group is disabled
            if (enableNewGroupOnDisable)
            {
                // Groups that are already enabled are skipped, so a listed group is never enabled
                // twice.
                IEnumerable<AbilityGroup> mySourceGroups = Originator.AllAbilityGroups.Where(item => enableGroupOnDisableIDs.Contains(item.groupID) && !item.groupEnabled);
                foreach (AbilityGroup ag in mySourceGroups)
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(ag.EnableAllAbilitiesAndWeapons(Originator));
                }
            }

            //Equip weapon when group is disabled
            if (equipWeaponOnDisable && equipWeaponOnDisableID > -1)
            {
                Originator.SetupWeaponsAndScrollAbilities(equipWeaponOnDisableID, equipWeaponOnDisableQuickToggle);
            }
            else
            {
                Originator.SetupWeaponsAndScrollAbilities(-1, true);
            }
        }

        /// <summary>
        /// The toggle, button-input and points checks run independently. Input and points can both
        /// start the enable coroutine in the same call.
        /// </summary>
        public void GroupHandler(ABC_IEntity Originator, PlayerIndex playerNumber = PlayerIndex.One)
        {
            UpdateAbilityGroupGUI();

            //check input if group is togglable
            if (toggleGroup)
            {
                ToggleOnOff(Originator);
            }

            //check input if abilities under this group should be unlocked
            if (enableGroupedAbilitiesOnInput && ButtonPressed(AbilityGroupButtonPressState.AbilityGroupEnable, playerNumber))
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(EnableAllAbilitiesAndWeapons(Originator, false));
            }

            //check points to see if groups can be enabled
            if (enableGroupViaPoints && enableGroupPointsLimitReached)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(EnableAllAbilitiesAndWeapons(Originator, false));
            }
        }
    }

    /// <summary>
    /// Keys for the controller's animations, input states and graphics.
    /// </summary>
    private enum ControllerAnimationState { CrossHairOverride, AINavWander, AINavMoveToDestination, AINavRotateAroundLeft, AINavRotateAroundRight, AINavMoveBack, AINavMoveForward }
    private enum ControllerButtonPressType { Press, Hold }
    private enum ControllerButtonPressState
    {
        TargetClick,
        Cancel,
        IdleToggle,
        NextTarget,
        PreviousTarget,
        ConfirmSoftTarget,
        AutoTarget,
        ActivateCurrentScrollAbility,
        NextScrollAbility,
        PreviousScrollAbility,
        ShowCrossHair,
        ScrollAbilityReload,
        NextWeapon,
        PreviousWeapon,
        DropCurrentWeapon,
        WeaponReload,
        WeaponBlock,
        WeaponParry
    }
    private enum ControllerGraphicType { CrossHairOverride }
    public enum AutoTargetType { Auto, Hold, Press }
    public enum WeaponState { Equip, UnEquip, Drop, Reload, Block, UnBlock, BlockReaction, AttackReflected, Parry, CrossHairOverride }
    public enum AIRuleTarget { Original, Self, Nearest, TargetOfNearest }


    [System.Serializable]
    public class AIRule
    {
        /// <summary>
        /// What the rule does once all of its conditions pass.
        /// </summary>
        public enum AIAction { ActivateAbility, ActivateAbilityGroup, ActivateBlocking, EquipWeapon }
        //Name of the AI Rule
        [Tooltip("Name of the Rule ")]
        public string RuleName;
        //Is the rule enabled 
        [Tooltip("Is the rule enabled ")] public bool AIActive = true;
        //Track the duration of when a rule is activated
        [Tooltip("Will track when the AI Rule was last activated")]
        public float AIRuleLastActivationTime;
        //Action to perform when the rule is met
        public AIAction selectedAIAction;
        //Selected ability to activate from dropdown list
        public int AIAbilityListChoice;
        //The ID of the ability which will activate
        [Tooltip("ID of the ability which will activate")]
        public int AIAbilityID = -1;
        //Shortened list of activated ability groups to activate from dropdown list
        public int AIActivateGroupListChoice;
        //List of ability group (IDs) that will activate
        [Tooltip("List of ability group (IDs) that will activate")]
        public List<int> AIActivateAbilityGroupIDs = new List<int>();
        //Selected weapon to equip from dropdown list
        public int AIWeaponListChoice;
        //The ID of the weapon to equip if the rule meets all the conditions
        [Tooltip("The ID of the weapon to equip if the rule meets all the conditions")]
        public int AIWeaponID = -1;
        //The duration of blocking
        [Tooltip("The minimum duration of AI Blocking")]
        [Range(0f, 100f)]
        public float AIBlockDurationMin = 10f;

        /// <summary>
        /// Blocking lasts between the minimum and maximum duration.
        /// </summary>
        [Tooltip("The maximum duration of AI Blocking")]
        [Range(0f, 100f)]
        public float AIBlockDurationMax = 20f;
        //If true then the AI rule will enforce it's own cooldown after use between a random min and max value
        [Tooltip("If true then the AI rule will enforce it's own cooldown after use between a random min and max value")]
        public bool AIEnableRuleCooldown;
        //The minimum cooldown which will be triggered after the rule is used
        [Tooltip("The minimum cooldown which will be triggered after the rule is used")]
        [Range(0f, 600f)]
        public float AIRuleCooldownMinValue = 30f;
        //The maximum cooldown which will be triggered after the rule is used
        [Tooltip("The maximum cooldown which will be triggered after the rule is used")]
        [Range(0f, 600f)]
        public float AIRuleCooldownMaxValue = 90f;
        //The current cooldown triggered after the rule was used
        [Tooltip("The maximum cooldown which will be triggered after the rule is used")]
        public float AIRuleCurrentCooldown;
        //Dice roll to trigger the AI
        [Range(0f, 100f)]
        public float probabilityMinValue;
        /// <summary>
        /// The dice roll passes only when it lands inside probabilityMinValue to
        /// probabilityMaxValue.
        /// </summary>
        [Range(0f, 100f)]
        public float probabilityMaxValue = 100;




        //Targets and tags the potential target must match
        public List<GameObject> AITargets;
        /// <summary>
        /// An empty AITags or AITargets list applies no restriction on the target.
        /// </summary>
        public List<string> AITags;
        [Tooltip("If condition is met what target should the ability be used on?")]
        public AIRuleTarget AIAbilityTarget;
        public List<GameObject> AINearestTargets;
        public List<string> AINearestTags;
        //range to check conditions against objects
        [Tooltip("range to check conditions against objects")]
        public float AIRangeMin;
        [Tooltip("range to check conditions against objects")]
        public float AIRangeMax = 30;

        //Will ignore all conditions and always activate the rule
        [Tooltip("If true then ability will always activate ignoring all conditions setup")]
        public bool castWithoutConditions;

        [Tooltip("If true then ability will activate without checking for nearby potential targets (Dice Roll is still performed)")]
        public bool activateWithoutTarget;

        [Tooltip("If true then the ability will activate even if there is no open targeting slots on the entity due to the targeter limit already being reached")]
        public bool bypassTargetLimitations;

        //Does the entity Ignore caster in these conditions
        [Tooltip("Does the entity Ignore caster in these conditions")]
        public bool ignoreCaster = true;

        //If conditions are met should the active target change?
        [Tooltip("If conditions are met should the active target change?")]
        public bool updateTarget;

        //List of state effects which need to be present on the target in order for the ability to activate
        public List<string> stateEffectConditions;

        //List of state effects which need to be absent on the target in order for the ability to activate
        public List<string> stateEffectAbsentConditions;

        //Setup conditions activation
        public bool AIHP = false;
        [Range(0f, 100f)]
        public float AIHealthGreaterThan = 0f;
        [Range(0f, 100f)]
        public float AIHealthLessThan = 100f;

        public bool AIMP = false;
        [Range(0f, 100f)]
        public float AIManaGreaterThan = 0f;
        [Range(0f, 100f)]
        public float AIManaLessThan = 100f;

        /// <summary>
        /// When enabled, the rule fails if more than AIAreaActivationLimitMax tagged entities near
        /// the target are activating abilities.
        /// </summary>
        public bool AIAreaActivationLimit = false;
        public float AIAreaActivationLimitRange = 20f;
        public int AIAreaActivationLimitMax = 2;
        public List<string> AIAreaActivationLimitTags;

        public bool AIFacingTarget;

        //Check if less than a set amount of (tagged) objects around the target are using abilities ability
        private int NumberOfSurroundingTagsActivating(Vector3 SurroundingPosition, float Range, ABC_IEntity Originator)
        {
            var allEntities = ABC_Utilities.GetAllABCEntitiesInRange(SurroundingPosition, Range).ToList();
            int numberActivatingAbilities = 0;
            // Inactive objects are never counted, and neither are entities without a controller.
            foreach (ABC_IEntity ent in allEntities.Where(a => a.gameObject.activeInHierarchy && ABC_Utilities.ObjectHasTag(a.gameObject, ABC_Utilities.ConvertTags(Originator, AIAreaActivationLimitTags))))
            {
                if (ent.HasABCController() && ent.activatingAbility) numberActivatingAbilities++;
            }
            return numberActivatingAbilities;
        }

        //Check if the active target is facing the ABC_IEntity
        bool FacingTargetCheck(GameObject Target, ABC_IEntity Originator)
        {
            // Compares the originator's forward with the direction to the target. A dot of 0.3 or
            // more means the target lies within about 72.5 degrees either side of forward.
            if (Vector3.Dot((Target.transform.position - Originator.transform.position).normalized, Originator.transform.forward) >= 0.3)
                return true;
            else
                return false;
        }

        bool DiceRollValid()
        {
            // Example: min 0 and max 25 pass a roll of 0 to 25, about a one-in-four chance.
            float rand = UnityEngine.Random.Range(0f, 100f);
            if (rand < probabilityMinValue || rand > probabilityMaxValue)
                return false;
            else
                return true;
        }

        public bool CorrectTargetConditions(GameObject Target, ABC_IEntity Originator)
        {
            ABC_IEntity potentialTarget = ABC_Utilities.GetStaticABCEntity(Target);
            float distance = Vector3.Distance(potentialTarget.transform.position, Originator.transform.position);
            //default condition
            if (ignoreCaster && Target.gameObject == Originator.gameObject) return false;
            // Both range bounds are inclusive.
            if (distance < AIRangeMin || distance > AIRangeMax || !Target.gameObject.activeInHierarchy) return false;

            // The dice roll comes before castWithoutConditions, so even an unconditional rule is
            // still subject to its probability.
            if (!DiceRollValid()) return false;

            if (castWithoutConditions) return true;

            //Potential target must have a state manager in order to validate conditions
            if(!potentialTarget.HasABCStateManager())
            {
                return false;
            }

            //check conditions
            if (AITags.Count > 0 && !ABC_Utilities.ObjectHasTag(Target.gameObject, ABC_Utilities.ConvertTags(Originator, AITags))) return false;
            if (AITargets.Count > 0 && !AITargets.Contains(Target.gameObject)) return false;
            if (AIFacingTarget && !FacingTargetCheck(Target, Originator)) return false;

            if (AIHP)
            {
                // Health as a percentage, with both bounds inclusive. Example: 40 of 80 gives 50,
                // which passes with the defaults of 0 and 100.
                if (!((potentialTarget.healthValue / potentialTarget.maxHealthValue) * 100 >= AIHealthGreaterThan && (potentialTarget.healthValue / potentialTarget.maxHealthValue) * 100 <= AIHealthLessThan)) return false;
            }

            // If the mana check throws, the error is logged and the rule fails instead of the
            // exception propagating.
            try
            {
                if (AIMP)
                {
                    if (!((potentialTarget.manaValue / potentialTarget.maxManaValue) * 100 >= AIManaGreaterThan && (potentialTarget.manaValue / potentialTarget.maxManaValue) * 100 <= AIManaLessThan)) return false;
                }
            }
            catch
            {
                Originator.AddToDiagnosticLog("Could not test condition for AIRule: " + RuleName + " from " + Originator.gameObject.name + " Due to " + Target.name + "not having mana setup correctly. Rule condition failed.");
                return false;
            }

            if (stateEffectConditions.Count > 0)
            {
                if (!potentialTarget.IsEffectActive(stateEffectConditions)) return false;
            }

            if (stateEffectAbsentConditions.Count > 0)
            {
                if (potentialTarget.IsEffectActive(stateEffectAbsentConditions)) return false;
            }

            if (AIAreaActivationLimit)
            {
                // Strictly greater than, so exactly AIAreaActivationLimitMax activating entities
                // still passes. With a max of 2, the rule fails at 3.
                if (NumberOfSurroundingTagsActivating(potentialTarget.transform.position, AIAreaActivationLimitRange, Originator) > AIAreaActivationLimitMax) return false;
            }
            return true;
        }

        public bool CanActivateWithoutTarget()
        {
            // Only rules with both castWithoutConditions and activateWithoutTarget can fire with
            // no target, and the dice roll still applies.
            if (!castWithoutConditions || (castWithoutConditions && !activateWithoutTarget)) return false;
            if (!DiceRollValid()) return false;
            return true;
        }

        public GameObject FinaliseTarget(GameObject CurrentTarget, ABC_IEntity Originator, List<ABC_IEntity> PotentialTargets)
        {
            // When updateTarget is off, AIAbilityTarget is ignored and the current target is kept.
            if (!updateTarget) return CurrentTarget;

            switch (AIAbilityTarget)
            {
                case AIRuleTarget.Original:
                    return CurrentTarget;
                case AIRuleTarget.Self:
                    return Originator.gameObject;
                case AIRuleTarget.Nearest:
                    // Returns the first match in PotentialTargets order, or null if nothing
                    // matches.
                    foreach (ABC_IEntity potentialTarget in PotentialTargets)
                    {
                        if ((ABC_Utilities.GetStaticABCEntity(potentialTarget.gameObject).HasABCStateManager() && AINearestTags.Count > 0 &
                            ABC_Utilities.ObjectHasTag(potentialTarget.gameObject, ABC_Utilities.ConvertTags(Originator, AINearestTags))) || (AINearestTargets.Count > 0 && AINearestTargets.Contains(potentialTarget.gameObject)))
                            return potentialTarget.gameObject;
                    }
                    return null;
                case AIRuleTarget.TargetOfNearest:
                    foreach (ABC_IEntity potentialTarget in PotentialTargets)
                    {
                        if ((ABC_Utilities.GetStaticABCEntity(potentialTarget.gameObject).HasABCStateManager() && AINearestTags.Count > 0 &
                            ABC_Utilities.ObjectHasTag(potentialTarget.gameObject, ABC_Utilities.ConvertTags(Originator, AINearestTags))) || (AINearestTargets.Count > 0 && AINearestTargets.Contains(potentialTarget.gameObject)))
                        {
                            // Matching entities with no target are skipped and the search
                            // continues.
                            if (ABC_Utilities.GetStaticABCEntity(potentialTarget.gameObject).target != null)
                                return ABC_Utilities.GetStaticABCEntity(potentialTarget.gameObject).target;
                        }
                    }
                    return null;


            }
            return null;

        }

        public void ActivateRuleCoolDown()
        {
            if (!AIEnableRuleCooldown) return;
            // On the rule's first activation the minimum is treated as 0, so the cooldown is drawn
            // from 0 up to the maximum. After that, min to max applies.
            AIRuleCurrentCooldown = UnityEngine.Random.Range((AIRuleLastActivationTime == 0 ? 0 : AIRuleCooldownMinValue), AIRuleCooldownMaxValue);
            // Recorded after the cooldown is drawn, so the first-use check above sees the previous
            // value.
            AIRuleLastActivationTime = Time.time;
        }




    }


    [System.Serializable]
    public class ManaGUI
    {
        //Slider for the mana bar
        [Tooltip("Slider GUI to show Mana")]
        public ABC_SliderReference manaSlider;
        public bool sliderShowing;
        //When true, the slider only appears when the target is selected
        [Tooltip("Will only show slider when targeted")]
        public bool onlyShowSliderWhenSelected;
        //GUIText for numerical mana display
        [Tooltip("GUIText to show mana information")]
        public ABC_TextReference manaText;
        public bool textShowing;
        //When true, the text only appears when the target is selected
        [Tooltip("Only show GUIText when targeted")]
        public bool onlyShowTextWhenSelected;

        /// <summary>
        /// Turns mana GUI slider on and off
        /// </summary>
        /// <param name="Enabled"></param>
        public void ToggleSliderGUI(bool Enabled)
        {
            //Always show slider
            if (!onlyShowSliderWhenSelected) Enabled = true;

            // sliderShowing is set even when no slider is assigned, so UpdateGUI checks both.
            if (manaSlider.Slider != null)
            {
                manaSlider.Slider.gameObject.SetActive(Enabled);
            }
            sliderShowing = Enabled;
        }
        /// <summary>
        /// Display mana levels
        /// </summary>
        /// <param name="Enabled"></param>
        public void ToggleTextGUI(bool Enabled)
        {
            //Always show text
            if (!onlyShowTextWhenSelected) Enabled = true;

            if (manaText.Text != null)
            {
                manaText.Text.gameObject.SetActive(Enabled);
            }
            textShowing = Enabled;
        }

        /// <summary>
        /// Values are written only while the element is marked showing.
        /// </summary>
        public void UpdateGUI(float CurrentMana, float MaxMana)
        {
            if (manaText.Text != null && textShowing)
            {
                // Current mana is truncated toward zero, e.g. 42.7 of 100 shows "42/100".
                manaText.Text.text = ((int)CurrentMana).ToString() + "/" + MaxMana.ToString();
            }
            if (manaSlider.Slider != null && sliderShowing)
            {
                // The slider takes raw mana values, not a percentage.
                manaSlider.Slider.value = CurrentMana;
                manaSlider.Slider.maxValue = MaxMana;
            }
        }

    }


    //Update the log with text
    IEnumerator UpdateLog(string Text)
    {
        //Check if log exists
        if (abilityLogGUIText.Text == null) yield break;

        //Remove if over max lines
        string[] stringArray = abilityLogGUIText.Text.text.Split('\n');
        // The text ends with a newline, so splitting it leaves one trailing empty entry. Example
        // with a max of 3: "a\nb\nc\n" splits into 4 entries, triggering the trim.
        if (stringArray.Length >= abilityLogMaxLines + 1)
        {
            abilityLogGUIText.Text.text = "";
            // Skips the oldest line and the trailing empty entry. In the example this keeps
            // "b\nc\n" before the new line is appended.
            for (int i = 1; i < stringArray.Length - 1; i++)
            {
                abilityLogGUIText.Text.text += stringArray[i] + "\n";
            }
        }

        //Update text and add carriage return
        abilityLogGUIText.Text.text += Text + "\n";
        abilityLogGUIText.Text.enabled = true;

        if (abilityLogUseDuration)
        {
            // The log is hidden only if no other entry changed the text during the wait, so a
            // newer entry keeps it visible.
            string initialText = abilityLogGUIText.Text.text;
            yield return new WaitForSeconds(abilityLogDuration);
            if (initialText == abilityLogGUIText.Text.text)
                abilityLogGUIText.Text.enabled = false;

        }
    }
}
