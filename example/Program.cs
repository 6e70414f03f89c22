// The start: loads the plugin into the example's game and plays each job, printing what came back.
using System;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Counts hits over every bullet in Main; the last line printed expects 8: barrage hits 3 +
        /// 1 + 3, then one pistol hit.
        /// </summary>
        static int hits;

        static bool Hit(BulletAttack bullet, ref BulletAttack.BulletHit hit)
        {
            hits++;
            return false;
        }

        static void Blink(string what, GameObject body, Vector3 move)
        {
            // Positions carry over between blinks, so each line starts where the previous blink on
            // that body ended.
            Vector3 before = body.transform.position;
            Host.Utility(body, move);
            Console.WriteLine(what + ": " + before + " -> " + body.transform.position);
        }

        static void Show(string what, SkillDef def)
        {
            Console.WriteLine(what + ": " + def.skillName + " '" + def.skillNameToken + "' " + def.skillDescriptionToken);
        }

        static void ShowUtility(GameObject body)
        {
            SkillDef def = Host.UtilityDef(body);
            Show(body.name + " utility", def);
            Console.WriteLine("  cooldown " + def.baseRechargeInterval + ", stock " + def.baseMaxStock + ", state " + def.activationState.stateType.Name);
        }

        public static void Main()
        {
            Host.Load();
            Host.Enter(Host.Commando, new FirePistol2());
            // Entering FireBarrage last makes the next two bullets barrage bullets; entering
            // FirePistol2 again below ends that, so the single Lemurian hit after it is expected
            // to add no debuff.
            Host.Enter(Host.Commando, new FireBarrage());
            // Commando is among the targets to show in the printed lists that its own hit gets no
            // debuff.
            Host.Bullet(Hit, Host.Lemurian, Host.Lemurian, Host.Commando, Host.Lemurian);
            Host.Bullet(Hit, Host.Beetle, Host.Beetle, Host.Beetle);
            Host.Enter(Host.Commando, new FirePistol2());
            Host.Bullet(Hit, Host.Lemurian);
            Blink("Commando blink with move input (1, 0, 0)", Host.Commando, new Vector3(1f, 0f, 0f));
            Blink("Commando blink without move input", Host.Commando, new Vector3());
            Blink("Huntress blink with move input (1, 0, 0)", Host.Huntress, new Vector3(1f, 0f, 0f));

            Console.WriteLine();
            // These show the configured values only because the hooked OnEnter of each state set
            // them above.
            Console.WriteLine("Double Tap damage coefficient: " + FirePistol2.damageCoefficient);
            Console.WriteLine("Suppressive Fire damage coefficient: " + FireBarrage.damageCoefficient);
            Console.WriteLine("Bullet hits: " + hits + " (barrage hits Lemurian 3, Commando 1, Beetle 3; then one pistol hit on Lemurian)");
            foreach (GameObject body in new[] { Host.Lemurian, Host.Beetle, Host.Commando })
                Console.WriteLine(body.name + " debuffs: " + string.Join(", ", body.GetComponent<CharacterBody>().afflictions));
            ShowUtility(Host.Commando);
            ShowUtility(Host.Huntress);
            SkillLocator locator = Host.Commando.GetComponent<SkillLocator>();
            // Reads variants[0] directly, while Host.UtilityDef uses the default variant index.
            Show("Commando primary", locator.primary.skillFamily.variants[0].skillDef);
            Show("Commando special", locator.special.skillFamily.variants[0].skillDef);
            // Both are lists that the example's game appends to, so they cover the whole run.
            Console.WriteLine("Sounds played: " + string.Join(", ", Util.played));
            Console.WriteLine("Effects spawned: " + string.Join(", ", EffectManager.spawned));
        }
    }
}
