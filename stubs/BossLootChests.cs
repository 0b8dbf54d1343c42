// Stand-in for the optional BossLootChests add-on: the one method the plug-in hooks.
namespace Cjayride.BossLootChests
{
    public static class BountyTargets
    {
        // The add-on's own answer: every boss's loot goes into a chest.
        public static bool SkipChestCapture(Character character)
        {
            return false;
        }
    }
}
