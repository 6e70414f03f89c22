// Stand-in for the game's host (the generated On.* hook assembly): each += wraps the chain, and
// the hooked method runs the chain, whose innermost link is the original.
using System;

namespace On.RoR2
{
    using Self = global::RoR2.BulletAttack;

    public static class BulletAttack
    {
        public delegate void orig_Fire(Self self);
        public delegate void hook_Fire(orig_Fire orig, Self self);
        internal static orig_Fire fire = self => self.OrigFire();

        public static event hook_Fire Fire
        {
            add { orig_Fire inner = fire; fire = self => value(inner, self); }
            // Removing a hook throws here, unlike MonoMod's On hooks, where -= takes the hook off
            // the chain.
            remove { throw new NotSupportedException(); }
        }
    }
}

namespace On.EntityStates.Commando.CommandoWeapon
{
    using Pistol = global::EntityStates.Commando.CommandoWeapon.FirePistol2;
    using Barrage = global::EntityStates.Commando.CommandoWeapon.FireBarrage;

    // The OnEnter hook of a state type; each state gets its own chain.
    public class StateOnEnter<T>
    {
        public delegate void orig_OnEnter(T self);
        public delegate void hook_OnEnter(orig_OnEnter orig, T self);
        /// <summary>
        /// The innermost link does nothing, unlike the game's hook, whose orig runs the state's own
        /// OnEnter.
        /// </summary>
        internal static orig_OnEnter onEnter = self => { };

        public static event hook_OnEnter OnEnter
        {
            add { orig_OnEnter inner = onEnter; onEnter = self => value(inner, self); }
            remove { throw new NotSupportedException(); }
        }
    }

    public class FirePistol2 : StateOnEnter<Pistol> { }

    public class FireBarrage : StateOnEnter<Barrage> { }
}

namespace On.EntityStates.Huntress
{
    using Self = global::EntityStates.Huntress.BlinkState;
    using Vector3 = global::UnityEngine.Vector3;

    public static class BlinkState
    {
        public delegate void orig_OnEnter(Self self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Self self);
        public delegate Vector3 orig_GetBlinkVector(Self self);
        public delegate Vector3 hook_GetBlinkVector(orig_GetBlinkVector orig, Self self);
        internal static orig_OnEnter onEnter = self => self.OrigOnEnter();
        internal static orig_GetBlinkVector getBlinkVector = self => self.OrigGetBlinkVector();

        public static event hook_OnEnter OnEnter
        {
            add { orig_OnEnter inner = onEnter; onEnter = self => value(inner, self); }
            remove { throw new NotSupportedException(); }
        }

        public static event hook_GetBlinkVector GetBlinkVector
        {
            add { orig_GetBlinkVector inner = getBlinkVector; getBlinkVector = self => value(inner, self); }
            remove { throw new NotSupportedException(); }
        }
    }
}
