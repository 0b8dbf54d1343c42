// The host's part: loads the plug-in as the mod loader does, makes the game's calls once, then
// runs each line typed on standard input through the console.
using System;
using BogusFreeBossSummons;
using Cjayride.BossLootChests;
using UnityEngine;

/// <summary>
/// Program.Main loads the plug-in, sets up one of each game object it changes (altar, summon, door,
/// boss chest), prints how each behaves, then passes typed lines to the console.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // AddComponent on an active object invokes Awake and Start, if the component has them,
        // right away, so the plug-in's set-up has run before any game call below.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Player player = new GameObject("Player").AddComponent<Player>();
        // Code that reads Player.m_localPlayer now finds this player, whose inventory is empty.
        Player.m_localPlayer = player;

        OfferingBowl altar = new GameObject("offeraltar_deer").AddComponent<OfferingBowl>();
        altar.m_bossPrefab = new GameObject("Eikthyr");
        altar.m_bossItem = new GameObject("TrophyDeer").AddComponent<ItemDrop>();
        altar.m_bossItems = 2;
        Console.WriteLine("Altar hover text: " + altar.GetHoverText().Replace("\n", " | "));
        // The player holds no TrophyDeer and the altar asks for 2, so the game's own check (0 < 2)
        // refuses; a printed True means the plug-in waived the cost.
        Console.WriteLine("Altar pressed without an offering: " + altar.Interact(player, false, false));
        // SpawnBoss gives null when nothing was queued, so this line relies on the Interact above
        // having queued the boss.
        Console.WriteLine("Boss spawned: " + altar.SpawnBoss().name);

        GameObject summonObject = new GameObject("Skeleton_Friendly(Clone)");
        // While the object is inactive, AddComponent holds back Tameable's Awake until
        // SetActive(true), so m_unsummonDistance is already 100 when Awake runs.
        summonObject.SetActive(false);
        Tameable summon = summonObject.AddComponent<Tameable>();
        summon.m_unsummonDistance = 100f;
        summonObject.SetActive(true);
        // Tameable starts at None and x1, so any other output was set during Awake.
        Console.WriteLine("Summon gives its owner: " + summon.m_levelUpOwnerSkill + " x" + summon.m_levelUpFactor);

        Door door = new GameObject("dvergrtown_door").AddComponent<Door>();
        door.m_keyItem = new GameObject("DvergrKey").AddComponent<ItemDrop>();
        // HaveKey is true only when the door has no key item or the inventory holds one, and this
        // inventory is empty.
        Console.WriteLine("Door opens without DvergrKey: " + door.HaveKey(player));

        GameObject chest = new GameObject("piece_chest_blackmetal(Clone)");
        // At (3, 50, 4) with the player at the origin, the chest is 5 m away sideways (3-4-5) and
        // 50 m up.
        chest.transform.position = new Vector3(3f, 50f, 4f);
        chest.AddComponent<ZNetView>();
        Inventory loot = chest.AddComponent<Container>().GetInventory();
        loot.AddItem("Coins", 250);
        loot.AddItem("TrophySeekerQueen", 1);
        Character queen = new GameObject("SeekerQueen(Clone)").AddComponent<Character>();
        Console.WriteLine("BossLootChests skips the chest for SeekerQueen: " + BountyTargets.SkipChestCapture(queen));

        Terminal console = new Terminal();
        string line;
        // ReadLine returns null at end of input, which ends the loop.
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            // The same Terminal serves every line, so its output is cleared first and only this
            // line's answers are printed.
            console.m_output.Clear();
            console.TryRunCommand(line);
            foreach (string answer in console.m_output) Console.WriteLine(answer);
        }
    }
}
