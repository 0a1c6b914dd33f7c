/*
 * Wraps a GameObject as an entity, sets it up, then optionally registers it through ABC_Utilities.
 */
using System;
using UnityEngine;

[Serializable]
public class ABC_IEntity : ABC_IEntityBase {
  public ABC_IEntity(GameObject Obj, bool StaticTracking = true) : base(Obj, StaticTracking) {
    SetupEntity(Obj, this);
    if (StaticTracking) {
      // If neither _entitySM nor _entityABC is set, the entity is not registered, even when
      // StaticTracking is true.
      if (_entitySM != null || _entityABC != null) {
        ABC_Utilities.AddStaticABCEntity(Obj, this);
      }
    }
  }
}
