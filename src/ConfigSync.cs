using HarmonyLib;

namespace CookingPerks;

/// <summary>
/// Server-authoritative config. The server sends its synced settings to each
/// client when the client's peer info arrives, and again whenever a setting
/// changes. A client without a modded server keeps its local values.
/// </summary>
internal static class ConfigSync
{
    private const string RpcName = "CookingPerks_Config";

    /// <summary>Push our current config to every connected client. Runs on the server only.</summary>
    public static void BroadcastToClients()
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

        foreach (var peer in ZNet.instance.GetPeers())
            if (peer?.m_rpc != null)
                peer.m_rpc.Invoke(RpcName, new object[] { ModConfig.Serialize() });
    }

    private static void RPC_ReceiveConfig(ZRpc rpc, ZPackage pkg)
    {
        if (ZNet.instance == null || ZNet.instance.IsServer()) return;
        ModConfig.ApplyFromServer(pkg);
    }

    /// <summary>Client: register the config RPC on each new connection.</summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
    private static class RegisterOnConnect
    {
        private static void Postfix(ZNet __instance, ZNetPeer peer)
        {
            if (__instance.IsServer()) return;

            ModConfig.ClearServerOverrides();
            peer.m_rpc.Register<ZPackage>(RpcName, RPC_ReceiveConfig);
        }
    }

    /// <summary>Server: send the config once a client's peer info arrives.</summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
    private static class SendOnPeerInfo
    {
        private static void Postfix(ZNet __instance, ZRpc rpc)
        {
            if (!__instance.IsServer()) return;
            rpc.Invoke(RpcName, new object[] { ModConfig.Serialize() });
        }
    }

    /// <summary>Drop the server's config and the milestone state when the session ends.</summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnDestroy))]
    private static class ClearOnDisconnect
    {
        private static void Postfix()
        {
            ModConfig.ClearServerOverrides();
            PerkMilestones.Reset();
        }
    }
}
