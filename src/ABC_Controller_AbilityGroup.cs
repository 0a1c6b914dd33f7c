/*
 * Holds one ability group's settings and runtime state, and turns the group on by enabling every
 * ability and weapon assigned to it by ID or name. Points build up toward groupPointLimit, through
 * AdjustEnableGroupPoints or the AdjustGroupPointsOverTime coroutine, and only while the group is
 * off; ButtonPressed can require that limit before input counts. Enabling runs as a coroutine on
 * ABC_Utilities.mbSurrogate: it stamps groupEnableTime, zeroes points, disables listed rival
 * groups, schedules its own disable when a duration is set, then plays pooled graphics and
 * animations before equipping a weapon. ShowAbilityGroupGUI decides which sliders and texts are
 * visible, and UpdateAbilityGroupGUI refreshes only those from the point count and remaining
 * enable time. CreateObjectPools fills the graphic pool ahead of use, ActivateGraphic draws from
 * it and ClearObjectPools destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using TiltFive;

public partial class ABC_Controller
{
    [Serializable]
    public partial class AbilityGroup
    {
        #region Public variables
        #region Group Points
        /// <summary>
        /// Compared, trimmed and case-insensitively, against the names abilities assign themselves
        /// to, and exactly against weapon group names.
        /// </summary>
        [Tooltip("Name of the ability group")]
        public string groupName;
        /// <summary>
        /// Matched against the group IDs abilities and weapons are assigned to, and against other
        /// groups' disableGroupOnEnableIDs lists.
        /// </summary>
        [Tooltip("ID of the ability group")]
        public int groupID;
        /// <summary>
        /// A request flag; both ToggleOnOff overloads clear it after acting, whether or not the
        /// group state changed.
        /// </summary>
        public bool toggleGroup;
        /// <summary>
        /// True from the moment EnableAllAbilitiesAndWeapons starts; while true, point adjustments
        /// are ignored and the duration countdown in UpdateAbilityGroupGUI runs.
        /// </summary>
        public bool groupEnabled;
        /// <summary>
        /// Time.time captured when enabling begins, before abilityGroupEnableDelay elapses;
        /// UpdateAbilityGroupGUI subtracts it from the current time to get how long the group has
        /// been on.
        /// </summary>
        public float groupEnableTime;
        [Tooltip("If true then group will be enabled when the entity is initialised")]
        public bool enableGroupOnStart;
        [Tooltip("If true then group will be disabled when the entity is initialised")]
        public bool disableGroupOnStart;
        [Tooltip("If true then all abilities in group will be enabled after selected scroll abilities are enabled")]
        public bool enableOnScrollAbilitiesEnabled;
        [Tooltip("If true then all abilities in group will be disabled after selected scroll abilities are disabled")]
        public bool disableOnScrollAbilitiesDisabled;
        [Tooltip("enable all abilities in this group when the following scroll abilities are activated")]
        public List<int> enableOnScrollAbilityIDsActivated;
        [Tooltip("Enable all abilities on input")]
        public bool enableGroupedAbilitiesOnInput;
        [Tooltip(" If true then ability group can only be enabled via input if the enable group points have reached the limit")]
        public bool enableOnInputGroupPointsLimitRequired;
        [Tooltip("type of input to enable all abilities in the group")]
        public InputType abilityGroupEnableInputType;
        [Tooltip("The Button name to enable all abilities in the group")]
        public string abilityGroupEnableButton;
        [Tooltip("What button to pressed to enable all abilities in the group")]
        public KeyCode abilityGroupEnableKey;
        [Tooltip("If true then the group can be enabled via a point counter. When the counter reaches the number set it will enable the group.")]
        public bool enableGroupViaPoints;
        /// <summary>
        /// Floored at 0 by both point-adjusting methods; only the over-time routine also caps it at
        /// groupPointLimit. Reset to 0 on enable unless IgnorePointReset is passed.
        /// </summary>
        [Tooltip("The current point count value")]
        public float currentPointCount;
        [Tooltip("The max number of points the group can reach.")]
        public float groupPointLimit = 100;
        [Tooltip("If true then the points will be adjusted over time (either incremented or decremented)")]
        public bool adjustPointsOverTime;
        [Tooltip("The amount to adjust the points each tick (Can be positive or negative)")]
        public float pointAdjustmentValue = -1;
        /// <summary>
        /// Seconds waited before each adjustment; the loop adds a further 0.1 seconds, so an
        /// interval of 1 gives roughly one change every 1.1 seconds.
        /// </summary>
        [Tooltip("The interval between point adjustment ")]
        public float pointAdjustmentInterval = 1;
        [Tooltip("Slider GUI to show groupPoints")]
        public ABC_SliderReference groupPointSlider;
        /// <summary>
        /// Written by ShowAbilityGroupGUI and read by UpdateAbilityGroupGUI so hidden sliders are
        /// not refreshed; the text and duration showing flags work the same way.
        /// </summary>
        public bool sliderShowing;
        [Tooltip("Will only show slider when targeted")]
        public bool onlyShowSliderWhenSelected;
        [Tooltip("GUIText to show groupPoints information")]
        public ABC_TextReference groupPointText;
        public bool textShowing;
        [Tooltip("Only show GUIText when targeted")]
        public bool onlyShowTextWhenSelected;
        #endregion
        #region Ability Group Enable/Disable
        [Tooltip("Delay until abilities in the group are enabled")]
        public float abilityGroupEnableDelay;
        /// <summary>
        /// Also the max value of the duration slider; when positive, enabling schedules the disable
        /// after this plus abilityGroupEnableDelay.
        /// </summary>
        [Tooltip("How long abilities in the group are enabled for if 0 is set then duration is not applied and abilities will stay enabled.")]
        public float abilityGroupEnableDuration;
        [Tooltip("Slider GUI to show groupPoints")]
        public ABC_SliderReference groupEnableDurationSlider;
        public bool groupEnableDurationSliderShowing;
        [Tooltip("Will only show slider when targeted")]
        public bool onlyShowEnableDurationSliderWhenSelected;
        [Tooltip("GUIText to show groupPoints information")]
        public ABC_TextReference groupEnableDurationText;
        public bool groupEnableDurationTextShowing;
        [Tooltip("Only show GUIText when targeted")]
        public bool onlyShowEnableDurationTextWhenSelected;
        //Enable/Disable dependencies
        public List<int> enableGroupOnDisableIDs = new List<int>();
        public bool enableNewGroupOnDisable;
        /// <summary>
        /// IDs of other groups that EnableAllAbilitiesAndWeapons disables when
        /// disableNewGroupOnEnable is true; only groups currently enabled are touched.
        /// </summary>
        public List<int> disableGroupOnEnableIDs = new List<int>();
        public bool disableNewGroupOnEnable;
        #endregion
        #region Aesthetics
        [Tooltip("Show effect and play animation when an ability group is enabled")]
        public bool useAbilityGroupEnableAesthetics;
        [Tooltip("Offset for the effect graphics")]
        public Vector3 abilityGroupEnableAestheticsPositionOffset;
        [Tooltip("Forward offset from starting position")]
        public float abilityGroupEnableAestheticsPositionForwardOffset;
        [Tooltip("Right offset from starting position")]
        public float abilityGroupEnableAestheticsPositionRightOffset;
        [Tooltip("Animation Clip to play in the Animation Runner")]
        public ABC_AnimationClipReference abilityGroupEnableAnimationRunnerClip;
        [Tooltip("The avatar mask applied for the animation clip playing in the Animation Runner")]
        public ABC_AvatarMaskReference abilityGroupEnableAnimationRunnerMask;
        [Tooltip("Delay of the Animation Clip to play in the Animation Runner")]
        public float abilityGroupEnableAnimationRunnerClipDelay = 0;
        [Tooltip("Speed of the Animation Clip to play in the Animation Runner")]
        public float abilityGroupEnableAnimationRunnerClipSpeed = 1;
        [Tooltip("Duration of the Animation Clip to play in the Animation Runner")]
        public float abilityGroupEnableAnimationRunnerClipDuration = 1;
        [Tooltip("Name of the Animation in the controller")]
        public string abilityGroupEnableAnimatorParameter;
        [Tooltip("How long to play animation for ")]
        public float abilityGroupEnableAnimatorDuration = 3;
        [Tooltip("Parameter type to start the animation")]
        public AnimatorParameterType abilityGroupEnableAnimatorParameterType;
        [Tooltip("Value to turn on the animation")]
        public string abilityGroupEnableAnimatorOnValue;
        [Tooltip("Value to turn off the animation")]
        public string abilityGroupEnableAnimatorOffValue;
        [Tooltip("Particle or object that shows when abilityGroupEnable")]
        public ABC_GameObjectReference abilityGroupEnableGraphic;
        [Tooltip("Sub graphic or object that shows when abilityGroupEnable. Will be child of abilityGroupEnable graphic")]
        public ABC_GameObjectReference abilityGroupEnableSubGraphic;
        [Tooltip("How long to show the effect for")]
        public float abilityGroupEnableAestheticDuration;
        [Tooltip("The delay before graphic will appear")]
        public float abilityGroupEnableAestheticDelay;
        [Tooltip("where the abilityGroupEnable graphic starts")]
        public StartingPosition abilityGroupEnableStartPosition;
        [Tooltip("If no target is currently selected for group enable graphic starting position then the graphic will as a backup start on the soft target")]
        public bool abilityGroupEnablePositionAuxiliarySoftTarget;
        public ABC_GameObjectReference abilityGroupEnablePositionOnObject;
        [Tooltip("Tag to start from")]
        public string abilityGroupEnablePositionOnTag;
        /// <summary>
        /// Instances of the enable graphic; ActivateGraphic treats any entry not active in the
        /// hierarchy as free to reuse.
        /// </summary>
        public List<GameObject> abilityGroupEnablePool = new List<GameObject>();//the pool of abilityGroupEnable objects
        #endregion
        #region Weapon Equip
        [Tooltip("If true then a weapon will be equipped when the group is enabled")]
        public bool equipWeaponOnEnable;
        [Tooltip("WeaponID to equip when this group is enable")]
        public int equipWeaponOnEnableID;
        [Tooltip("If true then quick toggle will be applied equipping the weapon instantly")]
        public bool equipWeaponOnEnableQuickToggle = true;
        [Tooltip("If true then a weapon will be equipped when the group is disabled")]
        public bool equipWeaponOnDisable;
        [Tooltip(" WeaponID to equip when this group is disabled")]
        public int equipWeaponOnDisableID;
        [Tooltip("If true then quick toggle will be applied equipping the weapon instantly")]
        public bool equipWeaponOnDisableQuickToggle = true;
        public int weaponEquipListChoice = -1;
        #endregion
        public int abilityGroupListChoice;
        #endregion
        #region Private Properties

        /// <summary>
        /// Last graphic taken from the pool by ActivateGraphic, recorded before its delay has
        /// passed.
        /// </summary>
        GameObject activeEnableAbilitiesGraphic;
        /// <summary>
        /// Reached as soon as the count equals the limit: 100 of 100 counts, 99.9 does not.
        /// </summary>
        bool enableGroupPointsLimitReached
        {
            get
            {
                if (currentPointCount >= groupPointLimit)
                {
                    return true;          
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion
        #region Object Pooling Functions
        /// <summary>
        /// Destroys every pooled graphic, including any currently shown, then empties the list so
        /// later lookups start fresh.
        /// </summary>
        public void ClearObjectPools()
        {
            foreach (GameObject item in abilityGroupEnablePool)
            {
                GameObject.Destroy(item);
            }
            abilityGroupEnablePool.Clear();
        }
        /// <summary>
        /// Builds copies of the enable graphic, each with an optional sub graphic as its child, and
        /// returns the last one made, or null when aesthetics are off or no graphic is set.
        /// </summary>
        GameObject CreateAbilityGroupEnableObjects(bool CreateOne = false)
        {
            GameObject newObj = null;
            if (useAbilityGroupEnableAesthetics && abilityGroupEnableGraphic.GameObject != null)
            {
                // Bulk creation sizes the pool from the effect duration plus three: a duration of
                // 2.5 gives 5.5, so the loop runs for i from 0 to 5 and makes six objects.
                // CreateOne makes a single extra object when the pool has no free entry.
                float iterations = CreateOne ? 1 : abilityGroupEnableAestheticDuration + 3;
                for (int i = 0; i < iterations; i++)
                {
                    newObj = GameObject.Instantiate(abilityGroupEnableGraphic.GameObject);
                    newObj.name = abilityGroupEnableGraphic.GameObject.name;
                    if (abilityGroupEnableSubGraphic.GameObject != null)
                    {
                        GameObject SubGraphic = GameObject.Instantiate(abilityGroupEnableSubGraphic.GameObject);
                        SubGraphic.name = abilityGroupEnableSubGraphic.GameObject.name;
                        // The sub graphic takes the parent's position and rotation before being
                        // parented, so it sits at the parent's origin.
                        SubGraphic.transform.position = newObj.transform.position;
                        SubGraphic.transform.rotation = newObj.transform.rotation;
                        SubGraphic.transform.parent = newObj.transform;
                    }
                    // Each copy goes through ABC_Utilities.PoolObject with a time of 0 and is then
                    // recorded in the list where ActivateGraphic searches for inactive entries.
                    ABC_Utilities.PoolObject(newObj, 0);
                    abilityGroupEnablePool.Add(newObj);
                }
            }
            return newObj;
        }
        /// <summary>
        /// Fills the pool in bulk; if skipped, ActivateGraphic still works by creating graphics one
        /// at a time on demand.
        /// </summary>
        public void CreateObjectPools()
        {
            this.CreateAbilityGroupEnableObjects();
        }
        
        #endregion
        #region Public and private functions
        //Shows the GUI based on the parameters
        public void ShowAbilityGroupGUI(bool Enabled = true)
        {
            // Enabled only matters for elements whose only-show-when-selected flag is set; the
            // others are always shown, so passing false hides just the selection-bound ones. Each
            // branch records the result in the matching showing flag.
            if (groupPointSlider.Slider != null)
            {
                if (onlyShowSliderWhenSelected)
                {
                    groupPointSlider.Slider.gameObject.SetActive(Enabled);
                    sliderShowing = Enabled;
                }
                else
                {
                    groupPointSlider.Slider.gameObject.SetActive(true);
                    sliderShowing = true;
                }
            }
            if (groupPointText.Text != null)
            {
                if (onlyShowTextWhenSelected)
                {
                    groupPointText.Text.enabled = Enabled;
                    textShowing = Enabled;
                }
                else
                {
                    groupPointText.Text.enabled = true;
                    textShowing = true;
                }
            }
            if (groupEnableDurationSlider.Slider != null)
            {
                if (onlyShowEnableDurationSliderWhenSelected)
                {
                    groupEnableDurationSlider.Slider.gameObject.SetActive(Enabled);
                    groupEnableDurationSliderShowing = Enabled;
                }
                else
                {
                    groupEnableDurationSlider.Slider.gameObject.SetActive(true);
                    groupEnableDurationSliderShowing = true;
                }
            }
            if (groupEnableDurationText.Text != null)
            {
                if (onlyShowEnableDurationTextWhenSelected)
                {
                    groupEnableDurationText.Text.enabled = Enabled;
                    groupEnableDurationTextShowing = Enabled;
                }
                else
                {
                    groupEnableDurationText.Text.enabled = true;
                    groupEnableDurationTextShowing = true;
                }
            }
        }
        /// <summary>
        /// Refreshes only elements that are both assigned and marked as showing.
        /// </summary>
        void UpdateAbilityGroupGUI()
        {
            if (groupPointText.Text != null && textShowing)
            {
                // The count is truncated for display: 37.8 of 100 reads "37/100".
                groupPointText.Text.text = ((int)currentPointCount).ToString() + "/" + groupPointLimit.ToString();
            }
            if (groupPointSlider.Slider != null && sliderShowing)
            {
                groupPointSlider.Slider.value = currentPointCount;
                groupPointSlider.Slider.maxValue = groupPointLimit;
            }
            // Remaining enable time: with a duration of 10 set at time 100, at time 103.4 this
            // gives 6.6, shown as "6" in text and 6.6 on a slider with max 10.
            float Duration = abilityGroupEnableDuration - (Time.time - groupEnableTime);
            // A disabled group or a zero duration counts as finished, so the text clears and the
            // slider drops to 0.
            if (!groupEnabled || abilityGroupEnableDuration == 0)
            {
                Duration = 0;  //count down completed
            }
            if (groupEnableDurationText.Text != null && groupEnableDurationTextShowing)
            {
                groupEnableDurationText.Text.text = (Duration == 0) ? "" : ((int)Duration).ToString(); //count down completed
            }
            if (groupEnableDurationSlider.Slider != null && groupEnableDurationSliderShowing)
            {
                groupEnableDurationSlider.Slider.value = Duration;
                groupEnableDurationSlider.Slider.maxValue = abilityGroupEnableDuration;
            }
        }
        /// <summary>
        /// Points move only while the group is off; afterwards the count is floored at 0, so -5
        /// applied to 3 leaves 0. No upper cap is applied here.
        /// </summary>
        public void AdjustEnableGroupPoints(float AdjustmentValue)
        {
            if (!groupEnabled)
            {
                currentPointCount = currentPointCount + AdjustmentValue;
            }
            if (currentPointCount < 0)
            {
                currentPointCount = 0;
            }
        }
        /// <summary>
        /// Returns true on the frame the configured key or button goes down for the given state.
        /// </summary>
        bool ButtonPressed(AbilityGroupButtonPressState State, PlayerIndex playerNumber = PlayerIndex.One)
        {
            InputType TempInputType = InputType.Button;
            KeyCode TempKeyCode = new KeyCode();
            string TempButtonName = "";
            if (State == AbilityGroupButtonPressState.EnableAbilityGroup)
            {//Is the ability group limitation point met
                // With the limit required, input is ignored until the points reach
                // groupPointLimit; this check runs before any input is read.
                if (enableOnInputGroupPointsLimitRequired && enableGroupPointsLimitReached != true)
                {
                    return false;
                }
                TempInputType = abilityGroupEnableInputType;
                TempKeyCode = abilityGroupEnableKey;
                TempButtonName = abilityGroupEnableButton;
            }
            // Keyboard input is read for the given player; button input reads the named button
            // with no player.
            if (TempInputType == InputType.Keyboard && ABC_InputManager.GetKeyDown(TempKeyCode, playerNumber))
            {
                return true;
            }
            else if (TempInputType == InputType.Button && ABC_InputManager.GetButtonDown(TempButtonName))
            {
                return true;
            }
            return false;
        }
        #region Graphics and Animations

        /// <summary>
        /// Only the group enable state maps to a clip; any other state, a missing clip or a missing
        /// runner returns without playing.
        /// </summary>
        void StartAnimationRunner(AbilityGroupAnimationState State, ABC_AnimationsRunner AnimationRunner)
        {
            AnimationClip TempClip = null;
            float TempSpeed = 1;
            float TempRunnerDelay = 0;
            if (State == AbilityGroupAnimationState.AbilityGroupEnable)
            {
                TempClip = abilityGroupEnableAnimationRunnerClip.AnimationClip;
                TempSpeed = abilityGroupEnableAnimationRunnerClipSpeed;
                TempRunnerDelay = abilityGroupEnableAnimationRunnerClipDelay;
            }
            if (TempClip == null || AnimationRunner == null)
            {
                return;
            }
            AnimationRunner.StartAnimation(TempClip, TempRunnerDelay, TempSpeed);
        }
        /// <summary>
        /// Stops the enable clip after Delay; EnableAllAbilitiesAndWeapons passes the configured
        /// clip duration.
        /// </summary>
        void EndAnimationRunner(AbilityGroupAnimationState State, ABC_AnimationsRunner AnimationRunner,float Delay = 0)
        {
            AnimationClip TempClip = null;
            if (State == AbilityGroupAnimationState.AbilityGroupEnable)
            {
                TempClip = abilityGroupEnableAnimationRunnerClip.AnimationClip;
            }
            if (TempClip == null || AnimationRunner == null)
            {
                return;
            }
            AnimationRunner.EndAnimation(TempClip, Delay);
        }
        /// <summary>
        /// Sets the animator parameter to the on value, parsing the stored string by parameter
        /// type, so "0.5" suits Float and "True" suits Bool.
        /// </summary>
        void StartAnimation(AbilityGroupAnimationState State, Animator Animator)
        {
            AnimatorParameterType ParameterType = AnimatorParameterType.Trigger;
            string ParameterName = "";
            string TempValue = "";
            if (State == AbilityGroupAnimationState.AbilityGroupEnable)
            {
                ParameterType = abilityGroupEnableAnimatorParameterType;
                ParameterName = abilityGroupEnableAnimatorParameter;
                TempValue = abilityGroupEnableAnimatorOnValue;
            }
            // An empty parameter name means no animator animation is configured.
            if(ParameterName == "" || Animator == null)
            {
                return;
            }
            switch (ParameterType)
            {
                case AnimatorParameterType.Float:
                    // float.Parse uses the current culture, so the stored value must follow that
                    // culture's number format.
                    Animator.SetFloat(ParameterName, float.Parse(TempValue));
                    break;
                case AnimatorParameterType.integer:
                    Animator.SetInteger(ParameterName, int.Parse(TempValue));
                    break;
                case AnimatorParameterType.Bool:
                    if (TempValue != "True" && TempValue != "False")
                    {
                        Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                    }
                    Animator.SetBool(ParameterName, bool.Parse(TempValue));
                    break;
                case AnimatorParameterType.Trigger:
                    Animator.SetTrigger(ParameterName);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Mirrors StartAnimation with the off value; triggers are skipped because a trigger has no
        /// off value to set.
        /// </summary>
        void EndAnimation(AbilityGroupAnimationState State, Animator Animator)
        {
            AnimatorParameterType ParameterType = AnimatorParameterType.Trigger;
            string ParameterName = "";
            string TempValue = "";
            if (State == AbilityGroupAnimationState.AbilityGroupEnable)
            {
                ParameterType = abilityGroupEnableAnimatorParameterType;
                ParameterName = abilityGroupEnableAnimatorParameter;
                TempValue = abilityGroupEnableAnimatorOffValue;
            }
            if (ParameterName == "" || Animator == null)
            {
                return;
            }
            switch (ParameterType)
            {
                case AnimatorParameterType.Float:
                    Animator.SetFloat(ParameterName, float.Parse(TempValue));
                    break;
                case AnimatorParameterType.integer:
                    Animator.SetInteger(ParameterName, int.Parse(TempValue));
                    break;
                case AnimatorParameterType.Bool:
                    if (TempValue != "True" && TempValue != "False")
                    {
                        Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                    }
                    Animator.SetBool(ParameterName, bool.Parse(TempValue));
                    break;
                case AnimatorParameterType.Trigger:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Coroutine that waits the aesthetic delay, then places a pooled graphic at the chosen
        /// start point with offsets and parents it there.
        /// </summary>
        IEnumerator ActivateGraphic(ABC_IEntity Originator, AbilityGroupGraphicType GraphicType)
        {
            //Setup
            StartingPosition StartPosition = StartingPosition.Self;
            GameObject PositionOnObject = null;
            string PositionOnTag = null;
            Vector3 PositionOffset = new Vector3(0, 0, 0);
            float PositionForwardOffset = 0;
            float PositionRightOffset = 0;
            float Duration = 2;
            float Delay = 0;
            bool AuxiliarySoftTarget = false;
            GameObject GraphicObj = null;
            //Setup based on Graphic Type
            if (GraphicType == AbilityGroupGraphicType.AbilityGroupEnable)
            {
                StartPosition = abilityGroupEnableStartPosition;
                PositionOnObject = abilityGroupEnablePositionOnObject.GameObject;
                PositionOnTag = abilityGroupEnablePositionOnTag;
                AuxiliarySoftTarget = abilityGroupEnablePositionAuxiliarySoftTarget;
                PositionOffset = abilityGroupEnableAestheticsPositionOffset;
                PositionForwardOffset = abilityGroupEnableAestheticsPositionForwardOffset;
                PositionRightOffset = abilityGroupEnableAestheticsPositionRightOffset;
                Duration = abilityGroupEnableAestheticDuration;
                Delay = abilityGroupEnableAestheticDelay;
                //Create one if none exist
                GraphicObj = abilityGroupEnablePool.Where(obj => !obj.activeInHierarchy).FirstOrDefault();
                if (GraphicObj == null)
                {
                    GraphicObj = CreateAbilityGroupEnableObjects(true);
                }
                activeEnableAbilitiesGraphic = GraphicObj;
            }
            // Without a graphic to show (none configured) there is nothing to place.
            if (GraphicObj == null)
            {
                yield break;
            }
            //Start Timer until ability Graphic should appear in the world
            if (Delay > 0)
            {
                yield return new WaitForSeconds(Delay);
            }

            //Determine where the graphic should start
            Transform OriginatorTransform = Originator.transform;
            // Defaults: when the chosen start point can't be resolved (no target, no object, tag
            // not found) the graphic stays at the originator's position without offsets and is
            // parented to the originator.
            Vector3 TempPos = OriginatorTransform.position;
            GameObject TempParent = Originator.gameObject;
            // Indexes 0, 1 and 2 hold the selected target, soft target and world target object
            // read by the cases below.
            GameObject [] TargetObjRef = new[] { Originator.target, Originator.softTarget, Originator.worldTargetObj };
            Vector3 WorldPos = Originator.worldTargetPos;
            switch (StartPosition)
            {
                case StartingPosition.Self:
                    TempPos = OriginatorTransform.position + PositionOffset + (OriginatorTransform.forward * PositionForwardOffset) + (OriginatorTransform.right * PositionRightOffset);
                    TempParent = Originator.gameObject;
                    break;
                case StartingPosition.Target:
                    if (TargetObjRef[0] != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = TargetObjRef[0].transform;
                        TempPos = TransRef.position + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TargetObjRef[0];
                    }
                    else if (AuxiliarySoftTarget && TargetObjRef[1] != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = TargetObjRef[1].transform;
                        // The soft target is used only when AuxiliarySoftTarget is set and no
                        // selected target exists.
                        TempPos = TransRef.position + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TargetObjRef[1];
                    }
                    break;
                case StartingPosition.OnWorld:
                    if (TargetObjRef[2] != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = TargetObjRef[2].transform;
                        // The position comes from the world target point, while the forward and
                        // right offsets follow the world target object's axes.
                        TempPos = WorldPos + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TargetObjRef[2];
                    }
                    break;
                case StartingPosition.OnObject:
                    if (PositionOnObject != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = PositionOnObject.transform;
                        TempPos = TransRef.position + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TransRef.gameObject;
                    }
                    break;
                case StartingPosition.OnSelfTag:
                    // Searches the originator's own hierarchy for the tag, unlike OnTag, which
                    // searches the whole scene.
                    GameObject FoundObj = ABC_Utilities.TraverseObjectForTag(Originator, PositionOnTag, true);
                    if (FoundObj != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = FoundObj.transform;
                        TempPos = TransRef.position + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TransRef.gameObject;
                    }
                    break;
                case StartingPosition.OnTag:
                    // Takes the first scene object carrying the tag; PositionOnTag has to be a tag
                    // defined in the project.
                    GameObject TempObj = GameObject.FindGameObjectWithTag(PositionOnTag);
                    if (TempObj != null)
                    {
                        //Apply Offset from starting position 
                        var TransRef = TempObj.transform;
                        TempPos = TransRef.position + PositionOffset + (TransRef.forward * PositionForwardOffset) + (TransRef.right * PositionRightOffset);
                        TempParent = TransRef.gameObject;
                    }
                    break;
                case StartingPosition.CameraCenter:
                    // Places the graphic relative to the originator's camera and its facing.
                    Transform TransCam = Originator.Camera.transform;
                    TempPos = Originator.Camera.transform.position + PositionOffset + (TransCam.forward * PositionForwardOffset) + (TransCam.right * PositionRightOffset);
                    TempParent = Originator.Camera.gameObject;
                    break;
                default:
                    Originator.AddToDiagnosticLog("Error: starting position for " + GraphicType.ToString() + "  graphic was not correctly determined.");
                    break;
            }
            //Apply Position, and parent to defined object then set active to true           
            GraphicObj.transform.position = TempPos;
            // The graphic copies the parent's rotation and then becomes its child, so it follows
            // that object from here on.
            GraphicObj.transform.rotation = TempParent.transform.rotation;
            GraphicObj.transform.parent = TempParent.transform;
            GraphicObj.SetActive(true);
            //Finally Pool the object if not set to Zero
            if (Duration != 0)
            {
                // A zero duration skips this call and leaves the graphic shown.
                ABC_Utilities.PoolObject(GraphicObj, Duration);
            }
        }
        #endregion

        /// <summary>
        /// Runs until the originator's object goes inactive; adjustPointsOverTime is checked once,
        /// at the start.
        /// </summary>
        public IEnumerator AdjustGroupPointsOverTime(ABC_IEntity Originator)
        {
            if (!adjustPointsOverTime)
            {
                yield break;
            }
            while (Originator.gameObject.activeInHierarchy)
            {
                yield return new WaitForSeconds(pointAdjustmentInterval);
                if (!groupEnabled)
                { 
                    // As in AdjustEnableGroupPoints, changes are skipped while the group is on, so
                    // an enabled group neither drains nor fills.
                    currentPointCount = currentPointCount + pointAdjustmentValue;             
                }
                if (currentPointCount < 0)
                {
                    currentPointCount = 0;
                }
                // Keeps the count within 0 to groupPointLimit: with limit 100, value +1 and count
                // 99.5, the count becomes 100.
                if(currentPointCount > groupPointLimit)
                {
                    currentPointCount = groupPointLimit;
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        /// <summary>
        /// Flips the group; enabling and disabling run as coroutines on the shared surrogate
        /// behaviour because this class is not a MonoBehaviour.
        /// </summary>
        public void ToggleOnOff(ABC_IEntity Originator)
        {
            if (!groupEnabled)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(EnableAllAbilitiesAndWeapons(Originator));
            }
            else
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(DisableAllAbilitiesAndWeapons(Originator));
            }
            toggleGroup = false;
        }
        /// <summary>
        /// Acts only when the request differs from the current state; asking for the current state
        /// just clears toggleGroup.
        /// </summary>
        public void ToggleOnOff(ABC_IEntity Originator, bool Enabled)
        {
            if (!groupEnabled && Enabled != false)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(EnableAllAbilitiesAndWeapons(Originator));
            }
            else if (groupEnabled && Enabled == false)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(DisableAllAbilitiesAndWeapons(Originator));
            }
            toggleGroup = false;
        }
        /// <summary>
        /// Matches abilities that allow group assignment by ID or by name, the name compared
        /// trimmed and case-insensitively. Returns null for a null originator.
        /// </summary>
        private List<ABC_Ability> GetOriginatorsAbilitiesAssignedToMyGroup(ABC_IEntity Originator)
        {
            if (Originator == null)
            {
                return null;
            }
            return Originator.CurrentAbilities.Where(item => item.allowAbilityGroupAssignment && (item.assignedAbilityGroupIDs.Contains(groupID) || item.assignedAbilityGroupNames.Any(g => g.Trim().ToUpper() == groupName.Trim().ToUpper()))).ToList();
        }
        /// <summary>
        /// Weapons match by ID or by exact, case-sensitive name; returns null for a null
        /// originator.
        /// </summary>
        private List<ABC_Controller.Weapon> GetOriginatorsWeaponsAssignedToMyGroup(ABC_IEntity Originator)
        {
            if (Originator == null)
            {
                return null;
            }
            return Originator.AllWeapons.Where(item => item.allowWeaponGroupAssignment && (item.assignedGroupIDs.Contains(groupID) || item.assignedGroupNames.Contains(groupName))).ToList();
           
        }
        /// <summary>
        /// Order: state and time first, then abilities and weapons, rival groups, the timed
        /// disable, aesthetics, and last the weapon setup, which waits out the animator duration.
        /// </summary>
        public IEnumerator EnableAllAbilitiesAndWeapons(ABC_IEntity Originator, bool IgnorePointReset = false)
        {
            //Enable Group of Abilities
            groupEnabled = true;
            groupEnableTime = Time.time;
            // IgnorePointReset keeps the accumulated points; otherwise the count restarts at 0.
            if (!IgnorePointReset)
            {
                currentPointCount = 0;
            }
            //Check Abilities
            List<ABC_Ability> AbilitiesAssignedToGroup = GetOriginatorsAbilitiesAssignedToMyGroup(Originator);
            foreach (var item in AbilitiesAssignedToGroup)
            {
                // Each ability enables after abilityGroupEnableDelay, while the weapons below
                // enable with no delay.
                ABC_Utilities.mbSurrogate.StartCoroutine(item.Enable(abilityGroupEnableDelay, Originator));
            }
            //Check Weapons
            List<Weapon> WeaponsAssignedToGroup = GetOriginatorsWeaponsAssignedToMyGroup(Originator);
            foreach (var item in WeaponsAssignedToGroup)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(item.Enable(0, Originator, false, false));
            }
            //Disable New Groups
            if (disableNewGroupOnEnable)
            {
                // Only rivals listed in disableGroupOnEnableIDs that are currently on are
                // disabled, using this group's delay.
                foreach (var item in Originator.AllAbilityGroups.Where(item => disableGroupOnEnableIDs.Contains(item.groupID) && item.groupEnabled))
                {
                    ABC_Utilities.mbSurrogate.StartCoroutine(item.DisableAllAbilitiesAndWeapons(Originator, abilityGroupEnableDelay));
                }
            }
            //Enable now disable after the duration time is completed if duration is set
            if (abilityGroupEnableDuration > 0)
            {
                // The disable waits duration plus delay so abilities stay on for the full duration
                // after their delay: delay 2 and duration 10 schedule it at 12 seconds. The GUI
                // countdown, timed from groupEnableTime, starts at the call.
                ABC_Utilities.mbSurrogate.StartCoroutine(DisableAllAbilitiesAndWeapons(Originator, this.abilityGroupEnableDuration + this.abilityGroupEnableDelay));
            }
            if (useAbilityGroupEnableAesthetics)
            {
                ABC_Utilities.mbSurrogate.StartCoroutine(ActivateGraphic(Originator, AbilityGroupGraphicType.AbilityGroupEnable));
                StartAnimation(AbilityGroupAnimationState.AbilityGroupEnable, Originator.animator);
                StartAnimationRunner(AbilityGroupAnimationState.AbilityGroupEnable, Originator.animationRunner);
                // The runner clip is stopped after its set duration only when a clip exists and
                // that duration is non-zero.
                if ((abilityGroupEnableAnimationRunnerClip.AnimationClip != null) && abilityGroupEnableAnimationRunnerClipDuration != 0)
                {
                    EndAnimationRunner(AbilityGroupAnimationState.AbilityGroupEnable, Originator.animationRunner, abilityGroupEnableAnimationRunnerClipDuration);
                }
                // With an animator duration of 0 the animation is left to run on and the weapon
                // setup below follows at once.
                if (abilityGroupEnableAnimatorDuration != 0)
                {
                    // The weapon setup below waits here, so a 3 second animator duration delays
                    // equipping by 3 seconds.
                    yield return new WaitForSeconds(abilityGroupEnableAnimatorDuration);
                    EndAnimation(AbilityGroupAnimationState.AbilityGroupEnable, Originator.animator);
                }
            }
            // A weapon ID below 0 counts as none; the fallback still runs setup with -1 and quick
            // toggle.
            if (equipWeaponOnEnable && equipWeaponOnEnableID > -1)
            {
                Originator.SetupWeaponsAndScrollAbilities(this.equipWeaponOnEnableID, this.equipWeaponOnEnableQuickToggle);
            }
            else
            {
                Originator.SetupWeaponsAndScrollAbilities(-1, true);            
            }
        }
        #endregion
    }
}
