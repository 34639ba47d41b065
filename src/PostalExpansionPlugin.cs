using BepInEx;
using HarmonyLib;

namespace PostalExpansion
{
    // The plug-in's start: the loader adds this component, and Awake applies every patch class.
    [BepInPlugin(Guid, "Postal Expansion", "1.0.0")]
    public sealed class PostalExpansionPlugin : BaseUnityPlugin
    {
        private const string Guid = "ExampleAuthor.PostalExpansion";

        private void Awake()
        {
            new Harmony(Guid).PatchAll();
        }
    }
}
