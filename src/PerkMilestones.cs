namespace CookingPerks;

/// <summary>
/// Checks the player's cooking tier once a second and announces each new
/// tier reached. The first sample after a login or character change is silent.
/// </summary>
internal static class PerkMilestones
{
    private static Player _player;
    private static float _timer;
    private static int _lastTier = -1;

    public static void Reset()
    {
        _player = null;
        _timer = 0f;
        _lastTier = -1;
    }

    public static void Tick(Player player, float dt)
    {
        if (player != _player)
        {
            Reset(); // new session / character: the first sample is silent
            _player = player;
        }

        _timer += dt;
        if (_timer < 1f) return;
        _timer = 0f;

        int tier = CookingMath.Tier(player);
        if (_lastTier < 0 || tier <= _lastTier)
        {
            _lastTier = tier;
            return;
        }

        _lastTier = tier;
        if (!ModConfig.ShowPerkMessages.Value) return;

        player.Message(MessageHud.MessageType.Center,
            "Cooking perks improved: " + CookingMath.Describe(tier) + "\n" +
            "Recook older food at the station that made it to upgrade it.");
    }
}
