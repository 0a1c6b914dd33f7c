/*
 * Handles a weapon's visual and animation side effects and its ability toggles. It builds and
 * reuses pools of block-effect and drop graphics, places pooled graphics (drop, reload, block,
 * parry) in the world, plays clips through an ABC_AnimationsRunner, drives Animator parameters,
 * and enables, disables or deletes abilities on the owning entity. ActivateGraphic is the main
 * consumer of the pools: it takes an inactive object from the matching pool, falls back to the
 * Create methods with CreateOne set, waits the configured delay, then positions, unparents and
 * activates the object. The drop graphic is a single cached object held in weaponDropObjectPool
 * rather than a list, shared by CreateWeaponDropObject, ActivateGraphic and ClearWeaponDropObject.
 * Both animation methods follow one pattern: a switch on WeaponState copies that state's settings
 * into locals, and the AnimationType then decides whether to start, stop or do both.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Video;

public partial class ABC_Controller: MonoBehaviour
{

    public partial class Weapon
    {
        /// <summary>
        /// Create the weapon block effects. Set bool to true if only one needed (useful for other components accessing)
        /// </summary>
        /// <param name="CreateOne"></param>
        /// <returns></returns>
        private GameObject CreateWeaponBlockEffectObjects(bool CreateOne = false)
        {          

            // When called without CreateOne and the pool already holds objects, no new ones are
            // made; the method only hands back one of the inactive pooled objects at random, or
            // null when every pooled object is currently active.
            if (weaponBlockEffectPool.Count > 0 && CreateOne == false) 
            {
                // Ordering by UnityEngine.Random.value shuffles the inactive candidates, so
                // repeated calls spread use over the pool instead of always reusing the first
                // entry.
                return weaponBlockEffectPool
                    .Where(obj => !obj.activeInHierarchy)
                    .OrderBy(obj => (UnityEngine.Random.value))
                    .FirstOrDefault(); //returns first element (sense it is only one element. Similar to SingleorDefault?)
            }
            // Stays null when block aesthetics are off or no graphic is assigned, so callers such
            // as ActivateGraphic must handle a null return.
            GameObject weaponBlockEffectObj = null;
            // Objects are only built when blocking is enabled, block aesthetics are on and a block
            // graphic is assigned.
            if (enableWeaponBlock == true && useWeaponBlockAesthetics == true && weaponBlockEffectGraphic.GameObject !=null)
            {
                // An initial fill makes three objects; CreateOne makes exactly one. For example, a
                // first call with an empty pool adds three objects and returns the third, and a
                // later call with CreateOne true adds a fourth and returns it.
                int count = CreateOne == true ? 1 : 3;
                for (int i = 0; i < count; i++)
                {
                    weaponBlockEffectObj = Instantiate(weaponBlockEffectGraphic.GameObject);
                    if(weaponBlockEffectSubGraphic.GameObject !=null)
                    {
                        // The optional sub graphic takes the main graphic's position and rotation
                        // before being parented, so it sits at the main graphic's origin and moves
                        // with it when the main graphic is placed later.
                        GameObject subweaponBlockEffectObj = Instantiate(weaponBlockEffectSubGraphic.GameObject);
                        subweaponBlockEffectObj.transform.position = weaponBlockEffectObj.transform.position;
                        subweaponBlockEffectObj.transform.rotation = weaponBlockEffectObj.transform.rotation;
                        subweaponBlockEffectObj.transform.parent = weaponBlockEffectObj.transform;
                    }
                    //no duration, needs to be reactivated later, then go to sleep on duration
                    ABC_Utilities.PoolObject(weaponBlockEffectObj, 0f);
                    // Every object made here, including one made with CreateOne, joins the pool,
                    // so it becomes a candidate for reuse whenever it is inactive.
                    weaponBlockEffectPool.Add(weaponBlockEffectObj);
                }

            }
            // Returns the last object instantiated in the loop, which for a single creation is the
            // only one.
            return weaponBlockEffectObj;
        }


        /// <summary>
        /// Create the weapon drop objects
        /// </summary>
        /// <param name="CreateOne"></param>
        /// <returns></returns>
        private GameObject CreateWeaponDropObject(bool CreateOne = false)
        {
            //m dont create new if aleady set
            if (weaponDropObjectPool != null && CreateOne == false)
            {
                // Without CreateOne the cached drop object is returned as it is, even if it is
                // currently active in the scene.
                return weaponDropObjectPool;
            }

            GameObject weaponDropObj = null;
            // With no drop prefab assigned nothing can be built and null is returned.
            if (weaponDropObject.GameObject == null)
            {
                return null;
            }
            // The loop runs once, so exactly one drop object is instantiated per call.
            float count = 1;
            for (int i = 0; i < count; i++)
            {
                // The copy keeps the prefab's stored transform for now; its real placement happens
                // in ActivateGraphic.
                weaponDropObj = Instantiate(weaponDropObject.GameObject);
                //no duration, needs to be reactivated later, then go to sleep on duration
                //m if this is permenant, dont pool it.. it can get overriden by new drops
                if(CreateOne == false)
                {
                    // Only the non-CreateOne path pools the object and caches it in
                    // weaponDropObjectPool; a CreateOne object is returned untouched and the
                    // caller has to keep the reference.
                    ABC_Utilities.PoolObject(weaponDropObj, 0f);
                    weaponDropObjectPool=weaponDropObj;
                }

            }
            return weaponDropObj;
        }


        /// <summary>
        /// Clear and destroy the weapon drop object, used when reloaded otherwise it would acumulate
        /// </summary>
        private void ClearWeaponDropObject()
        {

            // Destroys the cached drop object and clears the reference, so the next
            // CreateWeaponDropObject or ActivateGraphic call instantiates a fresh one rather than
            // handing out the destroyed object.
            if (weaponDropObjectPool != null)
            {
                Destroy(weaponDropObjectPool);
                weaponDropObjectPool = null;
            }

        }


        /// <summary>
        /// Coroutine to activate a weapon graphic (drop object, reload, block or parry effect) at its starting position
        /// </summary>
        /// <param name="Originator">Entity the graphic belongs to</param>
        /// <param name="GraphicType">Type of graphic to activate</param>
        /// <returns></returns>
        private IEnumerator ActivateGraphic(ABC_IEntity Originator, WeaponGraphicType GraphicType)
        {
            // These locals start with the defaults used by the drop object case: placed on self,
            // five units forward, no right offset, and a two second duration unless a case
            // overrides them.
            StartingPosition startingPosition = StartingPosition.Self;
            GameObject positionOnObject = null;
            string positionOnTag = null;
            Vector3 positionOffset = new Vector3(0, 0, 0);
            float positionForwardOffset = 5;
            float positionRightOffset = 0; 
            float duration = 2f;
            float delay = 0;
            bool auxiliarySoftTarget = false;


            // Filled by the switch below from the pool or create method matching GraphicType;
            // every later step acts on this object.
            GameObject graphicObj = null;

            switch (GraphicType)
            {
                case WeaponGraphicType.WeaponDropObject:
                    // The drop graphic ignores the per-state position settings and, with a zero
                    // flat offset, always appears five units in front of the originator.
                    startingPosition = StartingPosition.Self;
                    positionForwardOffset = 5;
                    positionRightOffset = 0;
                    positionOnTag = null;
                    positionOnObject = null;
                    duration = weaponDropObjectDuration;
                    delay = weaponDropObjectDelay;

                    //m if already set and it is not shutoff, use it
                    graphicObj = weaponDropObjectPool;
                    
                    //m create if needed
                    if(graphicObj == null || graphicObj.activeInHierarchy)
                    {
                        // When there is no cached drop object, or the cached one is still visible
                        // from an earlier drop, a new unpooled one is made so the visible drop
                        // stays where it is; the new object then replaces the cached reference
                        // below.
                        graphicObj = CreateWeaponDropObject(true);
                    }


                    // The pickup receives the reserve ammo plus whatever is left in the clip, with
                    // a negative clip count counted as zero; for example 30 reserve and 7 in the
                    // clip gives 37, while 30 reserve and -1 in the clip gives 30.
                    if (updateWeaponDropAmmo)
                    {
                        ABC_WeaponPickUp graphicWeaponPickUp = graphicObj.GetComponentInChildren<ABC_WeaponPickUp>();
                        if (graphicWeaponPickUp != null)
                        {
                            graphicWeaponPickUp.SetAmmo(weaponAmmoCount + (currentWeaponAmmoClipCount>0? currentWeaponAmmoClipCount : 0)); //add ammo in clip to bullet drop
                        }
                    }

                    //m save it
                    weaponDropObjectPool = graphicObj;
                    break;

                case WeaponGraphicType.WeaponReload:
                    startingPosition = reloadWeaponStartPosition;
                    positionOnObject = reloadWeaponPositionOnObject.GameObject;
                    positionOnTag = reloadWeaponPositionOnTag;
                    positionOffset = reloadWeaponAestheticsPositionOffset;
                    positionForwardOffset = reloadWeaponAestheticsPositionForwardOffset;
                    positionRightOffset = reloadWeaponAestheticsPositionRightOffset;
                    duration = reloadWeaponAestheticDuration;
                    delay = reloadWeaponAestheticDelay;

                    // Reload graphics come from weaponReloadPool: a random inactive entry is used,
                    // and only when none is free is a single new one created.
                    graphicObj = weaponReloadPool
                        .Where(obj => !obj.activeInHierarchy)
                        .OrderBy(obj => (UnityEngine.Random.value))
                        .FirstOrDefault(); //returns first element (sense it is only one element. Similar to SingleorDefault?)
  
                    if (graphicObj == null)
                    {
                        graphicObj= CreateWeaponReloadingObjects(true);
                    }
                    // The chosen reload graphic is remembered in currentActiveWeaponReloadGraphic
                    // so it can be stopped later.
                    currentActiveWeaponReloadGraphic = graphicObj; //track so can stop                                       
                    break;

                case ABC_Controller.Weapon.WeaponGraphicType.WeaponBlockEffect:
                    startingPosition = weaponBlockEffectStartPosition;
                    positionOnObject = weaponBlockEffectPositionOnObject.GameObject;
                    positionOnTag = weaponBlockEffectPositionOnTag;
                    positionOffset = weaponBlockEffectAestheticsPositionOffset;
                    positionForwardOffset = weaponBlockEffectAestheticsPositionForwardOffset;
                    positionRightOffset = weaponBlockEffectAestheticsPositionRightOffset;
                    duration = weaponBlockEffectAestheticDuration;
                    delay = weaponBlockEffectAestheticDelay;
                    // Same random inactive pick as for reload; if the pool has nothing free, one
                    // more block effect is created and also added to the pool.
                    graphicObj = weaponBlockEffectPool
                        .Where(obj => !obj.activeInHierarchy)
                        .OrderBy(obj => (UnityEngine.Random.value))
                        .FirstOrDefault(); //returns first element (sense it is only one element. Similar to SingleorDefault?)
                    if (graphicObj == null)
                    {
                        graphicObj= CreateWeaponBlockEffectObjects(true);
                    }
                    // CreateWeaponBlockEffectObjects returns null when block aesthetics are
                    // disabled or no graphic is set, so the coroutine ends here without waiting or
                    // showing anything.
                    if (graphicObj == null)
                    {
                        yield break;
                    }
                    break;

               case WeaponGraphicType.WeaponParryEffect:
                    startingPosition = weaponParryEffectStartPosition;
                    positionOnObject = weaponParryEffectPositionOnObject.GameObject;
                    positionOnTag = weaponParryEffectPositionOnTag;
                    positionOffset = weaponParryEffectAestheticsPositionOffset;
                    positionForwardOffset = weaponParryEffectAestheticsPositionForwardOffset;
                    positionRightOffset = weaponParryEffectAestheticsPositionRightOffset;
                    duration = weaponParryEffectAestheticDuration;
                    delay = weaponParryEffectAestheticDelay;
                    // Parry effects follow the block pattern: a random inactive pooled object,
                    // otherwise one new object, and the coroutine stops if none could be obtained.
                    graphicObj = weaponParryEffectPool
                        .Where(obj => !obj.activeInHierarchy)
                        .OrderBy(obj => (UnityEngine.Random.value))
                        .FirstOrDefault(); //returns first element (sense it is only one element. Similar to SingleorDefault?)
                    if (graphicObj == null)
                    {
                        graphicObj= CreateWeaponParryEffectObjects(true);
                    }
                    if (graphicObj == null)
                    {
                        yield break;
                    }
                    break;
            }



            // The delay comes after the object is chosen but before any position is read, so the
            // graphic appears where the originator and its targets are once the delay ends rather
            // than where they were when the coroutine started.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            //m switched these from reference to trasnform.position to get vector3.. just in case
            Transform originatorTransform = Originator.transform;
            // This default is kept whenever a case below finds no anchor, for example OnObject
            // with no object set, OnTag with no matching object, Target with no target, or an
            // unrecognized starting position, so the graphic then appears at the originator's own
            // position without offsets.
            Vector3 position = originatorTransform.position;
            GameObject originatorObj = Originator.gameObject; 
            // Target, soft target and world target values are read from the originator at this
            // moment, after the delay.
            GameObject target= Originator.target;
            GameObject softTarget = Originator.softTarget;
            GameObject worldTargetObject = Originator.worldTargetObj;
            Vector3 worldTargetPosition = Originator.worldTargetPos;

            switch (startingPosition)
            {
                case StartingPosition.Self:
                    // Each case adds the flat offset plus the forward and right offsets along the
                    // anchor's own axes to the anchor's position. For example, an originator at
                    // (0,0,0) facing +z with offset (0,1,0), forward 5 and right 2 gives (2,1,5).
                    position = originatorTransform.position + positionOffset + (originatorTransform.forward * positionForwardOffset) +(originatorTransform.right *positionRightOffset);
                    originatorObj = Originator.gameObject;
                    break;

                case StartingPosition.OnObject:
                    if (positionOnObject != null)
                    {
                        Transform onObjectTransform = positionOnObject.transform;
                        position = onObjectTransform.position + positionOffset + (onObjectTransform.forward * positionForwardOffset) + (onObjectTransform.right * positionRightOffset);
                        originatorObj = onObjectTransform.gameObject;
                    }
                    break;

                case StartingPosition.OnTag:
                    // FindGameObjectWithTag searches the whole scene and returns one active object
                    // carrying the tag, or null when none matches.
                    GameObject tagObjectOnTag = GameObject.FindGameObjectWithTag(positionOnTag);
                    if (tagObjectOnTag != null)
                    {
                        Transform onTagTransform = tagObjectOnTag.transform;
                        position = onTagTransform.position + positionOffset + (onTagTransform.forward * positionForwardOffset) + (onTagTransform.right * positionRightOffset);
                        originatorObj = onTagTransform.gameObject;
                    }
                    break;

                case StartingPosition.OnSelfTag:
                    // The tag lookup goes through ABC_Utilities.TraverseObjectForTag with the
                    // originator passed in, instead of the scene-wide search used by OnTag.
                    GameObject tagObjectSelf = ABC_Utilities.TraverseObjectForTag(Originator, positionOnTag);
                    if (tagObjectSelf != null)
                    {
                        Transform onSelfTagTransform = tagObjectSelf.transform;
                        position = onSelfTagTransform.position + positionOffset + (onSelfTagTransform.forward * positionForwardOffset) + (onSelfTagTransform.right * positionRightOffset);
                        originatorObj = onSelfTagTransform.gameObject;
                    }
                    break;

                case StartingPosition.Target:
                    // A hard target wins; the soft target is only consulted when there is no
                    // target and auxiliarySoftTarget is true.
                    if (target != null)
                    {
                        Transform actualTargetTransform = target.transform;
                        position = actualTargetTransform.position + positionOffset + (actualTargetTransform.forward * positionForwardOffset) + (actualTargetTransform.right * positionRightOffset);
                    }
                    else if (auxiliarySoftTarget == true)
                    {
                        if (softTarget != null)
                        {
                            Transform softTargetTransform = softTarget.transform;
                            position = softTargetTransform.position + positionOffset + (softTargetTransform.forward * positionForwardOffset) + (softTargetTransform.right * positionRightOffset);
                        }
                    }
                    break;

                case StartingPosition.OnWorld:
                    if (worldTargetObject != null)
                    {
                        Transform worldOnObjectTransform = worldTargetObject.transform;
                        // World placement starts from the stored world target position, not the
                        // object's transform position, and only borrows the object's forward and
                        // right axes for the offsets; with no world target object the default
                        // position is kept.
                        position = worldTargetPosition + positionOffset + (worldOnObjectTransform.forward * positionForwardOffset) 
                            + (worldOnObjectTransform.right * positionRightOffset);
                    }
                    break;

                //FPS camera was adding left offset.. moved main camera to center and its ok. Oculus HMD doubled on each display..
                case StartingPosition.CameraCenter:
                    // Offsets follow the camera's axes, so a forward offset of 5 puts the graphic
                    // 5 units along the view direction.
                    Transform cameraTransform = Originator.Camera.transform;
                    position =  Originator.Camera.transform.position + positionOffset + (cameraTransform.forward * positionForwardOffset)
                        + (cameraTransform.right * positionRightOffset);
                    originatorObj = Originator.Camera.gameObject;
                    break;
                default:
                    // An unhandled starting position only writes to the entity's diagnostic log;
                    // the graphic is still shown at the default position.
                    Originator.AddToDiagnosticLog("Error: starting position for " + GraphicType.ToString() +"  graphic was not correctly determined.");
                    break;
            }

            graphicObj.transform.position = position;
            // Setting the world position first and then unparenting keeps the graphic at that
            // world position and stops it from following whatever it was attached to.
            graphicObj.transform.SetParent(null);
            graphicObj.SetActive(true);

            // A duration of zero skips the ABC_Utilities.PoolObject call, so the graphic stays
            // active after this coroutine ends; any other duration is handed to that call.
            if (duration != 0)
            {
                ABC_Utilities.PoolObject(graphicObj, duration);
            }

        }


        /// <summary>
        /// Start and stop an AnimationRunner animation/clip (preset types). Times parameters are in seconds
        /// </summary>
        /// <param name="ToggleType">Type of toggle</param>
        /// <param name="AnimationRunner">AnimationRunner component to use</param>
        /// <param name="AnimationType">Type of animation: start, stop, both</param>
        private void StartAndStopAnimationRunner(WeaponState ToggleType, ABC_AnimationsRunner AnimationRunner, WeaponAnimationType AnimationType = WeaponAnimationType.StartAndStop)
        {
            // Stays null for a state with no case below, or when the state's clip slot is empty,
            // and then nothing is played.
            AnimationClip animationClip = null;

            float speed = 1;
            float delay = 0f;
            float duration = 1;
            AvatarMask mask = null;
            // These three flags change only for Reload and CrossHairOverride; every other state
            // keeps override on and the other two off.
            bool overrideActiveAnimation = true;
            bool playOverSelf = false;
            bool overrideAllLowerPriority = false;

            switch (ToggleType)
            {
                case WeaponState.Equip:
                        animationClip = weaponEnableAnimationRunnerClip.AnimationClip;
                        speed = weaponEnableAnimationRunnerClipSpeed;
                        delay = weaponEnableAnimationRunnerClipDelay;
                        duration = weaponEnableAnimationRunnerClipDuration;
                        mask = weaponEnableAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.UnEquip:
                        animationClip = weaponDisableAnimationRunnerClip.AnimationClip;
                        speed = weaponDisableAnimationRunnerClipSpeed;
                        delay = weaponDisableAnimationRunnerClipDelay;
                        duration = weaponDisableAnimationRunnerClipDuration;
                        mask = weaponDisableAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.Drop:
                        animationClip = weaponDropAnimationRunnerClip.AnimationClip;
                        speed = weaponDropAnimationRunnerClipSpeed;
                        delay = weaponDropAnimationRunnerClipDelay;
                        duration = weaponDropAnimationRunnerClipDuration;
                        mask = weaponDropAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.Reload:
                        animationClip = reloadWeaponAnimationRunnerClip.AnimationClip;
                        speed = reloadWeaponAnimationRunnerClipSpeed;
                        delay = reloadWeaponAnimationRunnerClipDelay;
                        // Reload uses the weapon's reload duration rather than a separate clip
                        // duration, and may play over itself.
                        duration = weaponReloadDuration;
                        mask = reloadWeaponAnimationRunnerMask.AvatarMask;
                        playOverSelf = true;
                    break;

                case WeaponState.Block:
                        animationClip = weaponBlockAnimationRunnerClip.AnimationClip;
                        speed = weaponBlockAnimationRunnerClipSpeed;
                        delay = weaponBlockAnimationRunnerClipDelay;
                        duration = weaponBlockAnimationRunnerClipDuration;
                        mask = weaponBlockAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.UnBlock:
                        // UnBlock uses the same clip and settings as Block, so a Stop call for
                        // UnBlock ends the very clip that Block started.
                        animationClip = weaponBlockAnimationRunnerClip.AnimationClip;
                        speed = weaponBlockAnimationRunnerClipSpeed;
                        delay = weaponBlockAnimationRunnerClipDelay;
                        duration = weaponBlockAnimationRunnerClipDuration;
                        mask = weaponBlockAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.BlockReaction:
                        animationClip = weaponBlockReactionAnimationRunnerClip.AnimationClip;
                        speed = weaponBlockReactionAnimationRunnerClipSpeed;
                        delay = weaponBlockReactionAnimationRunnerClipDelay;
                        duration = weaponBlockReactionAnimationRunnerClipDuration;
                        // The block reaction plays its own clip but uses the block mask.
                        mask = weaponBlockAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.AttackReflected:
                        animationClip = weaponMeleeAttackReflectedAnimationRunnerClip.AnimationClip;
                        speed = weaponMeleeAttackReflectedAnimationRunnerClipSpeed;
                        delay = weaponMeleeAttackReflectedAnimationRunnerClipDelay;
                        duration = weaponMeleeAttackReflectedAnimationRunnerClipDuration;
                        mask = weaponMeleeAttackReflectedAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.Parry:
                        animationClip = weaponParryAnimationRunnerClip.AnimationClip;
                        speed = weaponParryAnimationRunnerClipSpeed;
                        delay = weaponParryAnimationRunnerClipDelay;
                        duration = weaponParryAnimationRunnerClipDuration;
                        mask = weaponParryAnimationRunnerMask.AvatarMask;
                    break;

                case WeaponState.CrossHairOverride:
                        animationClip = weaponCrosshairOverrideAnimationRunnerClip.AnimationClip;
                        speed = weaponCrosshairOverrideAnimationRunnerClipSpeed;
                        delay = weaponCrosshairOverrideAnimationRunnerClipDelay;
                        duration = weaponCrosshairOverrideAnimationRunnerClipDuration;
                        mask = weaponCrosshairOverrideAnimationRunnerMask.AvatarMask;
                    // The crosshair override does not restart itself while already running, may
                    // play over itself, and, when the weapon is not reloading, makes a Stop call
                    // interrupt whatever animation is current instead of ending only this clip.
                    overrideActiveAnimation = false;
                    playOverSelf = true;
                    if(IsReloading() == false)
                    {
                        overrideAllLowerPriority = true;
                    }

                    break;
            }
            // Both the clip and the runner must exist; otherwise the call does nothing for any
            // AnimationType.
            if (animationClip == null || AnimationRunner ==null)
            {
                return;
            }

            switch (AnimationType)
            {
                case WeaponAnimationType.StartAndStop:
                        // StartAndStop passes the duration along, so the runner handles the timed
                        // end itself.
                        AnimationRunner.PlayAnimation(animationClip, delay, speed, duration, mask, true);
                    break;

                case WeaponAnimationType.Start:
                    //To determine if should not start.. need to check both override and animation running using these parameters
                    //sense don't want to play on top.
                    if (AnimationRunner.IsAnimationRunning(animationClip) == false || (AnimationRunner.IsAnimationRunning(animationClip) == true && overrideActiveAnimation != false))
                    {
                        // The condition reduces to starting when the clip is not already running,
                        // or when the state allows overriding an active run; with
                        // overrideActiveAnimation false, as for the crosshair override, an already
                        // running clip is left alone.
                        AnimationRunner.StartAnimation(animationClip, delay, speed, mask, true, playOverSelf, false, null);
                    }
                    break;

                case WeaponAnimationType.Stop:
                    //changed over to interrupt version since no delays etc in bellow
                    //alt compensate for override as well as playing over self, if overrides and isn't currently being played, still turn on/off.
                    if(overrideAllLowerPriority == true)
                    {
                        // Interrupting ends whatever the runner is currently playing, even if it
                        // is a different clip.
                        AnimationRunner.InterruptCurrentAnimation();
                    }
                    else
                    {
                        // Ends only this clip, with zero passed as the second argument.
                        AnimationRunner.EndAnimation(animationClip, 0);
                    }

                    break;
            }
               
        }


        
        /// <summary>
        /// Start and stop an animator parameter (preset types). Pass in animator and animator parameters. Custom types! Times parameters are in seconds
        /// </summary>
        /// <param name="ToggleType">Type of toggle</param>
        /// <param name="Animator">Animator component to use</param>
        /// <param name="AnimationType">Type of animation: start, stop, both</param>
        private IEnumerator StartAndStopAnimation(WeaponState ToggleType, Animator Animator, WeaponAnimationType AnimationType = WeaponAnimationType.StartAndStop)
        {
            // Defaults are a trigger with an empty parameter name and a one second duration; Block
            // and UnBlock keep this one second duration because their cases do not set one.
            AnimatorParameterType animatorParameterType = AnimatorParameterType.Trigger;
            string animatorParameter = "";
            string onValue = "";
            string offValue = "";

            float duration = 1;

            switch (ToggleType)
            {
                case WeaponState.Equip:
                    animatorParameterType = weaponEnableAnimatorParameterType;
                    animatorParameter = weaponEnableAnimatorParameter;
                    onValue = weaponEnableAnimatorOnValue;
                    offValue = weaponEnableAnimatorOffValue;
                    duration = weaponEnableAnimatorDuration;
                    // Only Equip and UnEquip check the parameter through
                    // ABC_Utilities.AnimatorParameterExist; when that returns false the coroutine
                    // ends before setting anything, while other states rely on the empty-name and
                    // animator checks further down.
                    if (ABC_Utilities.AnimatorParameterExist(Animator, animatorParameter) == false)
                    {
                        yield break;
                    }
                    break;

                case WeaponState.UnEquip:
                    animatorParameterType = weaponDisableAnimatorParameterType;
                    animatorParameter = weaponDisableAnimatorParameter;
                    onValue = weaponDisableAnimatorOnValue;
                    offValue = weaponDisableAnimatorOffValue;
                    duration = weaponDisableAnimatorDuration;
                    if (ABC_Utilities.AnimatorParameterExist(Animator, animatorParameter) == false)
                    {
                        yield break;
                    }
                    break;

                case WeaponState.Drop:
                    animatorParameterType = weaponDropAnimatorParameterType;
                    animatorParameter = weaponDropAnimatorParameter;
                    onValue = weaponDropAnimatorOnValue;
                    offValue = weaponDropAnimatorOffValue;
                    duration = weaponDropAnimatorDuration;
                    break;

                case WeaponState.Reload:
                    animatorParameterType = reloadWeaponAnimatorParameterType;
                    animatorParameter = reloadWeaponAnimatorParameter;
                    onValue = reloadWeaponAnimatorOnValue;
                    offValue = reloadWeaponAnimatorOffValue;
                    // Reload uses the reload aesthetic duration as the time before the off value
                    // is applied.
                    duration = reloadWeaponAestheticDuration;
                    break;

                case WeaponState.Block:
                    animatorParameterType = weaponBlockAnimatorParameterType;
                    animatorParameter = weaponBlockAnimatorParameter;
                    onValue = weaponBlockAnimatorOnValue;
                    offValue = weaponBlockAnimatorOffValue;
                    break;

                // UnBlock uses the same parameter and values as Block, so which of on and off gets
                // applied depends only on the AnimationType the caller passes.
                case WeaponState.UnBlock:
                    animatorParameterType = weaponBlockAnimatorParameterType;
                    animatorParameter = weaponBlockAnimatorParameter;
                    onValue = weaponBlockAnimatorOnValue;
                    offValue = weaponBlockAnimatorOffValue;
                    break;

                case WeaponState.BlockReaction:
                    animatorParameterType = weaponBlockReactionAnimatorParameterType;
                    animatorParameter = weaponBlockReactionAnimatorParameter;
                    onValue = weaponBlockReactionAnimatorOnValue;
                    offValue = weaponBlockReactionAnimatorOffValue;
                    duration = weaponBlockReactionAnimatorDuration;
                    break;

                case WeaponState.AttackReflected:
                    animatorParameterType = weaponMeleeAttackReflectedAnimatorParameterType;
                    animatorParameter = weaponMeleeAttackReflectedAnimatorParameter;
                    onValue = weaponMeleeAttackReflectedAnimatorOnValue;
                    offValue = weaponMeleeAttackReflectedAnimatorOffValue;
                    duration = weaponMeleeAttackReflectedAnimatorDuration;
                    break;

                case WeaponState.Parry:
                    animatorParameterType = weaponParryAnimatorParameterType;
                    animatorParameter = weaponParryAnimatorParameter;
                    onValue = weaponParryAnimatorOnValue;
                    offValue = weaponParryAnimatorOffValue;
                    duration = weaponParryAnimatorDuration;
                    break;

                case WeaponState.CrossHairOverride:
                    animatorParameterType = weaponCrosshairOverrideAnimatorParameterType;
                    animatorParameter = weaponCrosshairOverrideAnimatorParameter;
                    onValue = weaponCrosshairOverrideAnimatorOnValue;
                    offValue = weaponCrosshairOverrideAnimatorOffValue;
                    duration = weaponCrosshairOverrideAnimatorDuration;
                    break;
            }

            // For Start and StartAndStop the on value is applied only when a parameter name is set
            // and the Animator exists on an active object; otherwise the coroutine ends here,
            // skipping the off step as well.
            if (AnimationType == WeaponAnimationType.StartAndStop || AnimationType == WeaponAnimationType.Start)
            {
                if (animatorParameter == "" || Animator == null || Animator.gameObject.activeInHierarchy == false)
                {
                    yield break;
                }

                //set animation to on
                switch (animatorParameterType)
                {
                    case AnimatorParameterType.Float:
                        // float.Parse and int.Parse use the current culture and throw
                        // FormatException on text that does not parse, such as an empty on value
                        // for a Float parameter.
                        Animator.SetFloat(animatorParameter, float.Parse(onValue));
                        break;
                    case AnimatorParameterType.integer:
                        Animator.SetInteger(animatorParameter, int.Parse(onValue));
                        break;
                    case AnimatorParameterType.Bool:
                        // The log only warns; bool.Parse still runs, and it accepts any letter
                        // case such as "true" but throws FormatException for other text like
                        // "yes".
                        if (onValue != "True" && onValue != "False")
                        {
                            Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                        }
                        Animator.SetBool(animatorParameter, bool.Parse(onValue));
                        break;
                    case AnimatorParameterType.Trigger:
                        Animator.SetTrigger(animatorParameter);
                        break;
                }
            }

            // Only StartAndStop waits between on and off. For example, a Bool parameter with on
            // "True", off "False" and duration 2 is set true, held for two seconds, then set
            // false; with duration 0 it is set true and false within the same step.
            if (duration > 0 && AnimationType == WeaponAnimationType.StartAndStop)
            {
                yield return new WaitForSeconds(duration);
            }

            if (AnimationType == WeaponAnimationType.StartAndStop || AnimationType == WeaponAnimationType.Stop)
            {
                // The off step needs a parameter name, an Animator and a non-empty off value;
                // unlike the on step it does not require the Animator's object to be active.
                if (animatorParameter != "" && Animator != null && offValue != "")
                {
                    //set animation to off
                    switch (animatorParameterType)
                    {
                        // Triggers have no off value to set, so nothing happens for them here.
                        case AnimatorParameterType.Trigger:
                            break;
                        case AnimatorParameterType.Float:
                            Animator.SetFloat(animatorParameter, float.Parse(offValue));
                            break;
                        case AnimatorParameterType.integer:
                            Animator.SetInteger(animatorParameter, int.Parse(offValue));
                            break;
                        case AnimatorParameterType.Bool:
                            if (offValue != "True" && offValue != "False")
                            {
                                Debug.Log("Animation unable to start for Boolean type - Make sure on and off are True/False values");
                            }
                            Animator.SetBool(animatorParameter, bool.Parse(offValue));
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Handler for adding or removing abilities based on weapon toggle type
        /// </summary>
        /// <param name="Originator">Entity doing toggle</param>
        /// <param name="WeaponToggleType">Type being toggled</param>
        private void AbilitiesToggleHandler(ABC_IEntity Originator, WeaponState WeaponToggleType)
        {
            // Only Equip and Drop change abilities; UnEquip leaves them as they are.
            switch (WeaponToggleType)
            {
                case WeaponState.Equip:
                    // Listed abilities are enabled first, then one of two cleanup modes may
                    // disable others, with the first mode taking precedence when both flags are
                    // set.
                    if (enableAbilitiesWhenEquipped == true)
                    {
                        //loop through enabled ability IDs
                        foreach (int abilityID in enableAbilityIDs)
                        {
                            Originator.EnableAbility(abilityID);
                        }
                        // Disables every current ability whose ID is not in enableAbilityIDs; the
                        // IDs are collected into a list before the loop, so the loop walks a fixed
                        // snapshot taken before any ability is disabled.
                        if (disableAllOtherAbilitiesNotListed == true) //disable all others not enabled, if set
                        {
                            //loop through current abilities, for those not enabled by weapon, disable them

                            foreach (int abilityID in Originator.CurrentAbilities
                                .Where(a => (enableAbilityIDs.Contains(a.abilityID) == false))
                                .Select(a => a.abilityID).ToList())
                            {
                                Originator.DisableAbility(abilityID);
                            }
                        }
                        else if (disableAllAbilitiesLinkedToOtherWeapons == true)
                        {
                            //loop through current abilities, for those not enabled by weapon, disable them if linked to another weapon
                            foreach (int abilityID in Originator.CurrentAbilities
                                .Where(a => (enableAbilityIDs.Contains(a.abilityID) == false))
                                .Select(a => a.abilityID).ToList())
                            {
                                //check if any other weapons have the abilityID in their justified list
                                if (Originator.AllWeapons.Where(w => w.enableAbilityIDs.Contains(abilityID)).ToList().Count() > 0)
                                {
                                    // An unlisted ability is disabled only if some weapon in
                                    // AllWeapons lists it for enabling. For example, with this
                                    // weapon listing 1 and another listing 2, a current ability 2
                                    // is disabled while an ability 3 listed by no weapon is kept.
                                    Originator.DisableAbility(abilityID);
                                }
                            }
                        }

                    }

                    // This block runs after the enable block, so an ID in both lists ends up
                    // disabled, and enableAllOtherAbilitiesNotListed can re-enable abilities the
                    // enable block just disabled.
                    if (disableAbilitiesWhenEquipped == true)
                    {
                        //loop through disabled ability IDs
                        foreach (int abilityID in disableAbilityIDs)
                        {
                            Originator.DisableAbility(abilityID);
                        }
                        // Enables every current ability whose ID is not in disableAbilityIDs,
                        // again over a snapshot list built before the loop.
                        if (enableAllOtherAbilitiesNotListed == true) //enable all others not disabled, if set
                        {
                            //loop through current abilities, for those not disabled by weapon, enable them

                            foreach (int abilityID in Originator.CurrentAbilities
                                .Where(a => (disableAbilityIDs.Contains((a.abilityID)) == false))
                                .Select(a => a.abilityID).ToList())
                            {
                                Originator.EnableAbility(abilityID);
                            }
                        }
                    }

                    break;

                case WeaponState.UnEquip:
                    break;

                case WeaponState.Drop:
                    //loop through enabled ability IDs
                    if(weaponDropActionApplyToWeaponEnableAbilities==true)
                    {
                        foreach (int abilityID in enableAbilityIDs)
                        {
                            // DisableWeapon disables each listed ability and DeleteWeapon deletes
                            // it; any other drop action leaves abilities untouched.
                            if (weaponDropAction == WeaponDropAction.DisableWeapon)
                            {
                                Originator.DisableAbility(abilityID);
                            }
                            else if (weaponDropAction == WeaponDropAction.DeleteWeapon)
                            {
                                Originator.DeleteAbility(abilityID);
                            }
                        }
                    }
                    break;


            }
        }
    }
}
