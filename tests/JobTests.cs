// One test a job of the design, then the rules the jobs rest on, through the example's game with
// the plugin loaded once and settings that are not the defaults.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using EntityStates.Huntress;
using Example;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// All tests share one plugin load and the same four bodies and run one at a time, so each test
/// measures from counts taken at its start.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Console output is sent here before Load runs, so the plugin's load message can be asserted.
    /// </summary>
    static readonly StringWriter log = new StringWriter();

    // Writes the settings file, then loads the plugin once, before any test runs.
    static JobTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The file name is the plugin's GUID plus .cfg, the path the BaseUnityPlugin stub reads;
        // the tests look for the values 1.125, 3 and 4.
        File.WriteAllText("BepInEx/config/com.prilavel.commandobuff.cfg",
            "[Commando]\nPrimary damage coefficient = 1.125\nSuppressive Fire damage coefficient = 3\nBlink cooldown = 4\n");
        System.Console.SetOut(log);
        Host.Load();
    }

    static bool Pass(BulletAttack bullet, ref BulletAttack.BulletHit hit)
    {
        return false;
    }

    static List<string> Afflictions(GameObject body)
    {
        return body.GetComponent<CharacterBody>().afflictions;
    }

    // Blinks the body with a move input and an original blink distance; gives how far it moved.
    static string Blink(GameObject body, Vector3 move, float distance)
    {
        Vector3 before = body.transform.position;
        EntityStateCatalog.stateConfigurations[typeof(BlinkState)]["blinkDistance"] = distance;
        Host.Utility(body, move);
        // Adding before times -1 gives the displacement, since the Vector3 stub has no
        // subtraction.
        return (body.transform.position + before * -1f).ToString();
    }

    [Fact]
    public void LoadLogsAndLoadsTheHuntressBank()
    {
        Assert.Contains("[Info   :Commando Buff] Commando Buff v7.0.0 loaded", log.ToString());
        Assert.Contains("char_Huntress", AkSoundEngine.loaded);
    }

    [Fact]
    public void DoubleTapTakesThePrimarySetting()
    {
        // Resetting to 1 first means the value can only reach 1.125 through the hooked OnEnter.
        FirePistol2.damageCoefficient = 1f;
        Host.Enter(Host.Commando, new FirePistol2());
        Assert.Equal(1.125f, FirePistol2.damageCoefficient);
    }

    [Fact]
    public void SuppressiveFireTakesItsSetting()
    {
        FireBarrage.damageCoefficient = 1f;
        Host.Enter(Host.Commando, new FireBarrage());
        Assert.Equal(3f, FireBarrage.damageCoefficient);
    }

    [Fact]
    public void BarrageHitsApplyPulverizeBurnBleedInTurnAndSkipCommando()
    {
        List<string> got = Afflictions(Host.Beetle);
        int start = got.Count;
        Host.Enter(Host.Commando, new FireBarrage());
        Host.Bullet(Pass, Host.Beetle, Host.Commando, Host.Beetle, Host.Beetle);
        List<string> added = got.GetRange(start, got.Count - start);
        // The Pulverize, Burn, Bleed cycle may start anywhere after earlier barrage hits, so the
        // list is rotated to begin at bdPulverized. If Commando's hit used up a turn k+1, the
        // three Beetle hits would take turns k, k+2 and k+3, repeating one debuff and missing
        // another.
        int p = added.IndexOf("bdPulverized");
        Assert.Equal(new[] { "bdPulverized", "Burn 5s by CommandoBody", "Bleed 3s by CommandoBody" }, added.Skip(p).Concat(added.Take(p)));
        Assert.Empty(Afflictions(Host.Commando));
    }

    [Fact]
    public void OnlyBarrageBulletsAreWrappedAndKeepTheirCallbacksResult()
    {
        List<string> got = Afflictions(Host.Lemurian);
        int start = got.Count, hits = 0;
        Host.Enter(Host.Commando, new FirePistol2());
        Host.Bullet(Pass, Host.Lemurian, Host.Lemurian);
        Assert.Equal(start, got.Count);
        Host.Enter(Host.Commando, new PrepBarrage());
        Host.Bullet((BulletAttack b, ref BulletAttack.BulletHit h) => { hits++; return true; }, Host.Lemurian, Host.Lemurian);
        // The callback returns true on its first hit, and only one hit and one debuff are
        // expected, so the wrapper must hand that result back to the bullet.
        Assert.Equal(1, hits);
        Assert.Equal(start + 1, got.Count);
    }

    [Fact]
    public void BlinkReplacesCommandosRollAndLeavesHuntressAlone()
    {
        SkillDef blink = Host.UtilityDef(Host.Commando), huntress = Host.UtilityDef(Host.Huntress);
        Assert.Equal("CMDBLINK", blink.skillName);
        Assert.Equal(typeof(BlinkState), blink.activationState.stateType);
        // The 4 comes from the settings file; 1 charge and clear sprint flags differ from the
        // Huntress def, which keeps its 2 charges.
        Assert.Equal(4f, blink.baseRechargeInterval);
        Assert.Equal(1, blink.baseMaxStock);
        Assert.False(blink.canceledFromSprinting || blink.cancelSprintingOnActivation);
        Assert.Equal("HuntressBodyBlink", huntress.skillName);
        Assert.Equal(2, huntress.baseMaxStock);
    }

    [Fact]
    public void CommandoBlinksAlongMoveInputKeepingItsLength()
    {
        // (0.3, 0, 0.4) has length 0.5 and normalizes to (0.6, 0, 0.8); scaled to the original
        // vector's length of 25, that is (15, 0, 20).
        Assert.Equal("(15, 0, 20)", Blink(Host.Commando, new Vector3(0.3f, 0f, 0.4f), 25f));
    }

    [Fact]
    public void BlinkKeepsTheOriginalVectorWithoutInputOrForOtherBodiesAndNearZeroBecomesTen()
    {
        Assert.Equal("(0, 0, 25)", Blink(Host.Commando, new Vector3(), 25f));
        Assert.Equal("(0, 0, 25)", Blink(Host.Huntress, new Vector3(1f, 0f, 0f), 25f));
        // With distance 0 the original vector is near zero, so it is replaced by one of length 10
        // along the move input (1, 0, 0).
        Assert.Equal("(10, 0, 0)", Blink(Host.Commando, new Vector3(1f, 0f, 0f), 0f));
    }

    [Fact]
    public void CommandoBlinkPlaysTheBeginSoundAndSpawnsTheEffectWhereItLands()
    {
        int sounds = Util.played.Count, effects = EffectManager.spawned.Count;
        Blink(Host.Commando, new Vector3(1f, 0f, 0f), 25f);
        string begin = "Play_huntress_shift_mini_blink on CommandoBody";
        // One blink is expected to play the begin sound twice and the Huntress end sound not at
        // all.
        Assert.Equal(new[] { begin, begin }, Util.played.Skip(sounds));
        Assert.Equal(new[] { "HuntressBlinkEffect at " + Host.Commando.transform.position }, EffectManager.spawned.Skip(effects));
    }

    [Fact]
    public void ABeginSoundThatDoesNotPlayFallsBackToTheDodgeSound()
    {
        int sounds = Util.played.Count;
        // Play_missing is in no loaded bank, so the expected sound is the Commando dodge sound
        // from DodgeState's configuration.
        Host.Enter(Host.Commando, new BlinkState { beginSoundString = "Play_missing" });
        Assert.Equal(new[] { "Play_commando_shift on CommandoBody" }, Util.played.Skip(sounds));
    }

    [Fact]
    public void SkillTextsCarryTheConfiguredPercentagesToOneDecimal()
    {
        SkillLocator locator = Host.Commando.GetComponent<SkillLocator>();
        SkillDef primary = locator.primary.skillFamily.variants[0].skillDef, special = locator.special.skillFamily.variants[0].skillDef;
        // 1.125 shows as 112.5% and 3 as 300%: at most one decimal, with a trailing .0 dropped.
        Assert.Equal("双重射击 快速射击，造成 112.5% 伤害。", primary.skillNameToken + " " + primary.skillDescriptionToken);
        Assert.Equal("压制射击 连续射击，每发造成 300% 伤害。命中时依次附加：破甲、燃烧、流血。", special.skillNameToken + " " + special.skillDescriptionToken);
    }
}
