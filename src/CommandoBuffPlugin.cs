/*
 * Reworks the Commando survivor once the plugin loads. Its primary and special get damage
 * coefficients from config, special bullet hits cycle through three debuffs, and its utility roll
 * is swapped for a copy of Huntress's blink. Awake binds the config, installs hooks on entity
 * states and on BulletAttack.Fire, and defers catalog work to RoR2Application.onLoad, when body
 * prefabs and buffs can be looked up. The barrage path links IsFiringBarrage, the wrapped hit
 * callback and ApplyNextDebuff, which share the debuffCycle counter. The blink hooks only act when
 * the state's machine sits on a CommandoBody, so Huntress's own blink is unchanged.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Huntress;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace CommandoBuff
{
    [BepInPlugin("com.prilavel.commandobuff", "Commando Buff", "7.0.0")]
    public class CommandoBuffPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned in Awake; the static helpers and every hook log through it, so none of them may
        /// run before Awake.
        /// </summary>
        public static CommandoBuffPlugin Inst;
        /// <summary>
        /// Stays -1 until FindPulverizeBuff finds a match; while it is negative, ApplyNextDebuff's
        /// first step adds nothing but still uses up its turn.
        /// </summary>
        private int pulverizeBuff = -1;
        /// <summary>
        /// One counter for every shooter and every target, so the rotation is global rather than
        /// per enemy.
        /// </summary>
        private int debuffCycle = 0;

        /// <summary>
        /// Damage values are read on each state entry, so a changed Value applies to the next shot;
        /// the skill text and blink cooldown copy their values only once, at load.
        /// </summary>
        ConfigEntry<float> cfgPrimary;
        ConfigEntry<float> cfgBarrageDamage;
        ConfigEntry<float> cfgBlinkCooldown;

        /// <summary>
        /// Includes public, non-public, static and instance members, so one helper works however
        /// the game declares the field; returns null when no field has that name.
        /// </summary>
        static System.Reflection.FieldInfo FieldOf(Type t, string name)
        {
            return t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance);
        }

        /// <summary>
        /// A static field is changed for every instance of the state type; an instance field
        /// changes only inst, and a null inst leaves it untouched.
        /// </summary>
        static void SetFloat(Type t, string name, float v, object inst)
        {
            var f = FieldOf(t, name);
            if (f == null) { Inst.Logger.LogWarning("field not found: " + t.Name + "." + name); return; }
            if (f.IsStatic) f.SetValue(null, v);
            else if (inst != null) f.SetValue(inst, v);
        }

        /// <summary>
        /// Turns a coefficient into percent text with at most one decimal, using '.' whatever the
        /// locale: 1.2 gives "120", 2.5 gives "250", 1.234 gives "123.4".
        /// </summary>
        static string Pct(float v)
        {
            return (v * 100f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
        }

        void Awake()
        {
            Inst = this;
            cfgPrimary = Config.Bind("Commando", "Primary damage coefficient", 1.2f, "Double Tap damage (vanilla 1.0)");
            cfgBarrageDamage = Config.Bind("Commando", "Suppressive Fire damage coefficient", 2.5f, "Per bullet (vanilla 1.0)");
            cfgBlinkCooldown = Config.Bind("Commando", "Blink cooldown", 5f, "Seconds");
            Logger.LogInfo("Commando Buff v7.0.0 loaded");

            // Loads the Huntress sound bank, whose sounds the cloned blink plays on Commando; a
            // failure is only logged and the hooks below are still installed.
            try
            {
                uint bid;
                var rr = AkSoundEngine.LoadBank("char_Huntress", out bid);
                Logger.LogInfo("LoadBank char_Huntress = " + rr + " (id " + bid + ")");
            }
            catch (Exception e) { Logger.LogWarning("bank load failed: " + e.Message); }

            // The coefficient is written before orig runs, so anything the original OnEnter reads
            // already sees the configured value.
            On.EntityStates.Commando.CommandoWeapon.FirePistol2.OnEnter += (orig, self) =>
            {
                SetFloat(typeof(FirePistol2), "damageCoefficient", cfgPrimary.Value, self);
                orig(self);
            };

            On.EntityStates.Commando.CommandoWeapon.FireBarrage.OnEnter += (orig, self) =>
            {
                SetFloat(typeof(FireBarrage), "damageCoefficient", cfgBarrageDamage.Value, self);
                orig(self);
            };

            // Only bullets whose owner is in a barrage state get the wrapper. It calls the
            // original callback first and keeps its return value, so normal hit handling still
            // decides whether the bullet goes on. If anything throws, the error is logged and the
            // hit returns true.
            On.RoR2.BulletAttack.Fire += (orig, self) =>
            {
                var original = self.hitCallback;
                if (IsFiringBarrage(self.owner))
                {
                    self.hitCallback = (BulletAttack ba, ref BulletAttack.BulletHit hitInfo) =>
                    {
                        bool keep = true;
                        try
                        {
                            if (original != null) keep = original(ba, ref hitInfo);
                            ApplyNextDebuff(hitInfo, ba.owner);
                        }
                        catch (Exception e) { Inst.Logger.LogWarning("debuff err: " + e.Message); }
                        return keep;
                    };
                }
                // The finally puts the original callback back even if Fire throws, so a reused
                // BulletAttack never keeps or stacks the wrapper.
                try { orig(self); }
                finally { self.hitCallback = original; }
            };

            // For Commando with movement input, the blink keeps the original's distance but
            // follows the input direction instead. Example: input (0,0,1) and an original vector
            // of length 6 give (0,0,6); below length 0.1 the distance becomes 10. With no input
            // (squared length at most 0.01) or on an error, the original vector is returned.
            On.EntityStates.Huntress.BlinkState.GetBlinkVector += (orig, self) =>
            {
                try
                {
                    CharacterBody b = self.outer != null ? self.outer.GetComponent<CharacterBody>() : null;
                    if (b != null && b.bodyIndex == BodyCatalog.FindBodyIndex("CommandoBody"))
                    {
                        Vector3 mv = b.inputBank.moveVector;
                        if (mv.sqrMagnitude > 0.01f)
                        {
                            Vector3 v = orig(self);
                            float dist = v.magnitude;
                            if (dist < 0.1f) dist = 10f;
                            return mv.normalized * dist;
                        }
                    }
                }
                catch (Exception e) { Inst.Logger.LogWarning("blink dir err: " + e.Message); }
                return orig(self);
            };

            // Runs after the original OnEnter. For Commando it plays the state's begin sound, then
            // the Commando dodge sound if PlaySound returns id 0, and spawns the blink effect at
            // the body's current position. Each blink writes several info log lines.
            On.EntityStates.Huntress.BlinkState.OnEnter += (orig, self) =>
            {
                orig(self);
                try
                {
                    CharacterBody b = self.outer != null ? self.outer.GetComponent<CharacterBody>() : null;
                    if (b == null || b.bodyIndex != BodyCatalog.FindBodyIndex("CommandoBody")) return;
                    // play blink sound and particle effect at commando position
                    string beginSound = self.beginSoundString;
                    string endSound = self.endSoundString;
                    Inst.Logger.LogInfo("blink sounds: begin='" + beginSound + "' end='" + endSound + "' prefab=" + (BlinkState.blinkPrefab == null ? "null" : BlinkState.blinkPrefab.name));
                    if (!string.IsNullOrEmpty(beginSound))
                    {
                        uint id = Util.PlaySound(beginSound, self.outer.gameObject);
                        Inst.Logger.LogInfo("played sound '" + beginSound + "' id=" + id);
                        if (id == 0)
                        {
                            string fb = GetCommandoDodgeSound();
                            if (!string.IsNullOrEmpty(fb))
                            {
                                uint id2 = Util.PlaySound(fb, self.outer.gameObject);
                                Inst.Logger.LogInfo("fallback sound '" + fb + "' id=" + id2);
                            }
                        }
                    }

                    GameObject blinkFx = BlinkState.blinkPrefab;
                    if (blinkFx != null)
                    {
                        EffectData ed = new EffectData();
                        ed.origin = self.outer.transform.position;
                        ed.rotation = Quaternion.identity;
                        ed.scale = 1f;
                        EffectManager.SpawnEffect(blinkFx, ed, true);
                        Inst.Logger.LogInfo("spawned blink effect " + blinkFx.name);
                    }
                }
                catch (Exception e) { Inst.Logger.LogWarning("blink sound err: " + e.Message); }
            };

            // Each step has its own try, so one failing lookup does not stop the text update or
            // the blink install.
            RoR2Application.onLoad += () =>
            {
                try { FindPulverizeBuff(); }
                catch (Exception e) { Logger.LogWarning("buff lookup failed: " + e.Message); }
                try { UpdateSkillText(); }
                catch (Exception e) { Logger.LogWarning("text update failed: " + e.Message); }
                try { AddBlinkSkill(); }
                catch (Exception e) { Logger.LogWarning("blink add failed: " + e.Message); }
            };
        }

        /// <summary>
        /// Null means no lookup has run yet; an empty string records a failed lookup so it is not
        /// retried.
        /// </summary>
        static string cachedDodgeSound;

        static string GetCommandoDodgeSound()
        {
            if (cachedDodgeSound != null) return cachedDodgeSound;
            try
            {
                // A throwaway instance is passed to InitializeStateFields before the static field
                // is read; if that field is still null, nothing is cached and the next call looks
                // again.
                EntityStates.Commando.DodgeState inst = new EntityStates.Commando.DodgeState();
                EntityStateCatalog.InitializeStateFields(inst);
                cachedDodgeSound = EntityStates.Commando.DodgeState.dodgeSoundString;
                Inst.Logger.LogInfo("commando dodge sound = '" + cachedDodgeSound + "'");
            }
            catch (Exception e)
            {
                Inst.Logger.LogWarning("dodge sound lookup failed: " + e.Message);
                cachedDodgeSound = "";
            }
            return cachedDodgeSound;
        }

        /// <summary>
        /// Checks every state machine on the owner and returns true if any is exactly PrepBarrage
        /// or FireBarrage; subclasses don't match, and a null owner returns false.
        /// </summary>
        static bool IsFiringBarrage(GameObject owner)
        {
            if (owner == null) return false;
            EntityStateMachine[] machines = owner.GetComponents<EntityStateMachine>();
            for (int i = 0; i < machines.Length; i++)
            {
                EntityStateMachine m = machines[i];
                if (m == null || m.state == null) continue;
                System.Type t = m.state.GetType();
                if (t == typeof(FireBarrage)) return true;
                if (t == typeof(PrepBarrage)) return true;
            }
            return false;
        }

        void FindPulverizeBuff()
        {
            // Scans indices 0 to 255 and keeps the first buff whose name contains "Pulverized",
            // ignoring case.
            for (int i = 0; i < 256; i++)
            {
                BuffDef bd = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (bd == null || bd.name == null) continue;
                if (bd.name.IndexOf("Pulverized", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Only the first match is kept, so a later buff whose name also contains the
                    // text is ignored.
                    pulverizeBuff = i;
                    Logger.LogInfo("pulverize buff = " + bd.name + " (" + i + ")");
                    return;
                }
            }
            Logger.LogWarning("pulverize buff not found");
        }

        /// <summary>
        /// Takes hitHurtBox, falling back to hurtBox, and returns early for hits without a health
        /// component or body and for Commando bodies. Those early returns leave the counter
        /// unchanged, so only counted hits move the rotation.
        /// </summary>
        void ApplyNextDebuff(BulletAttack.BulletHit hitInfo, GameObject attacker)
        {
            HurtBox hb = hitInfo.hitHurtBox;
            if (hb == null) hb = hitInfo.hurtBox;
            if (hb == null) return;
            HealthComponent hc = hb.healthComponent;
            if (hc == null || hc.body == null) return;
            if (hc.body.bodyIndex == BodyCatalog.FindBodyIndex("CommandoBody")) return;

            // Example: with the counter at 7, pick is 1, so burn is applied and the counter
            // becomes 8; the next counted hit bleeds.
            int pick = debuffCycle % 3;
            debuffCycle++;
            GameObject victim = hc.body.gameObject;

            if (pick == 0)
            {
                if (pulverizeBuff >= 0)
                    hc.body.AddBuff((BuffIndex)pulverizeBuff);
            }
            else if (pick == 1)
            {
                // The damage over time is credited to the shooter.
                DotController.InflictDot(victim, attacker, DotController.DotIndex.Burn, 5f, 1f, null);
            }
            else
            {
                // Bleed gets 3 as its first numeric argument where burn gets 5; the second numeric
                // argument is 1 for both.
                DotController.InflictDot(victim, attacker, DotController.DotIndex.Bleed, 3f, 1f, null);
            }
        }

        /// <summary>
        /// Returns null for a missing slot, family or empty variant list; an out-of-range default
        /// index falls back to variant 0.
        /// </summary>
        static SkillDef GetSlotDefault(GenericSkill slot)
        {
            if (slot == null) return null;
            SkillFamily fam = slot.skillFamily;
            if (fam == null || fam.variants == null || fam.variants.Length == 0) return null;
            int di = (int)fam.defaultVariantIndex;
            if (di < 0 || di >= fam.variants.Length) di = 0;
            return fam.variants[di].skillDef;
        }

        /// <summary>
        /// Writes text into the token fields of the shared default SkillDefs, with percentages from
        /// Pct, so 1.2 shows as 120. It runs once at load, so later config edits do not update the
        /// text.
        /// </summary>
        void UpdateSkillText()
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab("CommandoBody");
            if (prefab == null) { Logger.LogWarning("CommandoBody missing for text update"); return; }
            SkillLocator locator = prefab.GetComponent<SkillLocator>();
            if (locator == null) { Logger.LogWarning("SkillLocator missing"); return; }

            SkillDef primaryDef = GetSlotDefault(locator.primary);
            if (primaryDef != null)
            {
                primaryDef.skillNameToken = "双重射击";
                primaryDef.skillDescriptionToken = "快速射击，造成 " + Pct(cfgPrimary.Value) + "% 伤害。";
                Logger.LogInfo("primary text set on " + primaryDef.skillName + ": " + primaryDef.skillDescriptionToken);
            }
            else Logger.LogWarning("primary skilldef null");

            SkillDef specialDef = GetSlotDefault(locator.special);
            if (specialDef != null)
            {
                specialDef.skillNameToken = "压制射击";
                specialDef.skillDescriptionToken = "连续射击，每发造成 " + Pct(cfgBarrageDamage.Value) + "% 伤害。命中时依次附加：破甲、燃烧、流血。";
                Logger.LogInfo("special text set on " + specialDef.skillName + ": " + specialDef.skillDescriptionToken);
            }
            else Logger.LogWarning("special skilldef null");
        }

        /// <summary>
        /// Instantiate makes a separate SkillDef, so Huntress's own utility is not changed by the
        /// overrides below. The copy then overwrites one entry of Commando's utility family rather
        /// than being added as a new variant.
        /// </summary>
        void AddBlinkSkill()
        {
            GameObject cmdPrefab = BodyCatalog.FindBodyPrefab("CommandoBody");
            GameObject hPrefab = BodyCatalog.FindBodyPrefab("HuntressBody");
            if (cmdPrefab == null || hPrefab == null) { Logger.LogWarning("body prefab missing"); return; }
            SkillLocator cmdLoc = cmdPrefab.GetComponent<SkillLocator>();
            SkillLocator hLoc = hPrefab.GetComponent<SkillLocator>();
            if (cmdLoc == null || cmdLoc.utility == null) { Logger.LogWarning("commando locator missing"); return; }
            if (hLoc == null || hLoc.utility == null) { Logger.LogWarning("huntress locator missing"); return; }

            SkillDef huntressDef = GetSlotDefault(hLoc.utility);
            if (huntressDef == null) { Logger.LogWarning("huntress default utility skilldef null"); return; }
            Logger.LogInfo("huntress utility = " + huntressDef.skillName + " state=" + (huntressDef.activationState.stateType == null ? "null" : huntressDef.activationState.stateType.Name) + " icon=" + (huntressDef.icon == null ? "null" : huntressDef.icon.name));

            // clone the Huntress Blink def with overrides
            SkillDef blink = UnityEngine.Object.Instantiate<SkillDef>(huntressDef);
            blink.baseRechargeInterval = cfgBlinkCooldown.Value;
            blink.baseMaxStock = 1;
            blink.skillName = "CMDBLINK";
            blink.skillNameToken = "闪现";
            blink.skillDescriptionToken = "向视角方向瞬移一段距离，冷却 " + cfgBlinkCooldown.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " 秒。";
            // With both flags false, sprinting neither cancels the blink nor is stopped by using
            // it.
            blink.canceledFromSprinting = false;
            blink.cancelSprintingOnActivation = false;

            // replace commando roll with blink
            SkillFamily fam = cmdLoc.utility.skillFamily;
            if (fam == null || fam.variants == null) { Logger.LogWarning("commando family missing"); return; }

            // Search order: the first variant that equals the default def or whose activation
            // state is DodgeState, then defaultVariantIndex, then 0. Example: variants [roll,
            // slide] with default 0 gives 0.
            SkillDef dodgeDef = GetSlotDefault(cmdLoc.utility);
            int targetIndex = -1;
            for (int i = 0; i < fam.variants.Length; i++)
            {
                SkillDef d = fam.variants[i].skillDef;
                if (d == null) continue;
                if (dodgeDef != null && d == dodgeDef) { targetIndex = i; break; }
                if (d.activationState.stateType == typeof(EntityStates.Commando.DodgeState)) { targetIndex = i; break; }
            }
            if (targetIndex < 0) targetIndex = (int)fam.defaultVariantIndex;
            if (targetIndex < 0 || targetIndex >= fam.variants.Length) targetIndex = 0;

            Logger.LogInfo("replacing utility variant #" + targetIndex + " (was " + (fam.variants[targetIndex].skillDef == null ? "null" : fam.variants[targetIndex].skillDef.skillName) + ")");
            // The variant is replaced inside the family's array. An empty variants array makes
            // this index throw, and the onLoad catch logs the error.
            fam.variants[targetIndex].skillDef = blink;
            Logger.LogInfo("blink installed into utility slot, cooldown " + cfgBlinkCooldown.Value + "s, icon " + (blink.icon == null ? "null" : blink.icon.name));
        }
    }
}
