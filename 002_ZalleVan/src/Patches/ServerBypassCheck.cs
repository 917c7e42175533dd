using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using UnityEngine;
using ZalleVan;

namespace Patches;

/// <summary>
///     The server side: the clients' reports, and the answers to the requests that ClientBypassCheck sends.
/// </summary>
public abstract partial class ServerBypassCheck
{
    private static readonly HttpClient webhookClient = new();

    /// <summary>
    ///     A client's report: logged, then posted to each address in WebhookURL.txt as a webhook message.
    /// </summary>
    private static void RPC_SendMessage(long sender, ZPackage pkg)
    {
        var report = pkg.ReadString();
        ZalleVan.ZalleVan.logger.LogWarning(report);
        foreach (var link in ZalleVan.ZalleVan.webhookLink)
            PostWebhook(link, report);
    }

    // Runs on after the first await, so a slow address does not hold up the server; a failure is logged.
    private static async void PostWebhook(string link, string report)
    {
        try
        {
            var message = new StringContent(JsonSerializer.Serialize(new { content = report }), Encoding.UTF8, "application/json");
            (await webhookClient.PostAsync(link, message)).EnsureSuccessStatusCode();
        }
        catch (Exception e)
        {
            ZalleVan.ZalleVan.logger.LogError($"Webhook post to {link} failed: {e.Message}");
        }
    }

    // Admins are listed by peer ID in the game's admin list.
    private static void RPC_AdminRequestAntiCheatBypass(long sender, ZPackage pkg)
    {
        if (ZNet.instance.m_adminList.Contains(sender.ToString()))
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, nameof(ClientBypassCheck.RPC_AdminEventAntiCheatBypass), new ZPackage());
    }

    // The mod bypass file that Update writes lists peer IDs, one a line.
    private static void RPC_ModRequestAntiCheatBypass(long sender, ZPackage pkg)
    {
        var path = Application.persistentDataPath + SingletonHolder58.Td(722, SingletonHolder58.Instance) + ZalleVan.ZalleVan.modbypassFileName;
        if (File.Exists(path) && File.ReadAllLines(path).Contains(sender.ToString()))
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, nameof(ClientBypassCheck.RPC_ModEventAntiCheatBypass), new ZPackage());
    }

    private static void RPC_RequestTestConnectionAntiCheat(long sender, ZPackage pkg)
    {
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, nameof(ClientBypassCheck.RPC_EventTestConnectionAntiCheat), new ZPackage());
    }

    // The request holds a count and the DLL names; the answer holds how many are listed in KeyList.txt,
    // whether any is, and their names.
    private static void RPC_RequestLoadedDLLS(long sender, ZPackage pkg)
    {
        var banned = new List<string>();
        for (var count = pkg.ReadInt(); count > 0; count--)
        {
            var dll = pkg.ReadString().ToLower();
            if (ZalleVan.ZalleVan.listDLL.Contains(dll))
                banned.Add(dll);
        }

        var answer = new ZPackage();
        answer.Write(banned.Count);
        answer.Write(banned.Count > 0);
        answer.Write(string.Join(", ", banned));
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, nameof(ClientBypassCheck.RPC_EventLoadedDLLS), answer);
    }
}
