using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PostalExpansion
{
    // Postal kinds are told by the prefab index of the mission's good.
    internal static class PostalMail
    {
        // The SaveablePrefab of the mission's good, or null when it has none.
        internal static SaveablePrefab SaveableOf(Mission mission)
        {
            return mission != null && mission.goodPrefab != null
                ? mission.goodPrefab.GetComponent<SaveablePrefab>()
                : null;
        }

        internal static bool IsMail(Mission mission)
        {
            SaveablePrefab saveable = SaveableOf(mission);
            return saveable != null && saveable.prefabIndex >= PostalItemKinds.PlainLetter
                && saveable.prefabIndex <= PostalItemKinds.ExpressMail;
        }

        internal static bool IsExpressMail(SaveablePrefab saveable)
        {
            return Is(saveable, PostalItemKinds.ExpressMail);
        }

        internal static bool IsRegisteredLetter(SaveablePrefab saveable)
        {
            return Is(saveable, PostalItemKinds.RegisteredLetter);
        }

        internal static bool IsAnonymousLetter(SaveablePrefab saveable)
        {
            return Is(saveable, PostalItemKinds.AnonymousLetter);
        }

        internal static bool IsGoldenLetter(SaveablePrefab saveable)
        {
            return Is(saveable, PostalItemKinds.GoldenLetter);
        }

        private static bool Is(SaveablePrefab saveable, int prefabIndex)
        {
            return saveable != null && saveable.prefabIndex == prefabIndex;
        }
    }

    // One prefab index per postal kind, and the postal items that the player holds.
    internal static class PostalItemKinds
    {
        internal const int PlainLetter = 9000;
        internal const int RegisteredLetter = 9001;
        internal const int AnonymousLetter = 9002;
        internal const int GoldenLetter = 9003;
        internal const int ExpressMail = 9004;
        private const string HeldKey = "postal_expansion_held_items";

        internal static readonly List<SaveablePrefab> Held = new List<SaveablePrefab>();

        // Makes the item of a kind from its template and hands it to the player.
        internal static void Give(int prefabIndex)
        {
            GameObject item = Object.Instantiate(prefabIndex == ExpressMail
                ? PostalExpressMail.EnsureTemplate()
                : Letter.EnsureTemplate());
            item.SetActive(true);
            SaveablePrefab saveable = item.GetComponent<SaveablePrefab>();
            saveable.prefabIndex = prefabIndex;
            Held.Add(saveable);
        }

        // The kinds of the held items that still exist.
        internal static void SavePersistentState()
        {
            Held.RemoveAll(item => item == null);
            GameState.modData[HeldKey] = string.Join("\n", Held.Select(item => item.prefabIndex));
        }

        // The held items of before are destroyed and made again from the saved kinds.
        internal static void AfterLoad()
        {
            foreach (SaveablePrefab item in Held)
            {
                if (item != null)
                {
                    Object.Destroy(item.gameObject);
                }
            }

            Held.Clear();
            foreach (string kind in PostalMissionList.Read(HeldKey))
            {
                Give(int.Parse(kind));
            }
        }

        // Makes once the inactive template of a postal item, kept across scene loads.
        internal static GameObject Template(ref GameObject template, string name, int prefabIndex)
        {
            if (template == null)
            {
                template = new GameObject(name);
                template.SetActive(false);
                template.AddComponent<SaveablePrefab>().prefabIndex = prefabIndex;
                Object.DontDestroyOnLoad(template);
            }

            return template;
        }
    }

    internal static class Letter
    {
        private static GameObject template;

        internal static GameObject EnsureTemplate()
        {
            return PostalItemKinds.Template(ref template, "letter", PostalItemKinds.PlainLetter);
        }
    }

    internal static class PostalExpressMail
    {
        private static GameObject template;

        internal static GameObject EnsureTemplate()
        {
            return PostalItemKinds.Template(ref template, "express parcel", PostalItemKinds.ExpressMail);
        }
    }
}
