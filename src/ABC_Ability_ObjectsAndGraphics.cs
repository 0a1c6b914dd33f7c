using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class ABC_Ability
{
    #region Init
    private void RaiseOriginatorsAbilityBeforeTargetEvent(ABC_IEntity Originator, bool Enabled)
    {
        Originator.RaiseAbilityBeforeTargetEvent(this.abilityID, Enabled);
    }
    //create the proper number of object from the objects
    private GameObject CreateAbilityObjects(bool CreateOne = false)
    {
        //check if projectiles should be created
        if (this.abilityType != AbilityType.Projectile && this.abilityType != AbilityType.Melee) return null;

        if (!this.abilityEnabled && CreateOne == false)
        {
            return null;
        }

        //create main objects=============================================================================
        GameObject newObj = null;

        //find the amount of ability objects that should be made
        float iterations = CreateOne ? 1 : (this.duration + 4);
        // Limiting active objects overrides the duration-based count: maxActiveAtOnce 3 gives 4
        // objects, one spare beyond the limit. A single requested object stays one.
        if (this.limitActiveAtOnce && !CreateOne) iterations = this.maxActiveAtOnce + 1;
        //set the amount of objects based on the abilities duration
        for (int i = 0; i < iterations; i++)
        {
            //check if an object has been select for the object, if not use the default one
            if (this.mainGraphic.GameObject == null)
            {
                if (this.abilityType == AbilityType.Projectile)
                {
                    // The Resources.Load result is cast straight to GameObject, so the default
                    // asset must be a GameObject prefab.
                    newObj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("ABC-Defaults/ABC_DefaultProjectile"));
                }
                else if (this.abilityType == AbilityType.Melee)
                {
                    newObj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("ABC-Defaults/ABC_DefaultMelee"));
                }
            }
            else
            {
                newObj = UnityEngine.Object.Instantiate(this.mainGraphic.GameObject);
            }
            // Reached when no main graphic is set and the matching default could not be loaded
            // from Resources, so no object is ever pooled without a graphic.
            if (newObj == null) throw new InvalidOperationException("Main Particle has not been entered for the ABC ability: " + this.name + " and the default mainGraphic can not be found from resources. Please add a mainGraphic to prevent game errors.");
            //report the ability object name for ABC reference
            newObj.name = "ABC*_" + this.name;

            //add the ability collider
            if (this.addAbilityCollider == true && applyColliderSettingsToParent)
            {
                // The collider starts disabled so a pooled object cannot collide before it is
                // fired.
                SphereCollider abColl = newObj.AddComponent<SphereCollider>();
                abColl.enabled = false;
            }
            //apply collider settings to children
            if (this.addAbilityCollider == true && applyColliderSettingsToChildren)
            {
                // Only direct children get a collider; grandchildren are not visited by this loop.
                foreach (Transform child in newObj.transform)
                {
                    child.gameObject.AddComponent<SphereCollider>();
                }
            }

            //make a subparticles if it exists
            if (this.subGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.subGraphic.GameObject);
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                // The sub graphic is given the main object's position and rotation before
                // parenting, so it sits at the same point once attached.
                subObj.transform.parent = newObj.transform;

            }

            //disable the object 
            ABC_Utilities.PoolObject(newObj, 0);

            // Travel components are added disabled; they are turned on when the projectile is
            // fired, not while the object sits in the pool.
            switch (this.travelType)
            {
                case ABC_Ability.TravelType.CustomScript:
                    {
                        if (this.customTravelScript.Object != null)
                        {
                            //assign the custom projectile travel script to the fired projectile
                            MonoBehaviour customScript = newObj.AddComponent(System.Type.GetType(this.customTravelScript.Object.name)) as MonoBehaviour;
                            // System.Type.GetType resolves the type from the asset name, so the
                            // script asset must share its class name and be resolvable by that
                            // name alone.
                            customScript.enabled = false;
                        }
                        break;
                    }
                // NoTravel objects get no travel component at all.
                case ABC_Ability.TravelType.NoTravel:
                    break;
                default:
                    {
                        //assign the default projectile travel script to the fired projectile
                        ABC_ProjectileTravel projTravel = newObj.AddComponent<ABC_ProjectileTravel>();
                        projTravel.enabled = false;
                        break;
                    }
            }

            //check if the projectile has a RigidBody, if not add one
            if (newObj.GetComponent<Rigidbody>() == null) newObj.AddComponent<Rigidbody>();

            //add the projectile travel component used for damage and reporting the projectile of interest
            ABC_Projectile aProj = newObj.AddComponent<ABC_Projectile>();
            //the ABC_Projectile component reports the projectile of interest based on the ability that it was made from
            aProj.ability = this;
            // Disabled while pooled, like the travel script, so it does nothing until the object
            // is used.
            aProj.enabled = false;

            //add the projectile object to the pool of ability objects
            abilityPool.Add(newObj);
        }

        // Returns only the last object built, which is the one used when a single object is
        // created on demand.
        return newObj;
    }

    /// <summary>
    /// Returns early for travel types that never need an indicator; the remaining travel types fall
    /// through without creating anything here.
    /// </summary>
    private void CreateAbilityIndicatorObjects()
    {
        //check if the ability is enabled, if not do not create an indicator object
        if (!this.abilityEnabled) return;
        switch (this.travelType)
        {
            case TravelType.Forward:
            case TravelType.Down:
            case TravelType.Angle:
            case TravelType.NoTravel:
            case TravelType.CustomScript:
                return;
            case TravelType.MouseTarget:
            case TravelType.ToWorld:
            case TravelType.Self:
            case TravelType.SelectedTarget:
                break;
        }
    }

    //create the proper number of object from the objects
    private GameObject CreateProjectileToStartObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if the opening projectile  for initiating aesthetics should occur
        if (!this.useProjectileToStartPosition || this.useOriginalProjectilePTS || this.projToStartPosGraphic.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //set the amount of objects based on the abilities duration
        float iterations = CreateOne ? 1 : (this.projToStartPosDuration + 3);

        // Pool size is the start-position duration plus 3 spare, so 2 seconds builds 5 objects.
        for (int i = 0; i < iterations; i++)
        {
            newObj = UnityEngine.Object.Instantiate(this.projToStartPosGraphic.GameObject);
            // This name is replaced below by the pooled name, so only the sub graphic keeps its
            // prefab's name.
            newObj.name = this.projToStartPosGraphic.GameObject.name;

            //add subparticle
            if (this.projToStartPosSubGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.projToStartPosSubGraphic.GameObject);
                subObj.name = this.projToStartPosSubGraphic.GameObject.name;
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                subObj.transform.parent = newObj.transform;
            }

            //make it an ability projectile for start position so it can be recognized as a pooled object
            newObj.name = "ABC*_PTS_" + this.name;
            //add the needed components for the start position objects
            newObj.AddComponent<Rigidbody>();
            newObj.AddComponent<ABC_ObjectToDestination>();
            ABC_Hover hoverComponent = newObj.AddComponent<ABC_Hover>();
            // Hovering stays off until the object is in use.
            hoverComponent.enabled = false;

            //report the projectileToStart to pool for reference
            ABC_Utilities.PoolObject(newObj, 0);
            this.projectileToStartPool.Add(newObj);
        }

        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreatePreparingObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if preparation aesthetics are used and the assets are assigned
        if (!this.usePreparingAesthetics || this.preparingGraphic.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //set the amount of objects based on the abilities duration
        float iterations = CreateOne ? 1 : (this.preparingAestheticDuration + 3);

        // Preparing pool holds the aesthetic duration plus 3 spare objects.
        for (int i = 0; i < iterations; i++)
        {
            newObj = GameObject.Instantiate(this.preparingGraphic.GameObject);
            newObj.name = this.preparingGraphic.GameObject.name;

            //add preparingSubGraphic
            if (this.preparingSubGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.preparingSubGraphic.GameObject);
                subObj.name = this.preparingSubGraphic.GameObject.name;
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                subObj.transform.parent = newObj.transform;
            }

            //report the initiating to pool for reference
            ABC_Utilities.PoolObject(newObj, 0);
            this.preparingPool.Add(newObj);
        }
        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreateInitiatingObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if preparation aesthetics are used and the assets are assigned
        if (!this.useInitiatingAesthetics || this.initiatingGraphic.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //set the amount of objects based on the abilities duration
        float iterations = CreateOne ? 1 : (this.initiatingAestheticDuration + 3);

        // Initiating pool holds the aesthetic duration plus 3 spare objects.
        for (int i = 0; i < iterations; i++)
        {
            newObj = GameObject.Instantiate(this.initiatingGraphic.GameObject);
            newObj.name = this.initiatingGraphic.GameObject.name;

            //add initiatingSubGraphic child particle
            if (this.initiatingSubGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.initiatingSubGraphic.GameObject);
                subObj.name = this.initiatingSubGraphic.GameObject.name;
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                subObj.transform.parent = newObj.transform;
            }

            //report the initiating to pool for reference
            ABC_Utilities.PoolObject(newObj, 0);
            this.initiatingPool.Add(newObj);
        }
        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreateAbilityEndObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if the ability should be aestheticcally represented at the end of its duration
        if (!this.useAbilityEndAesthetics || !abilityEnabled) return newObj;

        //intialize variables
        GameObject tempEffectGraph = null;
        GameObject tempEffectChildGraph = null;

        //check if aesthetics should be based on group
        if (this.abilityEndUseEffectGraphic && this.effects.Count > 0)
        {
            // Global effects are flattened into their element effects so both kinds are searched
            // alike.
            List<Effect> effects = new List<Effect>();
            foreach (Effect effect in this.effects)
            {
                if (effect.globalEffect == null) effects.Add(effect);
                else effects.AddRange(effect.globalEffect.ElementEffects);
            }

            //check if their is an adjust health effect
            if (effects.Where(e => e.effectName == "AdjustHealth" && e.effectGraphic != null).Count() > 0)
            {
                tempEffectGraph = effects.Where(e => e.effectName == "AdjustHealth" && e.effectGraphic != null).FirstOrDefault().effectGraphic.GameObject;
                // The child graphic is read from the same matched effect, so the main and child
                // graphics always come from one effect.
                tempEffectChildGraph = effects.Where(e => e.effectName == "AdjustHealth" && e.effectGraphic != null).FirstOrDefault().effectChildGraphic.GameObject;
            }
            //check if any other effect exists
            else if (effects.Where(e => e.effectGraphic != null).Count() > 0)
            {
                tempEffectGraph = effects.Where(e => e.effectGraphic != null).FirstOrDefault().effectGraphic.GameObject;
                tempEffectChildGraph = effects.Where(e => e.effectGraphic != null).FirstOrDefault().effectChildGraphic.GameObject;
            }
        }

        // When effect graphics are requested but none was found, nothing is built, even if a plain
        // end graphic is assigned.
        if ((this.abilityEndUseEffectGraphic && tempEffectGraph != null) || !this.abilityEndUseEffectGraphic && this.abilityEndGraphic.GameObject != null)
        {
            //create main objects=============================================================================
            //set the amount of objects based on the abilities end particle duration
            float iterations = CreateOne ? 1 : (this.abEndAestheticDuration + 3);

            for (int i = 0; i < iterations; i++)
            {
                //check if this is effect based, use the effect particle effect
                if (tempEffectGraph != null)
                {
                    newObj = GameObject.Instantiate(tempEffectGraph);
                    newObj.name = tempEffectGraph.name;
                }
                else
                {
                    newObj = GameObject.Instantiate(this.abilityEndGraphic.GameObject);
                    newObj.name = this.abilityEndGraphic.GameObject.name;
                }
                //check if this is effect based and use its sub effect particle effect
                if (tempEffectChildGraph != null)
                {
                    GameObject subObj = GameObject.Instantiate(tempEffectChildGraph);
                    subObj.name = tempEffectChildGraph.name;
                    subObj.transform.position = newObj.transform.position;
                    subObj.transform.rotation = newObj.transform.rotation;
                    subObj.transform.parent = newObj.transform;
                }
                //if an effect particle did not exist, just use the generic end ability particle
                else if (this.abilityEndSubGraphic.GameObject != null)
                {
                    GameObject subObj = GameObject.Instantiate(this.abilityEndSubGraphic.GameObject);
                    subObj.name = this.abilityEndSubGraphic.GameObject.name;
                    subObj.transform.position = newObj.transform.position;
                    subObj.transform.rotation = newObj.transform.rotation;
                    subObj.transform.parent = newObj.transform;
                }

                //report the ability object name for ABC reference
                ABC_Utilities.PoolObject(newObj, 0);
                this.abEndPool.Add(newObj);
            }

        }
        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreateReloadingObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if the scroll ability is entered, if reload is entered, and if reload aesthetics are wanted
        if (!this.scrollAbility || !this.useReload || !this.useReloadAbilityAesthetics || this.reloadAbilityGraphic.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //set the amount of objects based on the abilities duration
        int iterations = CreateOne ? 1 : 3;
        // Reload pool is a fixed 3 objects, not tied to any duration.
        for (int i = 0; i < iterations; i++)
        {
            newObj = UnityEngine.Object.Instantiate(this.reloadAbilityGraphic.GameObject);
            newObj.name = this.reloadAbilityGraphic.GameObject.name;

            //add subparticle
            if (this.reloadAbilitySubGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.reloadAbilitySubGraphic.GameObject);
                subObj.name = this.reloadAbilitySubGraphic.GameObject.name;
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                subObj.transform.parent = newObj.transform;
            }

            //disable the object 
            ABC_Utilities.PoolObject(newObj, 0);
            this.reloadAbilityPool.Add(newObj);
        }

        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreateScrollActivateObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if the scroll particle should be created
        if (!this.scrollAbility || !this.useScrollAbilityAesthetics || this.scrollAbilityGraphic.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //set the amount of objects based on the abilities duration
        int iterations = 1;
        for (int i = 0; i < iterations; i++)
        {
            newObj = UnityEngine.Object.Instantiate(this.scrollAbilityGraphic.GameObject);
            newObj.name = this.scrollAbilityGraphic.GameObject.name;

            //add subparticle
            if (this.scrollAbilitySubGraphic.GameObject != null)
            {
                GameObject subObj = UnityEngine.Object.Instantiate(this.scrollAbilitySubGraphic.GameObject);
                subObj.name = this.scrollAbilitySubGraphic.GameObject.name;
                subObj.transform.position = newObj.transform.position;
                subObj.transform.rotation = newObj.transform.rotation;
                subObj.transform.parent = newObj.transform;
            }

            //disable the object 
            ABC_Utilities.PoolObject(newObj, 0);
            this.scrollActivatePool.Add(newObj);
        }

        return newObj;
    }

    //create the proper number of object from the objects
    private GameObject CreateSpawnedObjects(bool CreateOne = false)
    {
        //initialize variable to return
        GameObject newObj = null;

        //check if effect graphics should be created
        if (!this.spawnObject || this.spawningObject.GameObject == null || !abilityEnabled) return newObj;

        //create main objects=============================================================================
        //find the amount of effect objects that should be made
        float iterations = CreateOne ? 1 : 7;
        //create the amount of effect objects
        for (int i = 0; i < iterations; i++)
        {
            newObj = UnityEngine.Object.Instantiate(this.spawningObject.GameObject);
            newObj.name = this.spawningObject.GameObject.name;

            //disable the object 
            ABC_Utilities.PoolObject(newObj, 0);
            this.spawnPool.Add(newObj);
        }

        return newObj;
    }

    //create the proper number of object from the objects
    private void CreateEffectObjects()
    {
        //check if the ability is enabled
        if (!this.abilityEnabled) return;

        //iterate through and create all of the ability effects
        foreach (Effect effect in this.effects)
        {
            //determine if the effect is individual, or controlled by a global effect
            if (effect.globalEffect == null)
            {
                // Effects create their own pools; global effects delegate to each element effect.
                effect.CreateEffectObjects(false);
            }
            //the effect is controlled by a global effect so iterate through the global effect's elements to create the appropriate objects
            else
            {
                effect.globalEffect.ElementEffects.ForEach(globEffect =>
                {
                    globEffect.CreateEffectObjects(false);
                });
            }
        }

    }
    #endregion

    #region Activation and Termination
    private GameObject ActivateGraphic(ABC_IEntity Originator, AbilityGraphicType GraphicType, bool IgnoreDelay = false)
    {
        //locate the aesthetic
        GameObject GraphicObj = null;

        //set the active state of the particle system
        bool activeState = true;
        switch (GraphicType)
        {
            case AbilityGraphicType.Preparing:
                // A random inactive object is picked; active objects are still in use and are
                // skipped.
                GraphicObj = (from obj in this.preparingPool where obj.activeInHierarchy == false orderby UnityEngine.Random.value select obj).FirstOrDefault();
                //check if an object has not been made or is not available, if so create one
                if (GraphicObj == null)
                {
                    // Falls back to creating one more object when every pooled one is active.
                    GraphicObj = this.CreatePreparingObjects(true);
                }
                break;
            case AbilityGraphicType.Initiating:
                GraphicObj = (from obj in this.initiatingPool where obj.activeInHierarchy == false orderby UnityEngine.Random.value select obj).FirstOrDefault();
                //check if an object has not been made or is not available, if so create one
                if (GraphicObj == null)
                {
                    GraphicObj = this.CreateInitiatingObjects(true);
                }
                break;
            case AbilityGraphicType.Reloading:
                GraphicObj = (from obj in this.reloadAbilityPool where obj.activeInHierarchy == false orderby UnityEngine.Random.value select obj).FirstOrDefault();
                //check if an object has not been made or is not available, if so create one
                if (GraphicObj == null)
                {
                    GraphicObj = this.CreateReloadingObjects(true);
                }
                break;
            case AbilityGraphicType.ScrollAbilityActivation:
                //check if the ability range indicator duration is persistant, if so, the indicator should just remain active
                if (this.scrollAbilityAestheticDurationType == DurationType.Persistant) activeState = false;
                //check if the ability range indicator has a persistant type, and an indicator exists, if so select it for use
                if (this.scrollAbilityAestheticDurationType == DurationType.Persistant && this.scrollAbilityAesthetic != null)
                {
                    // A persistent aesthetic reuses the same object that is already showing rather
                    // than taking a new one from the pool.
                    GraphicObj = scrollAbilityAesthetic;
                }
                //otherwise if it is not persistant, select a particle from the available ones
                else
                {
                    GraphicObj = (from obj in this.scrollActivatePool where obj.activeInHierarchy == false orderby UnityEngine.Random.value select obj).FirstOrDefault();
                }
                //check if an object has not been made or is not available, if so create one
                if (GraphicObj == null)
                {
                    GraphicObj = this.CreateScrollActivateObjects(true);
                }
                break;
            case AbilityGraphicType.ScrollAbilityDeactivation:
                //scroll inactivate should only be for persistant aesthetics
                if (this.scrollAbilityAestheticDurationType != DurationType.Persistant) return null;
                //the duration parameter is not considered when the type is Persistant, the object should remain active
                activeState = false;

                if (this.scrollAbilityAesthetic != null)
                {
                    GraphicObj = scrollAbilityAesthetic;
                }
                else
                {
                    GraphicObj = (from obj in this.scrollActivatePool where obj.activeInHierarchy == false orderby UnityEngine.Random.value select obj).FirstOrDefault();
                }
                //check if an object has not been made or is not available, if so create one
                if (GraphicObj == null)
                {
                    GraphicObj = this.CreateScrollActivateObjects(true);
                }
                break;
        }

        //add the new aesthetic to the active list of particles
        if (activeState == true) activeGraphics.Add(GraphicObj);

        //position and enable the graphic
        ABC_Utilities.mbSurrogate.StartCoroutine(EnableGraphic(GraphicObj, Originator, GraphicType, IgnoreDelay));

        return GraphicObj;
    }

    private IEnumerator EnableGraphic(GameObject GraphicObj, ABC_IEntity Originator, AbilityGraphicType GraphicType, bool IgnoreDelay = false)
    {
        // Null when the pool was empty and creation was skipped, such as a disabled ability or a
        // missing graphic.
        if (GraphicObj == null) yield break;

        //set up the variables to be set after the gameObject assets are located
        StartingPosition startingPosition = StartingPosition.Self;
        GameObject positionOnObject = null;
        string positionOnTag = null;
        Vector3 positionOffset = new Vector3(0, 0, 0);
        float positionForwardOffset = 0;
        float positionRightOffset = 0;

        // A duration of 2 seconds is the fallback for any graphic type not set below.
        float duration = 2f;

        float delay = 0;
        bool pauseDelayOnHitStop = false;

        bool deatchFromParentAfterDelay = false;
        float detachDelay = 0;

        //locate the particle aesthetic based on the requested AbilityAestheticType
        switch (GraphicType)
        {
            case AbilityGraphicType.Preparing:
                startingPosition = this.preparingStartPosition;
                positionOnObject = this.preparingPositionOnObject.GameObject;
                positionOnTag = this.preparingPositionOnTag;
                positionOffset = this.preparingAestheticsPositionOffset;
                positionForwardOffset = this.preparingAestheticsPositionForwardOffset;
                positionRightOffset = this.preparingAestheticsPositionRightOffset;
                //for preparing, the duration of the object will be the same as the preparation time
                if (this.preparingAestheticDurationUsePrepareTime)
                {
                    // Adds 0.3 seconds so the effect outlasts the preparation time: 1.5 seconds of
                    // prepare gives 1.8.
                    duration = GetAbilityPrepareTime() + 0.3f;
                }
                else
                {
                    duration = this.preparingAestheticDuration;
                }
                break;
            case AbilityGraphicType.Initiating:
                startingPosition = this.initiatingStartPosition;
                positionOnObject = this.initiatingPositionOnObject.GameObject;
                positionOnTag = this.initiatingPositionOnTag;
                positionOffset = this.initiatingAestheticsPositionOffset;
                positionForwardOffset = this.initiatingAestheticsPositionForwardOffset;
                positionRightOffset = this.initiatingAestheticsPositionRightOffset;
                //need to set the duration by the hitstop value of the character
                duration = ModifyTimeByInitiatingAdjustments(Originator, this.initiatingAestheticDuration);

                delay = ModifyTimeByInitiatingAdjustments(Originator, this.initiatingAestheticDelay);
                // Only initiating graphics pause their removal timer during hit stop.
                pauseDelayOnHitStop = true;

                if (this.initiatingAestheticDetachFromParentAfterDelay)
                {
                    deatchFromParentAfterDelay = this.initiatingAestheticDetachFromParentAfterDelay;
                    detachDelay = ModifyTimeByInitiatingAdjustments(Originator, this.initiatingAestheticDetachDelay);
                }
                break;
            case AbilityGraphicType.Reloading:
                startingPosition = this.reloadAbilityStartPosition;
                positionOnObject = this.reloadAbilityPositionOnObject.GameObject;
                positionOnTag = this.reloadAbilityPositionOnTag;
                positionOffset = this.reloadAbilityAestheticsPositionOffset;
                positionForwardOffset = this.reloadAbilityAestheticsPositionForwardOffset;
                positionRightOffset = this.reloadAbilityAestheticsPositionRightOffset;
                duration = this.reloadAbilityAestheticDuration;
                break;
            case AbilityGraphicType.ScrollAbilityActivation:
                startingPosition = this.scrollAbilityStartPosition;
                positionOnObject = this.scrollAbilityPositionOnObject.GameObject;
                positionOnTag = this.scrollAbilityPositionOnTag;
                positionOffset = this.scrollAbilityAestheticsPositionOffset;
                positionForwardOffset = this.scrollAbilityAestheticsPositionForwardOffset;
                positionRightOffset = this.scrollAbilityAestheticsPositionRightOffset;
                if (this.scrollAbilityAestheticDurationType == DurationType.Set && this.scrollAbilityAestheticDuration > 0)
                {
                    duration = this.scrollAbilityAestheticDuration;
                }
                else
                {
                    // -1 means no timed removal, so the graphic stays until it is deactivated.
                    duration = -1;
                }

                delay = this.scrollAbilityGraphicActivateDelay;
                break;
            case AbilityGraphicType.ScrollAbilityDeactivation:
                startingPosition = this.scrollAbilityPersistantAestheticInactivePosition;
                positionOnObject = this.scrollAbilityPersistantAestheticInactivePositionOnObject.GameObject;
                positionOnTag = this.scrollAbilityPersistantAestheticInactivePositionOnTag;
                positionOffset = this.scrollAbilityAestheticsPositionOffset;
                positionForwardOffset = this.scrollAbilityAestheticsPositionForwardOffset;
                positionRightOffset = this.scrollAbilityAestheticsPositionRightOffset;
                // A deactivated persistent aesthetic stays where it is parked and is never timed
                // out.
                duration = -1;

                delay = this.scrollAbilityGraphicDeactivateDelay;
                break;
        }

        //check if the aesthetic should ignore the delay value: hold, reload (no hold)
        if (IgnoreDelay == true) delay = -1;
        //wait for the delay of the ability aesthetic
        if (delay > 0) yield return new WaitForSeconds(delay);

        //initialize the variables to be assigned for the activation position
        Vector3 startPosition = Originator.transform.position;
        // Self is the default for both position and parent when a target lookup below finds
        // nothing.
        GameObject startParent = Originator.gameObject;
        //find the starting position of the aesthetic
        switch (startingPosition)
        {
            case StartingPosition.Self:
                {
                    startPosition = Originator.transform.position + positionOffset + Originator.transform.forward * positionForwardOffset + Originator.transform.right * positionRightOffset;
                    startParent = Originator.gameObject;
                    break;
                }
            case StartingPosition.OnObject:
                if (positionOnObject != null)
                {
                    Transform selectedObjectsTransform = positionOnObject.transform;
                    startPosition = selectedObjectsTransform.position + positionOffset + selectedObjectsTransform.forward * positionForwardOffset + selectedObjectsTransform.right * positionRightOffset;
                    startParent = selectedObjectsTransform.gameObject;
                }
                break;
            case StartingPosition.OnTag:
                // This searches the whole scene for the tag and takes the first match, not
                // necessarily one on the originator.
                GameObject targetTaggedObject = GameObject.FindGameObjectWithTag(positionOnTag);
                if (targetTaggedObject != null)
                {
                    Transform targetTaggedObjectsTransform = targetTaggedObject.transform;
                    startPosition = targetTaggedObjectsTransform.position + positionOffset + targetTaggedObjectsTransform.forward * positionForwardOffset + targetTaggedObjectsTransform.right * positionRightOffset;
                    startParent = targetTaggedObjectsTransform.gameObject;
                }
                break;
            case StartingPosition.OnSelfTag:
                GameObject selfTaggedObject = ABC_Utilities.TraverseObjectForTag(Originator, positionOnTag, true, true);
                if (selfTaggedObject != null)
                {
                    Transform selfTaggedObjectsTransform = selfTaggedObject.transform;
                    startPosition = selfTaggedObjectsTransform.position + positionOffset + selfTaggedObjectsTransform.forward * positionForwardOffset + selfTaggedObjectsTransform.right * positionRightOffset;
                    startParent = selfTaggedObjectsTransform.gameObject;
                }
                break;
            case StartingPosition.Target:
                if (this.target != null)
                {
                    Transform target = this.target.transform;
                    startPosition = target.position + positionOffset + target.forward * positionForwardOffset + target.right * positionRightOffset;
                    startParent = this.target;
                }
                break;
            case StartingPosition.OnWorld:
                if (this.worldTarget != null)
                {
                    Transform target = this.worldTarget.transform;
                    // The position comes from the stored world point, while direction offsets use
                    // the world target object's axes.
                    startPosition = this.worldTargetPosition + positionOffset + target.forward * positionForwardOffset + target.right * positionRightOffset;
                    startParent = this.worldTarget;
                }
                break;
            case StartingPosition.CameraCenter:
                {
                    Transform originatorsCamera = Originator.Camera.transform;
                    startPosition = Originator.Camera.transform.position + positionOffset + originatorsCamera.forward * positionForwardOffset + originatorsCamera.right * positionRightOffset;
                    startParent = Originator.Camera.gameObject;
                    break;
                }
            default:
                // On an unknown starting position the graphic still shows at the originator.
                Originator.AddToDiagnosticLog(this.name + " Error: ability starting position was not correctly determined.");
                break;
        }

        //assign the position to the graphic
        GraphicObj.transform.position = startPosition;

        //assign the parent to the graphic
        if (startParent != null)
        {
            // Parenting makes the graphic follow its anchor, and copying the rotation aligns its
            // forward direction with the anchor's.
            GraphicObj.transform.SetParent(startParent.transform);

            //check if the particle should match the rotation of the parent
            GraphicObj.transform.rotation = startParent.transform.rotation;
        }

        // The graphic is activated only after it has been positioned, so it never shows at its old
        // spot.
        GraphicObj.SetActive(true);

        //check if the particle or initiating should be disabled after a determined duration
        if (duration != -1) ABC_Utilities.mbSurrogate.StartCoroutine(DestroyObject(GraphicObj, duration, pauseDelayOnHitStop, deatchFromParentAfterDelay, detachDelay));

    }

    /// <summary>
    /// Method for enabling and disabling the ability range indicator based on the position of the ability
    /// </summary>
    /// <param name="Enabled">True for activation, false for termination</param>
    private void ToggleAbilityRangeIndicator(bool Enabled, ABC_IEntity Originator)
    {
        //check if the camera or ability range indicators are found
        if (Originator.abilityRangeIndicator == null || !useRange || this.abilityRangeIndicatorImage.Texture == null || this.selectedTargetRangeGreaterThan > 0) return;

        //determine wether to show or hide the select range indicator
        if (Enabled)
        {
            // Searching with true includes inactive children, since the indicator itself may be
            // pooled and inactive.
            Originator.abilityRangeIndicator.GetComponentInChildren<RawImage>(true).texture = this.abilityRangeIndicatorImage.Texture;
            //parent it to the selected target
            Originator.abilityRangeIndicator.transform.SetParent(Originator.transform);
            // A 0.1 lift keeps the indicator just above the originator's base.
            Originator.abilityRangeIndicator.transform.localPosition = new Vector3(0, 0.1f, 0);
            Originator.abilityRangeIndicator.SetActive(true);
            // Scale is the diameter: a range of 10 gives a scale of 20 on each axis.
            Originator.abilityRangeIndicator.transform.localScale = new Vector3(this.selectedTargetRangeLessThan * 2, this.selectedTargetRangeLessThan * 2, this.selectedTargetRangeLessThan * 2);
        }
        else
        {   //return it to the pool for later use
            // Hiding the indicator returns it to the pool instead of destroying it, so it can be
            // shown again.
            ABC_Utilities.PoolObject(Originator.abilityRangeIndicator, 0);
        }
    }
    #endregion
}
