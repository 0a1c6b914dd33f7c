/*
 * Holds the ABC_Ability methods that retune an ability's targeting for a chosen game type, report
 * its details, key and cooldown, switch it on and off, and equip or unequip it as a scroll
 * ability. Enable and Disable toggle abilityEnabled. Enable can also disable the ability again
 * after enableDuration seconds, and both share scrollAbilityAesthetic with the scroll coroutines.
 * InitialiseScrollAbility and DeinitializeScrollAbility are coroutines that update the owner's
 * GUI, play start and end animations on the entity, scroll graphic and weapons, and raise set or
 * unset events. The first of them also sizes the ammo clip on first equip, and AdjustAmmo and
 * GetAmmoCount then keep the clip and reserve counts in step. Object destruction and background
 * reloads are started as coroutines on ABC_Utilities.mbSurrogate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TiltFive;

// all things visual are: models, meshes, skinned meshes, particle systems, trails, line renderers, light sources and light beams


// Data Containers
public partial class ABC_Ability
{

    //===================================
    //======== GLOBAL SETTINGS ==========
    //===================================
    #region Global Settings

        public void ConvertToGameType( ABC_GlobalPortal.GameType GameType )
        {
            // SELF and NOTRAVEL abilities are not affected
            if ( this.travelType == TravelType.None || this.travelType == TravelType.Self || ( this.travelType == TravelType.NoTravel && this.abilityType != AbilityType.Melee ) || this.travelType == TravelType.CustomScript || this.travelType == TravelType.NearestTag )
                return;

            // Only travel types not excluded above reach this switch. In each case a ToWorld
            // ability only gets abilityBeforeTarget set, and every other ability is split into
            // melee and non-melee handling.
            switch ( GameType )
            {
                case ABC_GlobalPortal.GameType.Action:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        // global ability, turn it toward abilities and other objects first
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // non-melee
                        if ( this.abilityType != AbilityType.Melee )
                        {
                            // Non-melee abilities are switched to SelectedTarget travel with soft
                            // targeting. When nothing is selected they still travel, facing the
                            // current direction.
                            this.travelType = TravelType.SelectedTarget;
                            this.noTargetStillTravel = true;
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CurrentDirection;
                            this.abilityBeforeTarget = false;

                            // A zero height offset is raised to 1.21. The FPS and TPS cases below
                            // set exactly 1.21 back to 0, so converting to Action and then to FPS
                            // takes an offset of 0 to 1.21 and back to 0. A hand-set value such as
                            // 0.8 is left alone by both.
                            if ( this.selectedTargetOffset.y == 0 )
                                this.selectedTargetOffset.y = 1.21f;
                        }
                        else // melee ability
                        {
                            // is this melee range?
                            if ( !useRange )
                                noTargetStillTravel = true;

                            // Melee keeps its travel type and range settings and only gets soft
                            // targeting and facing flags. The flag to travel without a target is
                            // set above only when useRange is off.
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CurrentDirection;
                        }
                    }
                }
                break;
                case ABC_GlobalPortal.GameType.FPS:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // non-melee
                        if ( this.abilityType != AbilityType.Melee )
                        {
                            // Non-melee abilities aim at the crosshair instead of a selected
                            // target. Target rotation, continuous turning and the crosshair
                            // override are therefore all switched off.
                            this.travelType = TravelType.Crosshair;
                            this.rotateToSelectedTarget = false;
                            this.abilityBeforeTarget = false;
                            this.continuouslyTurnToDestination = false;
                            this.requireCrossHairOverride = false;

                            // turn down the offset if it's change; otherwise the projectile will aim towards the ground
                            if ( this.selectedTargetOffset.y == 1.21f )
                                this.selectedTargetOffset.y = 0;
                            
                        }
                        else // melee
                        {
                            // melee abilities are relative to camera direction
                            this.noTargetStillTravel = true;
                            // Melee soft-targets but faces the camera centre instead of rotating
                            // toward a selected target.
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = false;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CameraCenter;
                        }
                    }
                }
                break;
                case ABC_GlobalPortal.GameType.TPS:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        // global ability, turn it toward abilities and other objects first
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // non-melee
                        if ( this.abilityType != AbilityType.Melee )
                        {
                            // As in FPS, non-melee travels to the crosshair. Unlike FPS,
                            // rotateToSelectedTarget and requireCrossHairOverride are left as they
                            // were.
                            this.travelType = TravelType.Crosshair;
                            this.abilityBeforeTarget = false;
                            this.continuouslyTurnToDestination = false;

                            // calculate destination from crosshair regardless how far from source the target is; old behaviour
                            this.crossHairRaycastReturnDistancePointOnly = true;

                            // turn down the offset if it's change; otherwise the projectile will aim towards the ground
                            if ( this.selectedTargetOffset.y == 1.21f )
                                this.selectedTargetOffset.y = 0;

                        }
                        else // melee
                        {
                            // melee abilities are relative to camera direction
                            this.noTargetStillTravel = true;
                            // Differs from FPS melee only in keeping rotateToSelectedTarget on.
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CameraCenter;
                        }
                    }
                }
                break;
                case ABC_GlobalPortal.GameType.RPGMMO:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        // global ability, turn it toward abilities and other objects first
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // if height offset is zero, it should be taken into account
                        if ( this.selectedTargetOffset.y == 0 )
                            this.selectedTargetOffset.y = 1.21f;

                            // melee
                            if ( this.abilityType == AbilityType.Melee )
                        {
                            // Melee is turned into a projectile that homes on the selected target.
                            // It must have a target, affects only that target, and can be cast
                            // only between 0 and 7 on targets tagged Enemy. Because abilityType
                            // changes here, a later call treats the ability as non-melee.
                            this.abilityType = AbilityType.Projectile;
                            this.travelType = TravelType.SelectedTarget;
                            this.noTargetStillTravel = false;
                            this.auxiliarySoftTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CurrentDirection;
                            this.rotateToSelectedTarget = true;
                            this.affectOnlyTarget = true;
                            this.continuouslyTurnToDestination = true;
                            this.targetTravel = false;
                            this.useRange = true;
                            this.selectedTargetRangeGreaterThan = 0;
                            this.selectedTargetRangeLessThan = 7;
                            this.selectedTargetRestrictTargets = true;
                            // The Contains check stops the Enemy tag from being added twice when
                            // the conversion runs more than once.
                            if ( !this.selectedTargetOnlyCastOnTag.Contains( "Enemy" ) )
                                this.selectedTargetOnlyCastOnTag.Add( "Enemy" );
                        }
                            else // non-melee
                        {
                            // Non-melee keeps its type but now needs a selected target and keeps
                            // turning toward it while travelling.
                            this.travelType = TravelType.SelectedTarget;
                            this.noTargetStillTravel = false;
                            this.auxiliarySoftTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.CurrentDirection;
                            this.abilityBeforeTarget = false;
                            this.rotateToSelectedTarget = true;
                            this.affectOnlyTarget = true;
                            this.continuouslyTurnToDestination = true;
                        }
                    }
                }
                break;
                case ABC_GlobalPortal.GameType.MOBA:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        // global ability, turn it toward abilities and other objects first
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // melee abilities are relative to position of the mouse
                        if ( this.abilityType == AbilityType.Melee )
                        {
                            // Melee faces the mouse position when it has no target.
                            this.noTargetStillTravel = true;
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.MousePosition;
                        }
                        else // non-melee
                        {
                            // Non-melee travels to the mouse target with the forward direction's Y
                            // locked. Setting abilityBeforeTarget on is the only difference from
                            // the TopDownAction case below.
                            this.travelType = TravelType.MouseTarget;
                            this.abilityBeforeTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.mouseForwardLockY = true;
                            this.continuouslyTurnToDestination = false;

                            // click target is on the ground, set default height offset is not it's manually overriden
                            if ( this.selectedTargetOffset.y == 0 )
                                this.selectedTargetOffset.y = 1.21f;
                        }
                    }
                }
                break;
                case ABC_GlobalPortal.GameType.TopDownAction:
                {
                    if ( this.travelType == TravelType.ToWorld )
                    {
                        // global ability, turn it toward abilities and other objects first
                        this.abilityBeforeTarget = true;
                    }
                    else
                    {
                        // melee abilities are relative to position of the mouse
                        if ( this.abilityType == AbilityType.Melee )
                        {
                            this.noTargetStillTravel = true;
                            this.auxiliarySoftTarget = true;
                            this.rotateToSelectedTarget = true;
                            this.noTargetRotateBehaviour = AbilityNoTargetRotateBehaviour.MousePosition;
                        }
                        else // non-melee
                        {
                            // Same as the MOBA non-melee setup except that abilityBeforeTarget is
                            // off.
                            this.travelType = TravelType.MouseTarget;
                            this.abilityBeforeTarget = false;
                            this.rotateToSelectedTarget = true;
                            this.mouseForwardLockY = true;
                            this.continuouslyTurnToDestination = false;

                            // click target is on the ground, set default height offset if it's not manually overriden
                            if ( this.selectedTargetOffset.y == 0 )
                                this.selectedTargetOffset.y = 1.21f;
                        }
                    }
                }
                break;
                // Any other game type returns with the ability unchanged.
                default:
                return;
            }
        }

        /// <summary>
        /// Builds a new name-to-text map on each call. The mana cost is cast to int, so 12.7 shows
        /// as 12, and Recast comes from GetAbilityRecast for the given originator.
        /// </summary>
        public Dictionary< string, string > GetAbilityDetails( ABC_IEntity Originator )
        {
            Dictionary< string, string > Details = new Dictionary< string, string >();
            Details.Add( "Name", this.name );
            Details.Add( "Description", this.description );
            Details.Add( "Mana", ( (int)this.manaCost ).ToString() );
            Details.Add( "Recast", GetAbilityRecast( Originator ).ToString() );
            return Details;
        }

        /// <summary>
        /// Coroutine that enables the ability after an optional delay and, when enableDuration is
        /// non-zero, calls Disable that many seconds later. With a delay of 2 and an enableDuration
        /// of 5, the ability is enabled at 2 seconds and disabled at 7. It only runs when started
        /// with StartCoroutine.
        /// </summary>
        public IEnumerator Enable( float delay = 0, ABC_IEntity Originator = null )
        {
            // A zero or negative delay skips the wait, so the ability is enabled straight away.
            if ( delay > 0 )
                yield return new WaitForSeconds( delay );

            this.abilityEnabled = true;
            // The activation graphic is kept in scrollAbilityAesthetic so Disable can destroy it
            // later. It is only made when an originator is given.
            if ( Originator != null && this.scrollAbility )
                yield return scrollAbilityAesthetic = ActivateGraphic( Originator, AbilityGraphicType.ScrollAbilityActivation, true );

            // A zero enableDuration leaves the ability enabled with no timed Disable.
            if ( this.enableDuration == 0 )
                yield break;

            yield return new WaitForSeconds( this.enableDuration );
            // The same originator is passed on so Disable can swap scroll abilities or destroy the
            // graphic.
            Disable( Originator );
        }

        /// <summary>
        /// Clears abilityEnabled in every path. For a scroll ability it first does one of two
        /// things. If this is the originator's current scroll ability and more than one exists, it
        /// moves to the next one. Otherwise it destroys the stored activation graphic.
        /// </summary>
        public void Disable( ABC_IEntity Originator = null )
        {
            if ( this.scrollAbility )
            {
                if ( Originator != null && IsCurrentScrollAbilityFor( Originator ) && Originator.ScrollAbilityCount() > 1 )
                {
                    Originator.EquipNextScrollAbility( false );
                }
                else if ( this.scrollAbilityAesthetic != null )
                {
                    // Destruction is started on ABC_Utilities.mbSurrogate, as everywhere in this
                    // file.
                    ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( this.scrollAbilityAesthetic ) );
                }
            }
                
            this.abilityEnabled = false;
        }

        /// <summary>
        /// Schedules destruction of every pooled object list by list, then empties each list,
        /// leaving the pools ready for CreateObjectPools to fill again.
        /// </summary>
        public void ClearObjectPools()
        {
            // main ability object
            foreach ( GameObject abilityObject in this.abilityPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( abilityObject ) );
            // Clearing has to come after the foreach, because changing a List while enumerating it
            // throws InvalidOperationException.
            this.abilityPool.Clear();

            // initiating
            foreach ( GameObject initiatingAesthetic in this.initiatingPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( initiatingAesthetic ) );
            this.initiatingPool.Clear();

            // scroll activate
            foreach ( GameObject scrollActivateAesthetic in this.scrollActivatePool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( scrollActivateAesthetic ) );
            this.scrollActivatePool.Clear();

            // reloading
            foreach ( GameObject reloadAbilityAesthetic in this.reloadAbilityPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( reloadAbilityAesthetic ) );
            this.reloadAbilityPool.Clear();

            // preparing
            foreach ( GameObject preparingAesthetic in this.preparingPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( preparingAesthetic ) );
            this.preparingPool.Clear();

            // projectile  to start
            foreach ( GameObject projectileToStart in this.projectileToStartPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( projectileToStart ) );
            this.projectileToStartPool.Clear();

            // ability end
            foreach ( GameObject abilityEndObject in this.abEndPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( abilityEndObject ) );
            this.abEndPool.Clear();

            // spawned objects
            foreach ( GameObject spawnedObject in this.spawnPool )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( spawnedObject ) );
            this.spawnPool.Clear();

            // effects (person effect, accumulative, environment effect)
            foreach ( Effect effect in this.effects )
                foreach ( GameObject effectPooled in effect.effectPool )
                    ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( effectPooled ) );

            // clear object storage keeping in mind global effects
            foreach ( Effect effect in this.effects )
            {
                
                // Effects with no global effect clear their own pool. For an effect tied to a
                // global effect, the pools of every effect in globalEffect.ElementEffects are
                // cleared instead.
                if ( effect.globalEffect == null )
                    effect.effectPool.Clear();
                else
                {
                    effect.globalEffect.ElementEffects.ForEach( ( Effect globEffect ) =>
                    {
                        // This second pass runs only after the loop above has scheduled every
                        // effect's pooled objects for destruction.
                        globEffect.effectPool.Clear();
                    } );
                }
            }
        }

        /// <summary>
        /// Creates all object pools.
        /// </summary>
        public void CreateObjectPools()
        {
            // reloading
            this.CreateReloadingObjects( false );

            // scroll activate
            this.CreateScrollActivateObjects( false );

            // preparing to cast
            this.CreatePreparingObjects( false );

            // projectile to start
            this.CreateProjectileToStartObjects( false );

            // channeling
            this.CreateInitiatingObjects( false );

            // main ability object
            this.CreateAbilityObjects( false );

            // indicator ability object
            this.CreateAbilityIndicatorObjects();

            // end cast
            this.CreateAbilityEndObjects( false );

            // effects
            this.CreateEffectObjects();

            // spawned objects
            this.CreateSpawnedObjects( false );
        }

        /// <summary>
        /// Enable and link triggers in the AbilityLink list.  Check both settings for the ability
        /// and Entity.
        /// </summary>
        /// <param name="Originator">Entity that owns the ability.</param>
        public void AbilityTriggerLinkSetup( ABC_IEntity Originator )
        {
            // must permit triggering of linked abilities through input
            if ( !this.enableAbilityTriggerLinks || Originator == null )
                return;

            // set keys of the linked abilities to the same as our trigger
            this.triggerLinkAbilityIDs.Where( a => a != this.abilityID ).ToList().ForEach( ( int abilityID ) =>
            {
                // Linked IDs equal to this ability's own ID are filtered out first, so only other
                // abilities receive its trigger. keyInputType decides whether that trigger is the
                // KeyCode or the button name.
                if ( this.keyInputType == InputType.Key )
                    Originator.SetAbilityKey( abilityID, this.key );
                else
                    Originator.SetAbilityKey( abilityID, this.keyButton );
            } );
        }

        /// <summary>
        /// Sets a keyboard trigger and switches keyInputType to Key. When an originator is given
        /// and trigger links are on, the same key goes to every linked ability other than this one.
        /// </summary>
        public void SetKey( KeyCode Key, ABC_IEntity Originator = null )
        {
            this.keyInputType = InputType.Key;
            this.key = Key;

            // Without an originator, or with links off, only this ability's own key changes.
            if ( Originator == null || !this.enableAbilityTriggerLinks )
                return;

            this.triggerLinkAbilityIDs.Where( a => a != this.abilityID ).ToList().ForEach( ( int abilityID ) =>
            {
                Originator.SetAbilityKey( abilityID, Key );
            } );
        }

        /// <summary>
        /// Button-name version of the KeyCode overload above; it switches keyInputType to Button.
        /// </summary>
        public void SetKey( string KeyButton, ABC_IEntity Originator = null )
        {
            this.keyInputType = InputType.Button;
            this.keyButton = KeyButton;

            if ( Originator == null || !this.enableAbilityTriggerLinks )
                return;

            this.triggerLinkAbilityIDs.Where( a => a != this.abilityID ).ToList().ForEach( ( int abilityID ) =>
            {
                Originator.SetAbilityKey( abilityID, KeyButton );
            } );
        }

        /// <summary>
        /// Combo abilities return their keys joined with spaces, so a combo of Q then E gives "Q
        /// E". Other abilities return the key name or the button string, depending on keyInputType.
        /// </summary>
        public string GetKey()
        {
            if ( this.triggerType == TriggerType.InputCombo )
                return String.Join( " ", this.keyInputCombo.Select( k => k.ToString() ).ToArray() );
            else
            {
                if ( this.keyInputType == InputType.Key )
                    return this.key.ToString();
                else
                    return this.keyButton;
            }
        }

        /// <summary>
        /// Returns a new empty list for InputNoKeys. Otherwise it returns the stored list itself,
        /// so any change a caller makes to it also changes this ability's combo.
        /// </summary>
        public List< KeyCode > GetKeyInputCombo()
        {
            if ( this.triggerType == TriggerType.InputNoKeys )
                return new List< KeyCode >();
            else
                return this.keyInputCombo;
        }

        /// <summary>
        /// Returns <c>true</c> if the ability has been enabled; <c>false</c> otherwise.
        /// </summary>
        /// <returns>Enabled status.</returns>
        public bool isEnabled()
        {
            return this.abilityEnabled;
        }

        /// <summary>
        /// Returns <c>true</c> if the ability is enabled and not on cooldown.  This means it can be
        /// cast by the player; <c>false</c> otherwise.
        /// </summary>
        /// <returns>State of readiness of ability to execute.</returns>
        public bool isPrimed()
        {
            // A toggled ability is not primed, even when it is enabled and off cooldown.
            if ( this.abilityEnabled && !this.abilityOnCooldown && !isToggled() )
                return true;
            else
                return false;
        }

        public bool IsAScrollAbility()
        {
            if ( scrollAbility )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Needs both enabled and scroll to be true; InitialiseScrollAbility uses this as its entry
        /// check.
        /// </summary>
        public bool IsAnEnabledScrollAbility()
        {
            if ( abilityEnabled && scrollAbility )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Both this and EnableCollisionTriggerPressed check a plain press through ButtonPressed,
        /// for player one only.
        /// </summary>
        public bool ScrollQuickKeyPressed()
        {
            return this.ButtonPressed( AbilityButtonPressState.ScrollQuickKey, AbillityButtonPressType.Press, PlayerIndex.One );
        }

        public bool EnableCollisionTriggerPressed()
        {
            return this.ButtonPressed( AbilityButtonPressState.CollisionEnabledAfterTrigger, AbillityButtonPressType.Press, PlayerIndex.One );
        }

        /// <summary>
        /// Coroutine run when this ability becomes an originator's scroll ability. It does nothing
        /// unless the ability is an enabled scroll ability. It then blocks activation, sets up the
        /// clip on first use, shows the icon and ammo, plays the activation animations and waits
        /// for them, raises the set event and may start a reload.
        /// </summary>
        public IEnumerator InitialiseScrollAbility( ABC_IEntity Originator, bool ActivateAesthetic = true )
        {
            if ( Originator == null || !IsAnEnabledScrollAbility() )
                yield break;
                
            // Blocks ability activation on the originator for scrollSwapDuration seconds.
            Originator.TemporarilyDisableAbilityActivation( this.scrollSwapDuration );

            // debugging
            if ( Originator.LogInformationAbout( LoggingType.ScrollAbilityEquip ) )
            {
                Originator.AddToAbilityLog( this.name + " has been equipped" );
            }

            // The clip is split from ammoCount only while currentAmmoClipCount is -1, and this
            // block replaces that with the computed count. For example, ammoCount 25 with clipSize
            // 10 gives a clip of 10 and a reserve of 15 when reloadFillClip is on. With it off,
            // the clip gets 25 % 10 = 5 and the reserve keeps 20.
            if ( this.useReload && this.currentAmmoClipCount == -1 )
            {
                // default value to prevent crash
                if ( this.clipSize == 0 )
                    this.clipSize = 1;

                // after equipping a scroll ability, determine how many projectiles are in the clip
                if ( this.ammoCount == 0 )
                    this.currentAmmoClipCount = 0;
                else if ( this.ammoCount >= this.clipSize && this.reloadFillClip )
                    this.currentAmmoClipCount = this.clipSize;
                else
                {
                    // The clipSize guard above keeps this modulo from dividing by zero. A
                    // remainder of 0, as in 20 % 10, takes a full clip instead. Ammo below
                    // clipSize, such as 3 with clipSize 10, puts all 3 in the clip whatever
                    // reloadFillClip says.
                    this.currentAmmoClipCount = this.ammoCount % this.clipSize;

                    // make sure you have some ammo in the clip
                    if ( this.currentAmmoClipCount == 0 )
                        this.currentAmmoClipCount = this.clipSize;
                }

                // Whatever went into the clip is taken from the reserve, so for a non-negative
                // starting ammoCount the clip plus the reserve equals the starting amount.
                this.ammoCount -= this.currentAmmoClipCount;
            }

            // display GUI image
            this.DisplayIcon( Originator.abilityImageGUI, true );

            // update ammo display; in most settings will be hidden
            this.DisplayAmmoOnGUI( Originator.abilityAmmoGUI, true );

            // scroll ability aesthetic
            if ( this.useScrollAbilityAesthetics == true )
            {
                // The graphic is stored in scrollAbilityAesthetic, which Disable and
                // DeinitializeScrollAbility later destroy. The animations and the wait below run
                // only when ActivateAesthetic is true.
                yield return scrollAbilityAesthetic = ActivateGraphic( Originator, AbilityGraphicType.ScrollAbilityActivation, !ActivateAesthetic );
                
                // wait only if activate aesthetics have changed
                if ( ActivateAesthetic )
                {
                    // these methods determine whether to perform and what to play
                    if ( this.scrollAbilityAnimationRunnerOnEntity == true )
                    {
                        this.StartAnimationRunner( AbilityAnimationState.ScrollActivate, Originator.animationRunner );
                    }

                    if ( this.scrollAbilityAnimationRunnerOnScrollGraphic == true )
                    {
                        // The scroll graphic's runner falls back to the originator's current
                        // scroll ability when this ability has none of its own.
                        this.StartAnimationRunner( AbilityAnimationState.ScrollActivate, GetCurrentScrollAbilityAnimationRunner( Originator ) );
                    }

                    if ( this.scrollAbilityAnimationRunnerOnWeapon == true )
                    {
                        // Every animation runner on the originator's equipped weapons plays the
                        // activation state.
                        Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach( ( ABC_AnimationsRunner ar ) =>
                        {
                            this.StartAnimationRunner( AbilityAnimationState.ScrollActivate, ar );
                        } );
                    }

                    if ( scrollAbilityAnimateOnEntity == true )
                    {
                        // Animator states play on the originator's animator, on the scroll
                        // graphic's animator with the same fallback, and on each equipped weapon's
                        // animator.
                        this.StartAnimation( AbilityAnimationState.ScrollActivate, Originator.animator );
                    }

                    if ( scrollAbilityAnimateOnScrollGraphic == true )
                    {
                        this.StartAnimation( AbilityAnimationState.ScrollActivate, GetCurrentScrollAbilityAnimator( Originator ) );
                    }

                    if ( scrollAbilityAnimateOnWeapon == true )
                    {
                        Originator.GetCurrentEquippedWeaponAnimators().ForEach( ( Animator a ) =>
                        {
                            this.StartAnimation( AbilityAnimationState.ScrollActivate, a );
                        } );
                    }

                    // recalculate ability duration; ability's duration should be big enough to finish with aesthetics
                    float animationRunnerDuration = ( scrollAbilityAnimationRunnerClip.AnimationClip != null ? this.scrollAbilityAnimationRunnerClipDuration : 0 ) + this.scrollAbilityAnimationRunnerClipDelay;
                    // A runner waits for its clip duration plus its delay, or only the delay when
                    // there is no clip. An animator adds its duration only when a parameter is
                    // named.
                    float animatorDuration = ( this.scrollAbilityAnimatorParameter != string.Empty ? this.scrollAbilityAnimatorDuration : 0 );
                    bool animationRunnerComplete = scrollAbilityAnimationRunnerClip.AnimationClip == null;
                    // A part with nothing to play starts out complete, so the loop never calls End
                    // for it.
                    bool animatorComplete = this.scrollAbilityAnimatorParameter == string.Empty;
                    // The loop runs for the longer of the two waits.
                    float remainingDuration = Mathf.Max( animationRunnerDuration, animatorDuration );

                    // Each pass waits at most one second, or less when a wait under one second is
                    // pending, then counts both waits and the remainder down by one. For example,
                    // a runner wait of 3 with no animator parameter waits 1 second three times.
                    // The runner animations end after the third pass, and the loop then exits.
                    while ( remainingDuration > 0 )
                    {
                        // When the shorter wait has a positive time under one second left, exactly
                        // that time is slept so that part can end promptly.
                        if ( Mathf.Min( animationRunnerDuration, animatorDuration ) > 0 && Mathf.Min( animationRunnerDuration, animatorDuration ) < 1 )
                            yield return new WaitForSeconds( Mathf.Min( animationRunnerDuration, animatorDuration ) );
                        else if ( remainingDuration < 1 )
                            yield return new WaitForSeconds( remainingDuration );
                        else
                            yield return new WaitForSeconds( 1 );

                        // Both counters drop by a whole second whatever the wait was, so after a
                        // short wait they go negative. The <= 0 checks below still catch them.
                        animationRunnerDuration--;
                        animatorDuration--;

                        // Each group of End calls fires only once, guarded by its complete flag.
                        // The calls mirror the start calls above for the entity, the scroll
                        // graphic and the weapons.
                        if ( animationRunnerDuration <= 0 && !animationRunnerComplete )
                        {
                            animationRunnerComplete = true;

                            // these methods determine whether to perform and what to play
                            if ( scrollAbilityAnimationRunnerOnEntity == true )
                            {
                                this.EndAnimationRunner( AbilityAnimationState.ScrollActivate, Originator.animationRunner );
                            }

                            if ( scrollAbilityAnimationRunnerOnScrollGraphic == true )
                            {
                                this.EndAnimationRunner( AbilityAnimationState.ScrollActivate, GetCurrentScrollAbilityAnimationRunner( Originator ) );
                            }

                            if ( scrollAbilityAnimationRunnerOnWeapon == true )
                            {
                                Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach( ( ABC_AnimationsRunner ar ) =>
                                {
                                    this.EndAnimationRunner( AbilityAnimationState.ScrollActivate, ar );
                                } );
                            }
                        }

                        // Animator end calls follow the same once-only pattern as the runner block
                        // above.
                        if ( animatorDuration <= 0 && !animatorComplete )
                        {
                            animatorComplete = true;

                            if ( scrollAbilityAnimateOnEntity == true )
                            {
                                this.EndAnimation( AbilityAnimationState.ScrollActivate, Originator.animator );
                            }

                            if ( scrollAbilityAnimateOnScrollGraphic == true )
                            {
                                this.EndAnimation( AbilityAnimationState.ScrollActivate, GetCurrentScrollAbilityAnimator( Originator ) );
                            }

                            if ( scrollAbilityAnimateOnWeapon == true )
                            {
                                Originator.GetCurrentEquippedWeaponAnimators().ForEach( ( Animator a ) =>
                                {
                                    this.EndAnimation( AbilityAnimationState.ScrollActivate, a );
                                } );
                            }
                        }

                        // remainingDuration drops by one per pass, so the loop can take up to
                        // about one second longer than the longer aesthetic when short waits were
                        // used.
                        remainingDuration--;
                    }
                }
            }

            // Raises the event with true here; DeinitializeScrollAbility raises it with false.
            if ( this.scrollSetUnsetRaiseEvent )
                Originator.RaiseScrollAbilitySetAndUnsetEvent( this.abilityID, this.name, true );

            // A clip that still needs reloading is reloaded on equip, except when ammo comes from
            // the equipped weapon. The reload runs as its own coroutine on the surrogate, so this
            // method does not wait for it.
            if ( this.reloadRequired && this.autoReloadWhenRequired && !this.useEquippedWeaponAmmo )
                ABC_Utilities.mbSurrogate.StartCoroutine( ReloadAmmo( Originator ) );
        }

        /// <summary>
        /// Coroutine run when this scroll ability is unequipped, using the deactivation settings.
        /// It interrupts any reload, hides the icon and ammo, plays the deactivation animations and
        /// waits for them, destroys active graphics and raises the unset event. Unlike
        /// InitialiseScrollAbility it does not require the ability to be enabled.
        /// </summary>
        public IEnumerator DeinitializeScrollAbility( ABC_IEntity Originator, bool ActivateAesthetic = true )
        {
            if ( Originator == null )
                yield break;

            // interrupt reloading
            if ( this.isReloading == true )
                this.reloadInterrupted = true;

            // remove GUI Image
            this.DisplayIcon( Originator.abilityImageGUI, false );

            // update ammo display; in most settings will be hidden
            this.DisplayAmmoOnGUI( Originator.abilityAmmoGUI, false );

            // scroll ability swap aesthetic
            if ( this.useScrollAbilityAesthetics == true )
            {
                // Replaces scrollAbilityAesthetic with the deactivation graphic before the
                // animations play.
                yield return scrollAbilityAesthetic = ActivateGraphic( Originator, AbilityGraphicType.ScrollAbilityDeactivation, !ActivateAesthetic );
                
                // wait only if activate aesthetics have changed
                if ( ActivateAesthetic )
                {
                    // these methods determine whether to perform and what to play
                    if ( this.scrollAbilityDeactivateAnimationRunnerOnEntity == true )
                    {
                        this.StartAnimationRunner( AbilityAnimationState.ScrollDeactivate, Originator.animationRunner );
                    }

                    if ( this.scrollAbilityDeactivateAnimationRunnerOnScrollGraphic == true )
                    {
                        this.StartAnimationRunner( AbilityAnimationState.ScrollDeactivate, GetCurrentScrollAbilityAnimationRunner( Originator ) );
                    }

                    if ( this.scrollAbilityDeactivateAnimationRunnerOnWeapon == true )
                    {
                        Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach( ( ABC_AnimationsRunner ar ) =>
                        {
                            this.StartAnimationRunner( AbilityAnimationState.ScrollDeactivate, ar );
                        } );
                    }

                    if ( scrollAbilityDeactivateAnimateOnEntity == true )
                    {
                        this.StartAnimation( AbilityAnimationState.ScrollDeactivate, Originator.animator );
                    }

                    if ( scrollAbilityDeactivateAnimateOnScrollGraphic == true )
                    {
                        this.StartAnimation( AbilityAnimationState.ScrollDeactivate, GetCurrentScrollAbilityAnimator( Originator ) );
                    }

                    if ( scrollAbilityDeactivateAnimateOnWeapon == true )
                    {
                        Originator.GetCurrentEquippedWeaponAnimators().ForEach( ( Animator a ) =>
                        {
                            this.StartAnimation( AbilityAnimationState.ScrollDeactivate, a );
                        } );
                    }

                    // recalculate ability duration; ability's duration should be big enough to finish with aesthetics
                    float animationRunnerDuration = ( scrollAbilityDeactivateAnimationRunnerClip.AnimationClip != null ? this.scrollAbilityDeactivateAnimationRunnerClipDuration : 0 ) + this.scrollAbilityDeactivateAnimationRunnerClipDelay;
                    // Same wait calculation as in InitialiseScrollAbility, using the deactivation
                    // clip, delay, parameter and duration.
                    float animatorDuration = ( this.scrollAbilityDeactivateAnimatorParameter != string.Empty ? this.scrollAbilityDeactivateAnimatorDuration : 0 );
                    bool animationRunnerComplete = scrollAbilityDeactivateAnimationRunnerClip.AnimationClip == null;
                    bool animatorComplete = this.scrollAbilityDeactivateAnimatorParameter == string.Empty;
                    float remainingDuration = Mathf.Max( animationRunnerDuration, animatorDuration );

                    // Same one-second stepping loop as the activation version, with the same
                    // once-only End calls.
                    while ( remainingDuration > 0 )
                    {
                        // divide up the aesthetics check to once every second if there is no smaller increments
                        if ( Mathf.Min( animationRunnerDuration, animatorDuration ) > 0 && Mathf.Min( animationRunnerDuration, animatorDuration ) < 1 )
                            yield return new WaitForSeconds( Mathf.Min( animationRunnerDuration, animatorDuration ) );
                        else if ( remainingDuration < 1 )
                            yield return new WaitForSeconds( remainingDuration );
                        else
                            yield return new WaitForSeconds( 1 );

                        animationRunnerDuration--;
                        animatorDuration--;

                        if ( animationRunnerDuration <= 0 && !animationRunnerComplete )
                        {
                            animationRunnerComplete = true;

                            // these methods determine whether to perform and what to play
                            if ( scrollAbilityDeactivateAnimationRunnerOnEntity == true )
                            {
                                this.EndAnimationRunner( AbilityAnimationState.ScrollDeactivate, Originator.animationRunner );
                            }

                            if ( scrollAbilityDeactivateAnimationRunnerOnScrollGraphic == true )
                            {
                                this.EndAnimationRunner( AbilityAnimationState.ScrollDeactivate, GetCurrentScrollAbilityAnimationRunner( Originator ) );
                            }

                            if ( scrollAbilityDeactivateAnimationRunnerOnWeapon == true )
                            {
                                Originator.GetCurrentEquippedWeaponAnimationRunners().ForEach( ( ABC_AnimationsRunner ar ) =>
                                {
                                    this.EndAnimationRunner( AbilityAnimationState.ScrollDeactivate, ar );
                                } );
                            }
                        }

                        if ( animatorDuration <= 0 && !animatorComplete )
                        {
                            animatorComplete = true;

                            if ( scrollAbilityDeactivateAnimateOnEntity == true )
                            {
                                this.EndAnimation( AbilityAnimationState.ScrollDeactivate, Originator.animator );
                            }

                            if ( scrollAbilityDeactivateAnimateOnScrollGraphic == true )
                            {
                                this.EndAnimation( AbilityAnimationState.ScrollDeactivate, GetCurrentScrollAbilityAnimator( Originator ) );
                            }

                            if ( scrollAbilityDeactivateAnimateOnWeapon == true )
                            {
                                Originator.GetCurrentEquippedWeaponAnimators().ForEach( ( Animator a ) =>
                                {
                                    this.EndAnimation( AbilityAnimationState.ScrollDeactivate, a );
                                } );
                            }
                         }

                        remainingDuration--;
                    }
                }
            }

            // remove any aesthetics; in rare cases remove GUI Icon overlapping during ability swap
            for ( int i = 0; i < this.activeGraphics.Count(); i++ )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( activeGraphics[i] ) );

            // but not deactivation aesthetic
            if ( !this.abilityEnabled && this.scrollAbilityAesthetic != null )
                ABC_Utilities.mbSurrogate.StartCoroutine( DestroyObject( scrollAbilityAesthetic ) );

            // The unset event is raised last, after all waits and destruction.
            if ( this.scrollSetUnsetRaiseEvent )
                Originator.RaiseScrollAbilitySetAndUnsetEvent( this.abilityID, this.name, false );
        }

        /// <summary>
        /// Prefers this ability's own scroll graphic runner, then the runner of the originator's
        /// current scroll ability, and otherwise returns null. Callers such as StartAnimationRunner
        /// receive that null when neither exists.
        /// </summary>
        public ABC_AnimationsRunner GetCurrentScrollAbilityAnimationRunner( ABC_IEntity Originator = null )
        {
            if ( this.scrollAbilityAestheticAnimationRunner != null )
                return this.scrollAbilityAestheticAnimationRunner;
            else if ( Originator != null && Originator.currentScrollAbility != null )
                return Originator.currentScrollAbility.scrollAbilityAestheticAnimationRunner;
            else
                return null;
        }

        /// <summary>
        /// Animator version with the same fallback order.
        /// </summary>
        public Animator GetCurrentScrollAbilityAnimator( ABC_IEntity Originator = null )
        {
            if ( this.scrollAbilityAestheticAnimator != null )
                return this.scrollAbilityAestheticAnimator;
            else if ( Originator != null && Originator.currentScrollAbility != null )
                return Originator.currentScrollAbility.scrollAbilityAestheticAnimator;
            else
                return null;
        }

        /// <summary>
        /// Returns seconds remaining until ability can be used, or the remaining 
        /// percentage if <paramref name="ReturnPercentage"/> is <c>true</c>. 
        /// Value will be 0 if the ability is not on cooldown.
        /// </summary>
        /// <returns>Remaining cooldown.</returns>
        /// <param name="ReturnPercentage">If set to <c>true</c> return percentage.</param>
        public float GetRemainingCooldown( ABC_IEntity Originator, bool ReturnPercentage = false )
        {
            // An ability not on cooldown reports 0 in both the seconds and the percentage form.
            if ( this.abilityOnCooldown == false )
                return 0;

            // Remaining time is the recast minus the time since the cooldown started. With a
            // recast of 10 started at 4 seconds and read at 7 seconds, 7 seconds remain, which is
            // 70 as a percentage.
            float remainingCooldown = GetAbilityRecast( Originator ) - ( Time.time - this.abilityCooldownStartTime );

            if ( ReturnPercentage )
                return ( ( remainingCooldown / GetAbilityRecast( Originator ) ) * 100 );
            else
                return remainingCooldown;
        }

        /// <summary>
        /// Returns amount of ammo using regarding ability settings.  Ammo clip count for scroll abilities
        /// otherwiseammo count is returned.
        /// </summary>
        /// <returns>Abilities Current AmmoCount.</returns>
        public int GetAmmoCount()
        {
            // Scroll abilities with a reloaded clip report the clip, not the reserve.
            if ( scrollAbility && useReload && UseAmmo )
                return this.currentAmmoClipCount;
            else
                return this.ammoCount;
        }

        /// <summary>
        /// Adds Value, which is negative when ammo is spent. For scroll abilities with a clip,
        /// Value goes to the clip unless AdjustAmmoOnly sends it to the reserve. Anything above
        /// clipSize moves to ammoCount, an emptied clip sets reloadRequired, and ammoCount never
        /// ends below 0.
        /// </summary>
        public void AdjustAmmo( int Value, ABC_IEntity Originator = null, bool AdjustAmmoOnly = false )
        {
            // Ammo supplied by the equipped weapon is not tracked here, so nothing changes.
            if ( this.useEquippedWeaponAmmo )
                return;
        
            // ScrollAbility as current ability on Originator already adjusted
            if ( scrollAbility && useReload && UseAmmo )
            {
                if ( AdjustAmmoOnly)
                    ammoCount += Value;
                else
                currentAmmoClipCount += Value;

                // currently holding all the ammo we can - deposit the rest on the ammount left
                if ( currentAmmoClipCount > clipSize )
                {
                    // With clipSize 10, a clip of 8 and a Value of 5, the clip reaches 13. The
                    // extra 3 go to ammoCount and the clip is capped at 10.
                    ammoCount += currentAmmoClipCount - clipSize;
                    currentAmmoClipCount = clipSize;
                }

                // can't have negative count
                if ( currentAmmoClipCount < 0 )
                    currentAmmoClipCount = 0;

                // clip is empty - we need to reload
                if ( this.currentAmmoClipCount == 0 && !this.reloadRequired )
                {
                    // Because of the !reloadRequired test, the auto reload below starts only when
                    // reloadRequired goes from false to true. For example, a clip of 2 spent by 3
                    // is clamped to 0 and triggers it, and only for the originator's current
                    // scroll ability.
                    this.reloadRequired = true;

                    // begin reloading if the ability is a scroll ability - the player might not have any
                    if ( autoReloadWhenRequired && currentAmmoClipCount == 0 && IsCurrentScrollAbilityFor( Originator ) == true )
                        ABC_Utilities.mbSurrogate.StartCoroutine( ReloadAmmo( Originator ) );
                }
            }
            else
            {
                // Abilities without a clip adjust the reserve directly.
                ammoCount += Value;
            }

            // can't have negative count
            if ( this.ammoCount < 0 )
                this.ammoCount = 0;

            // scroll update of ammo display; in most settings will be hidden
            if ( Originator != null && scrollAbility && IsCurrentScrollAbilityFor( Originator ) && Originator.abilityAmmoGUI != null )
                this.DisplayAmmoOnGUI( Originator.abilityAmmoGUI, true );
        }

        /// <summary>
        /// Reports isReloading, which DeinitializeScrollAbility checks before marking a reload as
        /// interrupted.
        /// </summary>
        public bool IsReloading()
        {
            return this.isReloading;
        }
    #endregion
    //===================================
    //====== END GLOBAL SETTINGS ========
    //===================================
}
