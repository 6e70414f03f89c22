// Does the host's part: sets the game up in plain data and loads the plugin as the loader does.
using System;
using System.Collections.Generic;
using CommandoBuff;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Huntress;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        public static GameObject Commando, Huntress, Lemurian, Beetle;

        // Sets the game up and loads the plugin, once per process as the hooks are static.
        public static void Load()
        {
            // A non-null CommandoBuffPlugin.Inst is taken to mean the plugin is already loaded, so
            // the catalogs, the bodies and the plugin are not built twice.
            if (CommandoBuffPlugin.Inst != null) return;
            AkSoundEngine.banks["char_Commando"] = new[] { "Play_commando_shift" };
            AkSoundEngine.banks["char_Huntress"] = new[] { "Play_huntress_shift_mini_blink", "Play_huntress_shift_end" };
            uint bankId;
            // Only the Commando bank is loaded here; the test LoadLogsAndLoadsTheHuntressBank
            // expects char_Huntress to show up in AkSoundEngine.loaded after the plugin loads.
            AkSoundEngine.LoadBank("char_Commando", out bankId);
            EntityStateCatalog.stateConfigurations[typeof(DodgeState)] = new Dictionary<string, object> { { "dodgeSoundString", "Play_commando_shift" } };
            EntityStateCatalog.stateConfigurations[typeof(BlinkState)] = new Dictionary<string, object>
            {
                { "beginSoundString", "Play_huntress_shift_mini_blink" }, { "endSoundString", "Play_huntress_shift_end" }, { "blinkDistance", 25f }
            };
            BlinkState.blinkPrefab = new GameObject("HuntressBlinkEffect");
            BuffCatalog.buffDefs = new[] { new BuffDef { name = "bdArmorBoost" }, new BuffDef { name = "bdCloak" }, new BuffDef { name = "bdPulverizeBuildup" }, new BuffDef { name = "bdPulverized" }, new BuffDef { name = "bdSlow50" } };

            // Commando's utility starts as Roll; the tests expect the plugin to swap it for a
            // blink def named CMDBLINK.
            Commando = Body("CommandoBody", Skill("FirePistol", typeof(FirePistol2)), Skill("Roll", typeof(DodgeState)), Skill("Barrage", typeof(FireBarrage)));
            SkillDef blink = Skill("HuntressBodyBlink", typeof(BlinkState));
            blink.icon = new Sprite { name = "texHuntressBlinkIcon" };
            // These Huntress values (7 s, 2 charges, sprint flags set) differ from what the tests
            // expect of Commando's blink (1 charge, flags clear).
            blink.baseRechargeInterval = 7f;
            blink.baseMaxStock = 2;
            blink.canceledFromSprinting = blink.cancelSprintingOnActivation = true;
            Huntress = Body("HuntressBody", null, blink, null);
            Lemurian = Body("LemurianBody", null, null, null);
            Beetle = Body("BeetleBody", null, null, null);

            // Everything above is built before the plugin component is added, since the stub's
            // AddComponent runs its Awake at once, and before onLoad is raised.
            new GameObject("BepInEx_Manager").AddComponent<CommandoBuffPlugin>();
            RoR2Application.onLoad();
        }

        static SkillDef Skill(string name, Type state)
        {
            // Only the name and the state type are set; other fields keep their defaults unless
            // the caller sets them, as for the Huntress blink.
            return new SkillDef { skillName = name, activationState = new SerializableEntityStateType { stateType = state } };
        }

        static GenericSkill Slot(SkillDef def)
        {
            // An unused slot stays null rather than holding an empty family.
            if (def == null) return null;
            return new GenericSkill { skillFamily = new SkillFamily { variants = new[] { new SkillFamily.Variant { skillDef = def } } } };
        }

        // A body with its state machine, input and skills, registered in the body catalog.
        static GameObject Body(string name, SkillDef primary, SkillDef utility, SkillDef special)
        {
            GameObject o = new GameObject(name);
            CharacterBody body = o.AddComponent<CharacterBody>();
            // The index is the body's position in bodyPrefabs, read before the Add below: Commando
            // 0, Huntress 1, Lemurian 2, Beetle 3.
            body.bodyIndex = (BodyIndex)BodyCatalog.bodyPrefabs.Count;
            body.inputBank = o.AddComponent<InputBankTest>();
            // Aim is along +z; with no move input, a blink of distance 25 lands (0, 0, 25) away in
            // the tests.
            body.inputBank.aimDirection = new Vector3(0f, 0f, 1f);
            o.AddComponent<EntityStateMachine>();
            SkillLocator locator = o.AddComponent<SkillLocator>();
            locator.primary = Slot(primary);
            locator.utility = Slot(utility);
            locator.special = Slot(special);
            BodyCatalog.bodyPrefabs.Add(o);
            return o;
        }

        public static SkillDef UtilityDef(GameObject body)
        {
            SkillFamily family = body.GetComponent<SkillLocator>().utility.skillFamily;
            return family.variants[family.defaultVariantIndex].skillDef;
        }

        // Puts the body's state machine into the state.
        public static T Enter<T>(GameObject body, T state) where T : EntityState
        {
            body.GetComponent<EntityStateMachine>().SetState(state);
            return state;
        }

        // Activates the body's utility skill from its skill def, with the given move input.
        public static EntityState Utility(GameObject body, Vector3 move)
        {
            body.GetComponent<CharacterBody>().inputBank.moveVector = move;
            // A fresh state is made from the current def's state type, so once the plugin has
            // swapped the def, Commando gets a blink rather than a roll.
            return Enter(body, EntityStateCatalog.InstantiateState(UtilityDef(body).activationState));
        }

        // Fires one Commando bullet that hits the given bodies in turn.
        public static void Bullet(BulletAttack.HitCallback callback, params GameObject[] targets)
        {
            BulletAttack bullet = new BulletAttack { owner = Commando, hitCallback = callback };
            foreach (GameObject t in targets)
                bullet.hurtBoxes.Add(new HurtBox { healthComponent = new HealthComponent { body = t.GetComponent<CharacterBody>() } });
            bullet.Fire();
        }
    }
}
