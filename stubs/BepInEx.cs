// Stand-in for the plug-in loader (BepInEx): the plug-in attribute, the plug-in base class with its
// log, and a log source that writes to the console.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new BepInEx.Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected BepInEx.Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => System.Console.WriteLine($"[{level,-7}:{m_sourceName}] {data}");
    }
}
