// Stand-in for the game's host (the RoR2 game and its sound engine): only what the plugin calls,
// plus the plain fields where the game holds data, which the example fills.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

public enum AKRESULT
{
    AK_Success,
    AK_Fail
}

public static class AkSoundEngine
{
    // Each bank's event names, and the banks loaded.
    public static Dictionary<string, string[]> banks = new Dictionary<string, string[]>();
    public static List<string> loaded = new List<string>();
    internal static uint lastId;

    // Loads a bank from the table; a bank not in it fails.
    public static AKRESULT LoadBank(string name, out uint bankId)
    {
        bankId = 0;
        if (!banks.ContainsKey(name)) return AKRESULT.AK_Fail;
        if (!loaded.Contains(name)) loaded.Add(name);
        bankId = ++lastId;
        return AKRESULT.AK_Success;
    }
}

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;
    }

    public enum BodyIndex
    {
        None = -1
    }

    public enum BuffIndex { }

    public static class BodyCatalog
    {
        // A body's index is its place in this list.
        public static List<GameObject> bodyPrefabs = new List<GameObject>();

        public static BodyIndex FindBodyIndex(string name)
        {
            return (BodyIndex)bodyPrefabs.FindIndex(p => p.name == name);
        }

        public static GameObject FindBodyPrefab(string name)
        {
            return bodyPrefabs.Find(p => p.name == name);
        }
    }

    public class BuffDef : ScriptableObject { }

    public static class BuffCatalog
    {
        public static BuffDef[] buffDefs = new BuffDef[0];

        public static BuffDef GetBuffDef(BuffIndex index)
        {
            return index >= 0 && (int)index < buffDefs.Length ? buffDefs[(int)index] : null;
        }
    }

    public class CharacterBody : NetworkBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public InputBankTest inputBank;
        // The buffs and dots this body received, in order.
        public List<string> afflictions = new List<string>();

        public void AddBuff(BuffIndex index)
        {
            afflictions.Add(BuffCatalog.GetBuffDef(index).name);
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
    }

    public class HurtBox
    {
        public HealthComponent healthComponent;
    }

    public class HealthComponent
    {
        public CharacterBody body;
    }

    public static class DotController
    {
        public enum DotIndex
        {
            Bleed,
            Burn
        }

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration, float damageMultiplier, uint? maxStacksFromAttacker)
        {
            victimObject.GetComponent<CharacterBody>().afflictions.Add(dotIndex + " " + duration + "s by " + attackerObject.name);
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation;
        public float scale;
    }

    public static class EffectManager
    {
        // The effects spawned, by name and place.
        public static List<string> spawned = new List<string>();

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            spawned.Add(effectPrefab.name + " at " + effectData.origin);
        }
    }

    public static class Util
    {
        // The sounds that played, and on what.
        public static List<string> played = new List<string>();

        // A new id when a loaded bank holds the event, else 0.
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            foreach (string bank in AkSoundEngine.loaded)
            {
                if (Array.IndexOf(AkSoundEngine.banks[bank], soundString) < 0) continue;
                played.Add(soundString + " on " + gameObject.name);
                return ++AkSoundEngine.lastId;
            }
            return 0;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public EntityState state;

        public void SetState(EntityState newState)
        {
            newState.outer = this;
            state = newState;
            newState.OnEnter();
        }
    }

    public class BulletAttack
    {
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public struct BulletHit
        {
            public HurtBox hitHurtBox;
            public HurtBox hurtBox;
        }

        public GameObject owner;
        public HitCallback hitCallback;
        // Stands in for the raycast: what the bullet hits, in order.
        public List<HurtBox> hurtBoxes = new List<HurtBox>();

        public void Fire()
        {
            On.RoR2.BulletAttack.fire(this);
        }

        // Calls the hit callback for each hurt box; a callback that returns true stops the bullet.
        internal void OrigFire()
        {
            foreach (HurtBox box in hurtBoxes)
            {
                BulletHit hit = new BulletHit { hitHurtBox = box };
                if (hitCallback != null && hitCallback(this, ref hit)) break;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill utility;
        public GenericSkill special;
    }

    public class GenericSkill
    {
        public SkillFamily skillFamily;
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants;
        public uint defaultVariantIndex;
    }

    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public float baseRechargeInterval;
        public int baseMaxStock;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation;
    }
}

namespace RoR2.Orbs
{
    // The game's orbs live in this namespace, which the plugin imports.
    public class Orb { }
}
