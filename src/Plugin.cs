/*
 * Makes configured boss altars summon for free, lets doors whose key item is listed open without
 * it, and gives summoned creatures' owners Blood Magic skill XP, all through Harmony patches
 * applied in Awake. Awake must run first: it binds the config entries and sets Log, which every
 * patch and helper reads. Start then looks for a soft-dependency plugin's SkipChestCapture method
 * and, if present, patches it so listed bosses bypass that plugin's loot chest. Every name test
 * goes through Clean, which strips "(Clone)", and InList, a case-insensitive comma-list match. A
 * console command lists nearby containers and can empty boss loot chests onto the ground.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BogusFreeBossSummons
{
    // Free boss summons at the altars for the configured bosses: the altar's own spawn methods
    // are used, only the offering cost is skipped.
    [BepInDependency("cjayride.bosslootchests", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin("bogus.freebosssummons", "Bogus Free Boss Summons", "1.3.1")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ConfigEntry<string> FreeBosses;
        internal static ConfigEntry<string> FreeDoorKeys;
        internal static ConfigEntry<string> NoLootChestBosses;
        internal static ConfigEntry<bool> SummonXP;
        internal static ConfigEntry<float> SummonXPFactor;
        internal static ManualLogSource Log;
        private static Harmony _harmony;

        /// <summary>
        /// Holds "boss|offering" keys so IsFree logs each altar combination once while the process
        /// runs; HashSet.Add returns false on a repeat.
        /// </summary>
        private static readonly HashSet<string> logged = new HashSet<string>();

        private void Awake()
        {
            Log = Logger;
            FreeBosses = Config.Bind("General", "FreeBosses",
                "Eikthyr,gd_king,Bonemass,Dragon,GoblinKing,SeekerQueen,Fader",
                "Boss prefab names whose altar summons for free (no offering). Bosses not listed keep their vanilla cost.");
            FreeDoorKeys = Config.Bind("General", "FreeDoorKeys", "DvergrKey",
                "Key item prefab names that are no longer needed to open their door (DvergrKey = Sealbreaker, the Queen's sealed tower).");
            NoLootChestBosses = Config.Bind("General", "NoLootChestBosses", "SeekerQueen",
                "Boss prefab names whose loot drops normally instead of going into a BossLootChests chest (the Queen's sky arena makes the chest fall to the ground below).");
            SummonXP = Config.Bind("SummonXP", "Enabled", true,
                "Summoned creatures (Spirit Caller, Dead Raiser, Trollstav...) give the player they follow Blood Magic XP every time they hit something.");
            SummonXPFactor = Config.Bind("SummonXP", "XPFactor", 1f,
                "Blood Magic XP per summon hit, relative to the XP a player weapon hit gives. 1 = same as your own hit, 0.5 = half.");

            _harmony = new Harmony("bogus.freebosssummons");
            // PatchAll applies the attributed nested classes BowlInteract, BowlHover, SummonAwake
            // and DoorKey; SkipChestPostfix has no attribute and is patched by hand in Start.
            _harmony.PatchAll();

            new Terminal.ConsoleCommand("bogus_pullloot",
                "[radius] [pull] Lists containers with items nearby (any height). 'pull' drops boss loot chest contents at your feet.",
                PullLoot);

            Log.LogInfo("Bogus Free Boss Summons loaded. Free bosses: " + FreeBosses.Value + " | Free door keys: " + FreeDoorKeys.Value);
        }

        private void Start()
        {
            // If BossLootChests is installed, let the configured bosses drop their loot normally
            // instead of having it captured into a chest.
            try
            {
                // The type is looked up by name so this plugin loads without the dependency; a
                // null type leaves m null and takes the else branch.
                var bt = AccessTools.TypeByName("Cjayride.BossLootChests.BountyTargets");
                var m = bt == null ? null : AccessTools.Method(bt, "SkipChestCapture");
                if (m != null)
                {
                    // The postfix is found by its method name string, so the string must keep
                    // matching SkipChestPostfix.
                    _harmony.Patch(m, postfix: new HarmonyMethod(typeof(Plugin), "SkipChestPostfix"));
                    Log.LogInfo("BossLootChests hooked. No loot chest for: " + NoLootChestBosses.Value);
                }
                else
                {
                    Log.LogInfo("BossLootChests not found; loot chest skip not active.");
                }
            }
            catch (Exception e)
            {
                Log.LogWarning("Could not hook BossLootChests: " + e.Message);
            }
        }

        // Lists containers within a sideways radius (any height) that hold items, plus empty boss chests.
        // 'pull' drops the contents of boss loot chests at the player's feet.
        private static void PullLoot(Terminal.ConsoleEventArgs args)
        {
            Player p = Player.m_localPlayer;
            if (!p) { args.Context.AddString("No player."); return; }
            bool pull = false;
            float radius = 300f;
            // Arguments start at index 1 and may come in any order: "pull" sets the flag, each
            // number replaces the 300 m default (the last one wins), and other words are ignored,
            // so "bogus_pullloot 500 pull" gives radius 500 with pull on.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].ToLower() == "pull") { pull = true; continue; }
                float v;
                if (float.TryParse(args[i], out v)) radius = v;
            }
            Vector3 me = p.transform.position;
            int found = 0, droppedStacks = 0;
            foreach (Container co in UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None))
            {
                Vector3 cp = co.transform.position;
                float d = new Vector2(cp.x - me.x, cp.z - me.z).magnitude; // sideways distance, any height
                if (d > radius) continue;
                ZNetView nview = co.GetComponent<ZNetView>();
                if (!nview || !nview.IsValid()) continue;
                Inventory inv = co.GetInventory();
                if (inv == null) continue;
                // The items are copied into a new list so that removing them from the inventory in
                // the pull loop does not change the collection being iterated.
                List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(inv.GetAllItems());
                Piece piece = co.GetComponent<Piece>();
                // A container without a Piece counts as creator 0, so it can be taken for a boss
                // chest if its name also matches.
                long owner = piece ? piece.GetCreator() : 0;
                // A boss chest is told apart as a blackmetal chest with no creator; a nonzero
                // creator is shown as player-built.
                bool isBossChest = co.name.StartsWith("piece_chest_blackmetal") && owner == 0;
                if (items.Count == 0 && !isBossChest) continue; // only boss chests show when empty
                found++;
                args.Context.AddString(string.Format("#{0} {1}: {2:0} m away sideways, height {3:0} (you {4:0}), {5} stacks{6}",
                    found, Clean(co.name), d, cp.y, me.y, items.Count,
                    isBossChest ? " <- boss loot chest" : (owner != 0 ? " (player-built)" : "")));
                if (pull && isBossChest && items.Count > 0)
                {
                    // Ownership of the chest's networked object is claimed before its items are
                    // dropped and removed.
                    nview.ClaimOwnership();
                    foreach (ItemDrop.ItemData it in items)
                    {
                        // Each stack is dropped 1 m up and 1 m ahead of the player, then removed.
                        // droppedStacks counts stacks, not single items.
                        ItemDrop.DropItem(it, it.m_stack, me + Vector3.up + p.transform.forward, Quaternion.identity);
                        inv.RemoveItem(it);
                        droppedStacks++;
                    }
                }
            }
            // found also counts empty boss chests, so the "No containers" message appears only
            // when nothing at all was listed.
            if (found == 0)
                args.Context.AddString("No containers with items within " + radius + " m.");
            else if (pull)
                args.Context.AddString("Dropped " + droppedStacks + " stacks from boss loot chests at your feet.");
            else
                args.Context.AddString("Run 'bogus_pullloot pull' (optionally with a radius, e.g. 'bogus_pullloot 500 pull') to drop boss loot chest contents at your feet.");
        }

        /// <summary>
        /// Runs after SkipChestCapture: a true result is kept, and a false one becomes true when
        /// the character's cleaned name is listed, e.g. "SeekerQueen(Clone)" cleans to
        /// "SeekerQueen" and matches the default NoLootChestBosses.
        /// </summary>
        private static void SkipChestPostfix(Character character, ref bool __result)
        {
            if (__result || !character) return;
            if (InList(NoLootChestBosses.Value, Clean(character.gameObject.name))) __result = true;
        }

        /// <summary>
        /// Each comma-separated part is trimmed and compared ignoring case, so the list "Eikthyr,
        /// gd_king" matches "GD_KING"; the empty-name guard stops an empty list entry from matching
        /// a nameless object.
        /// </summary>
        internal static bool InList(string csv, string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            foreach (string part in csv.Split(','))
                if (string.Equals(part.Trim(), name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        internal static string Clean(string n)
        {
            // Unity appends "(Clone)" to instantiated objects, so "Fader(Clone)" becomes "Fader";
            // null becomes an empty string.
            return n == null ? "" : n.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// An altar is free only when it has a boss prefab whose cleaned name is in FreeBosses; the
        /// offering item only feeds the log key. Both the interact and hover patches call this, so
        /// the deduplicated log keeps it from repeating.
        /// </summary>
        internal static bool IsFree(OfferingBowl bowl)
        {
            string boss = bowl.m_bossPrefab ? Clean(bowl.m_bossPrefab.name) : "";
            string offering = bowl.m_bossItem ? Clean(bowl.m_bossItem.name) : "";
            string key = boss + "|" + offering;
            bool free = boss != "" && InList(FreeBosses.Value, boss);
            if (logged.Add(key))
            {
                Log.LogInfo("Altar boss=" + boss + " offering=" + offering + "x" + bowl.m_bossItems
                    + " itemStands=" + bowl.m_useItemStands + " free=" + free);
            }
            return free;
        }

        // summoned creatures: give their owner skill XP when they hit something
        private static readonly HashSet<string> summonLogged = new HashSet<string>();

        // ------------------------------------------------------------------
        // Altar bowl: skip the offering cost for free bosses
        // ------------------------------------------------------------------
        private static readonly MethodInfo miQueued = AccessTools.Method(typeof(OfferingBowl), "IsBossSpawnQueued");
        /// <summary>
        /// These handles, with miQueued above, reach OfferingBowl members by name through
        /// reflection and are resolved once when the class is initialised.
        /// </summary>
        private static readonly MethodInfo miSpawnPos = AccessTools.Method(typeof(OfferingBowl), "GetSpawnPosition");
        private static readonly MethodInfo miInitiate = AccessTools.Method(typeof(OfferingBowl), "InitiateSpawnBoss");
        private static readonly FieldInfo fiUser = AccessTools.Field(typeof(OfferingBowl), "m_interactUser");

        [HarmonyPatch(typeof(OfferingBowl), "Interact")]
        private static class BowlInteract
        {
            /// <summary>
            /// Returning true runs the original Interact with its offering checks; returning false
            /// skips it and __result becomes the interaction's outcome. Hold presses and an already
            /// queued spawn report false. Otherwise the user is stored in m_interactUser, and the
            /// altar's own spawn position is fetched and handed to InitiateSpawnBoss together with
            /// false.
            /// </summary>
            private static bool Prefix(OfferingBowl __instance, Humanoid user, bool hold, ref bool __result)
            {
                if (!IsFree(__instance)) return true; // vanilla flow
                __result = false;
                if (hold) return false;
                if ((bool)miQueued.Invoke(__instance, null)) return false; // spawn already queued
                fiUser.SetValue(__instance, user);
                object pos = miSpawnPos.Invoke(__instance, null);
                miInitiate.Invoke(__instance, new object[] { pos, false });
                __result = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(OfferingBowl), "GetHoverText")]
        private static class BowlHover
        {
            private static void Postfix(OfferingBowl __instance, ref string __result)
            {
                if (!IsFree(__instance)) return;
                // keep only the first line and show a "free" summon line
                int cut = __result == null ? -1 : __result.IndexOf('\n');
                string head = cut > 0 ? __result.Substring(0, cut) : (__result ?? "");
                __result = head + "\n[<color=yellow><b>E</b></color>] Summon (free)";
            }
        }

        [HarmonyPatch(typeof(Tameable), "Awake")]
        private static class SummonAwake
        {
            private static void Postfix(Tameable __instance)
            {
                if (!SummonXP.Value) return;
                // summons only: they unsummon by distance or owner logout
                if (__instance.m_unsummonDistance <= 0f && __instance.m_unsummonOnOwnerLogoutSeconds <= 0f) return;
                string name = Clean(__instance.gameObject.name);
                // Only a creature with no owner skill gets Blood Magic and the configured factor;
                // one that already levels a skill keeps it and its factor. The factor is read when
                // each summon awakes, so a changed XPFactor affects summons created afterwards.
                if (__instance.m_levelUpOwnerSkill == Skills.SkillType.None)
                {
                    __instance.m_levelUpOwnerSkill = Skills.SkillType.BloodMagic;
                    __instance.m_levelUpFactor = SummonXPFactor.Value;
                    // summonLogged is keyed by cleaned prefab name, so each summon type is logged
                    // once, whichever branch it takes.
                    if (summonLogged.Add(name))
                        Log.LogInfo("Summon " + name + " now gives its owner Blood Magic XP x" + SummonXPFactor.Value);
                }
                else if (summonLogged.Add(name))
                    Log.LogInfo("Summon " + name + " already gives owner XP in " + __instance.m_levelUpOwnerSkill + " x" + __instance.m_levelUpFactor);
            }
        }

        [HarmonyPatch(typeof(Door), "HaveKey")]
        private static class DoorKey
        {
            /// <summary>
            /// When the door's key item is listed, for example the default DvergrKey, HaveKey
            /// reports true without running the original check; doors with no key item or an
            /// unlisted key go through the original.
            /// </summary>
            private static bool Prefix(Door __instance, ref bool __result)
            {
                if (__instance.m_keyItem && InList(FreeDoorKeys.Value, Clean(__instance.m_keyItem.name)))
                {
                    __result = true;
                    return false;
                }
                return true;
            }
        }
    }
}
