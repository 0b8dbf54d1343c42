/*
 * Tests the plug-in through the game classes: each test builds players, altars, creatures, doors
 * or chests, calls the game methods the plug-in changes, and checks the result. The plug-in is
 * loaded once in a static field, so settings a test changes are put back in a finally block.
 * Console commands go through a fresh Terminal each time, and its output list is the answer. Chest
 * tests place the local player thousands of metres out, since every object made in any test stays
 * findable for the whole run.
 */
using System.Collections.Generic;
using System.Linq;
using BogusFreeBossSummons;
using Cjayride.BossLootChests;
using UnityEngine;
using Xunit;

// One class, so the tests run one after another: Harmony's patches and the live objects are
// shared, and each test places its own objects apart.
public class PluginTests
{
    /// <summary>
    /// Adding it as a component runs the plug-in's Awake and Start at once, as the mod loader's
    /// loading would.
    /// </summary>
    private static readonly Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    private static Player NewPlayer(float x, string offering, int count)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.transform.position = new Vector3(x, 0f, 0f);
        if (offering != null) player.GetInventory().AddItem(offering, count);
        return player;
    }

    private static OfferingBowl NewAltar(string boss)
    {
        OfferingBowl altar = new GameObject("altar").AddComponent<OfferingBowl>();
        // A null name gives an altar with no boss prefab, used to check that Interact still just
        // refuses.
        altar.m_bossPrefab = boss == null ? null : new GameObject(boss);
        altar.m_bossItem = new GameObject("TrophyDeer").AddComponent<ItemDrop>();
        altar.m_bossItems = 2;
        return altar;
    }

    /// <summary>
    /// Commands sit in a static table, so a new Terminal sees every registered command while its
    /// m_output holds only this line's answers.
    /// </summary>
    private static List<string> Run(string line)
    {
        Terminal console = new Terminal();
        console.TryRunCommand(line);
        return console.m_output;
    }

    [Fact]
    public void LoadBindsTheSettingsWithTheirDefaults()
    {
        Assert.Equal("Eikthyr,gd_king,Bonemass,Dragon,GoblinKing,SeekerQueen,Fader", plugin.Config.Bind("General", "FreeBosses", "", "").Value);
        Assert.Equal("DvergrKey", plugin.Config.Bind("General", "FreeDoorKeys", "", "").Value);
        Assert.Equal("SeekerQueen", plugin.Config.Bind("General", "NoLootChestBosses", "", "").Value);
        Assert.True(plugin.Config.Bind("SummonXP", "Enabled", false, "").Value);
        Assert.Equal(1f, plugin.Config.Bind("SummonXP", "XPFactor", 0f, "").Value);
    }

    [Fact]
    public void FreeAltarQueuesOneBossAndTakesNothing()
    {
        Player player = NewPlayer(0f, "TrophyDeer", 2);
        // The name has a leading space, lower case and "(Clone)", yet the test expects it to count
        // as Eikthyr, which is on the free list.
        OfferingBowl altar = NewAltar(" eikthyr(Clone)");
        // A held press is always refused.
        Assert.False(altar.Interact(player, true, false));
        Assert.True(altar.Interact(player, false, false));
        // Refused because a spawn is already queued.
        Assert.False(altar.Interact(player, false, false));
        // Both TrophyDeer remain, so the free altar took nothing.
        Assert.Equal(2, player.GetInventory().CountItems("TrophyDeer"));
        Assert.NotNull(altar.SpawnBoss());
        // SpawnBoss clears the queue, so the second call gives null and the next Interact is
        // accepted again.
        Assert.Null(altar.SpawnBoss());
        Assert.True(altar.Interact(player, false, false));
    }

    [Fact]
    public void AltarsThatAreNotFreeKeepTheCost()
    {
        // Troll is not on the free list: the 2-trophy cost is taken from 3, leaving 1, too few for
        // a second Troll altar.
        Player player = NewPlayer(0f, "TrophyDeer", 3);
        OfferingBowl troll = NewAltar("Troll");
        Assert.True(troll.Interact(player, false, false));
        Assert.Equal(1, player.GetInventory().CountItems("TrophyDeer"));
        Assert.False(NewAltar("Troll").Interact(player, false, false));
        // No boss prefab and an empty inventory: the test expects a plain refusal.
        Assert.False(NewAltar(null).Interact(NewPlayer(0f, null, 0), false, false));
    }

    [Fact]
    public void HoverTextShowsAFreeSummonOnlyOnFreeAltars()
    {
        // A free altar keeps its name line but offers "Summon (free)" instead of the cost.
        Assert.Equal("altar\n[<color=yellow><b>E</b></color>] Summon (free)", NewAltar("Bonemass").GetHoverText());
        Assert.Equal("altar\n[<color=yellow><b>E</b></color>] Offer 2 TrophyDeer", NewAltar("Troll").GetHoverText());
    }

    /// <summary>
    /// The fields are set while the object is inactive, so they already hold these values when
    /// Awake runs.
    /// </summary>
    private static Tameable NewCreature(float unsummonDistance, float logoutSeconds, Skills.SkillType skill)
    {
        GameObject go = new GameObject("creature");
        go.SetActive(false);
        Tameable tame = go.AddComponent<Tameable>();
        tame.m_unsummonDistance = unsummonDistance;
        tame.m_unsummonOnOwnerLogoutSeconds = logoutSeconds;
        tame.m_levelUpOwnerSkill = skill;
        tame.m_levelUpFactor = 2f;
        go.SetActive(true);
        return tame;
    }

    [Fact]
    public void SummonsGiveTheirOwnerBloodMagic()
    {
        try
        {
            // Bind returns the plug-in's own entry, so setting Value changes the live setting.
            plugin.Config.Bind("SummonXP", "XPFactor", 1f, "").Value = 0.5f;
            // Distance 0 with a 10 s logout timer and no skill: the test expects BloodMagic at the
            // 0.5 factor.
            Tameable summon = NewCreature(0f, 10f, Skills.SkillType.None);
            Assert.Equal(Skills.SkillType.BloodMagic, summon.m_levelUpOwnerSkill);
            Assert.Equal(0.5f, summon.m_levelUpFactor);
            // A creature that already has a skill keeps its factor of 2.
            Assert.Equal(2f, NewCreature(50f, 0f, Skills.SkillType.BloodMagic).m_levelUpFactor);
            // No unsummon distance and no logout timer: left without a skill.
            Assert.Equal(Skills.SkillType.None, NewCreature(0f, 0f, Skills.SkillType.None).m_levelUpOwnerSkill);
            plugin.Config.Bind("SummonXP", "Enabled", true, "").Value = false;
            // With SummonXP disabled, even an unsummon distance of 50 gives no skill.
            Assert.Equal(Skills.SkillType.None, NewCreature(50f, 0f, Skills.SkillType.None).m_levelUpOwnerSkill);
        }
        finally
        {
            // Both settings go back to their defaults so later tests see what the plug-in bound.
            plugin.Config.Bind("SummonXP", "XPFactor", 1f, "").Value = 1f;
            plugin.Config.Bind("SummonXP", "Enabled", true, "").Value = true;
        }
    }

    [Fact]
    public void ListedDoorKeysAreNotNeeded()
    {
        Player player = NewPlayer(0f, null, 0);
        Door sealedDoor = new GameObject("door").AddComponent<Door>();
        sealedDoor.m_keyItem = new GameObject("DvergrKey").AddComponent<ItemDrop>();
        Door cryptDoor = new GameObject("door").AddComponent<Door>();
        cryptDoor.m_keyItem = new GameObject("CryptKey").AddComponent<ItemDrop>();
        // DvergrKey is on the default free-key list, so the door opens for an empty inventory,
        // while CryptKey keeps the usual check.
        Assert.True(sealedDoor.HaveKey(player));
        Assert.False(cryptDoor.HaveKey(player));
    }

    [Fact]
    public void ListedBossesSkipTheLootChest()
    {
        Assert.True(BountyTargets.SkipChestCapture(new GameObject("SeekerQueen(Clone)").AddComponent<Character>()));
        Assert.False(BountyTargets.SkipChestCapture(new GameObject("Eikthyr(Clone)").AddComponent<Character>()));
        // A null character gives false rather than an exception.
        Assert.False(BountyTargets.SkipChestCapture(null));
    }

    private static Container NewChest(string name, Vector3 position, long creator, int stacks)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        go.AddComponent<Piece>().m_creator = creator;
        Container chest = go.AddComponent<Container>();
        // Stacks hold 10, 11, …: i = 0 gives 10 and i = 1 gives 11, the amounts checked after the
        // pull.
        for (int i = 0; i < stacks; i++) chest.GetInventory().AddItem("Coins", 10 + i);
        return chest;
    }

    [Fact]
    public void PullLootListsContainersAndPullsBossChests()
    {
        // x = 10000 keeps this player away from objects other tests left behind.
        Player.m_localPlayer = NewPlayer(10000f, null, 0);
        // Offset (3, 4) from the player is 5 m sideways (3-4-5) at height 50, the numbers in the
        // first listed line.
        Container boss = NewChest("piece_chest_blackmetal(Clone)", new Vector3(10003f, 50f, 4f), 0, 2);
        NewChest("piece_chest_blackmetal(Clone)", new Vector3(10010f, 0f, 0f), 0, 0);
        // A creator of 42 marks it as player-built.
        Container built = NewChest("piece_chest_blackmetal(Clone)", new Vector3(10000f, 0f, 20f), 42, 1);
        NewChest("piece_chest_wood(Clone)", new Vector3(10000f, 0f, -30f), 0, 0);
        NewChest("piece_chest_wood(Clone)", new Vector3(10400f, 0f, 0f), 0, 1);

        List<string> listed = Run("bogus_pullloot");
        Assert.Equal(4, listed.Count);
        Assert.StartsWith("#1 piece_chest_blackmetal: 5 m away sideways, height 50 (you 0), 2 stacks <- boss loot chest", listed[0]);
        Assert.EndsWith("0 stacks <- boss loot chest", listed[1]);
        Assert.EndsWith("1 stacks (player-built)", listed[2]);
        Assert.Equal(2, boss.GetInventory().GetAllItems().Count);

        // The answer has five lines, the last reporting the two stacks dropped.
        List<string> pulled = Run("bogus_pullloot 100 pull 500");
        Assert.Equal(5, pulled.Count);
        Assert.Equal("Dropped 2 stacks from boss loot chests at your feet.", pulled[4]);
        Assert.Empty(boss.GetInventory().GetAllItems());
        Assert.Single(built.GetInventory().GetAllItems());
        // Expected drop point: the player's (10000, 0, 0) moved 1 up and 1 forward, giving (10000,
        // 1, 1).
        int[] dropped = Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None)
            .Where(d => d.transform.position.Equals(new Vector3(10000f, 1f, 1f)))
            .Select(d => d.m_itemData.m_stack).ToArray();
        // Both boss-chest stacks drop with their amounts; the player-built chest keeps its stack.
        Assert.Equal(new[] { 10, 11 }, dropped);
    }

    [Fact]
    public void PullLootAnswersWhenNothingIsFound()
    {
        Player.m_localPlayer = NewPlayer(20000f, null, 0);
        NewChest("piece_chest_wood(Clone)", new Vector3(20003f, 0f, 4f), 0, 1);
        // The chest is 5 m away sideways, beyond the 4 m that the answer names.
        Assert.Equal(new[] { "No containers with items within 4 m." }, Run("bogus_pullloot 500 4"));
        // With no local player the command answers "No player." instead of listing.
        Player.m_localPlayer = null;
        Assert.Equal(new[] { "No player." }, Run("bogus_pullloot"));
    }
}
