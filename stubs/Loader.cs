// Stand-in for the plug-in loader: the plug-in base class, its attribute and the table of loaded
// plug-ins. The host adds a plug-in's component to a GameObject, as the loader does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public sealed class PluginInfo
    {
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loaded plug-ins by their GUID.
        public static readonly Dictionary<string, PluginInfo> PluginInfos =
            new Dictionary<string, PluginInfo>();
    }
}
