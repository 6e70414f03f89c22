// Stand-in for the game's host (the RoR2 game's entity states): only what the plugin and the
// example call. A state's configured values come from a table that the example fills.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;

        public virtual void OnEnter() { }
    }

    public struct SerializableEntityStateType
    {
        public Type stateType;
    }

    public static class EntityStateCatalog
    {
        // Each state type's configured field values, as the game's state configurations hold them.
        public static Dictionary<Type, Dictionary<string, object>> stateConfigurations = new Dictionary<Type, Dictionary<string, object>>();

        public static void InitializeStateFields(EntityState state)
        {
            Dictionary<string, object> config;
            if (!stateConfigurations.TryGetValue(state.GetType(), out config)) return;
            foreach (KeyValuePair<string, object> pair in config)
            {
                FieldInfo field = state.GetType().GetField(pair.Key);
                field.SetValue(field.IsStatic ? null : state, pair.Value);
            }
        }

        public static EntityState InstantiateState(SerializableEntityStateType type)
        {
            EntityState state = (EntityState)Activator.CreateInstance(type.stateType);
            InitializeStateFields(state);
            return state;
        }
    }
}

namespace EntityStates.Commando
{
    public class DodgeState : EntityState
    {
        public static string dodgeSoundString;
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : EntityState
    {
        public static float damageCoefficient;

        public override void OnEnter() { On.EntityStates.Commando.CommandoWeapon.FirePistol2.onEnter(this); }
    }

    public class FireBarrage : EntityState
    {
        public static float damageCoefficient;

        public override void OnEnter() { On.EntityStates.Commando.CommandoWeapon.FireBarrage.onEnter(this); }
    }

    public class PrepBarrage : EntityState { }
}

namespace EntityStates.Huntress
{
    public class BlinkState : EntityState
    {
        public static GameObject blinkPrefab;
        public string beginSoundString;
        public string endSoundString;
        public float blinkDistance;

        public override void OnEnter() { On.EntityStates.Huntress.BlinkState.onEnter(this); }

        // Plays the begin sound and moves the body by the blink vector.
        internal void OrigOnEnter()
        {
            Util.PlaySound(beginSoundString, outer.gameObject);
            outer.transform.position = outer.transform.position + GetBlinkVector();
        }

        protected Vector3 GetBlinkVector() { return On.EntityStates.Huntress.BlinkState.getBlinkVector(this); }

        // The aim direction times the configured distance.
        internal Vector3 OrigGetBlinkVector()
        {
            return outer.GetComponent<CharacterBody>().inputBank.aimDirection * blinkDistance;
        }
    }
}
