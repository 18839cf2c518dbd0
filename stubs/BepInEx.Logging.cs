// Stand-in for BepInEx 5's logging: a log source prints to the console as BepInEx's console does.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Log("Info   ", data);
    public void LogWarning(object data) => Log("Warning", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
}
