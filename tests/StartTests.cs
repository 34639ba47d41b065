/*
 * Gathers every HarmonyPatch attribute placed on the plug-in's types and looks up each target
 * method. It expects thirteen targets, each with a patch owned by the plug-in's Harmony id.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace PostalExpansion.Tests
{
    public class StartTests
    {
        [Fact]
        public void AddingThePluginPatchesEveryTargetOfThePatchClasses()
        {
            Host.NewGame();

            // Only attributes on types are collected, so each target comes from one class's
            // declaring type and method name.
            MethodBase[] targets = typeof(PostalExpansionPlugin).Assembly.GetTypes()
                .SelectMany(type => type.GetCustomAttributes<HarmonyPatch>())
                .Select(patch => AccessTools.Method(patch.info.declaringType, patch.info.methodName))
                .ToArray();
            Assert.Equal(13, targets.Length);
            Assert.All(targets, target =>
                Assert.Contains("ExampleAuthor.PostalExpansion", Harmony.GetPatchInfo(target).Owners));
        }
    }
}
