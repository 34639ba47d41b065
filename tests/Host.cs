/*
 * Shared test harness that runs the real game types against one loaded plug-in. NewGame must run
 * first in every test because it builds the list and page that Open, Part, Click and Shown work
 * on. All state lives in statics, which is why tests run one at a time. Good builds the missions,
 * Open shows them through a fresh PortDude, and Texts and Shown turn expected missions and visible
 * buttons into strings the tests can compare.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PostalExpansion.Tests
{
    // The host's part: the loader starts the plug-in once (Harmony patches are global), and each
    // test gets a new game, a new mission list and mission page, and the mod's list state reset.
    internal static class Host
    {
        /// <summary>
        /// Region numbers 0 and 1 are the values the region dropdown filters on.
        /// </summary>
        internal static readonly Port North = new Port { portName = "North Reach", region = 0 };
        internal static readonly Port South = new Port { portName = "South Isle", region = 1 };
        /// <summary>
        /// This flag keeps the plug-in from being added a second time, which would apply the
        /// patches twice.
        /// </summary>
        private static bool started;

        internal static MissionListUI List { get; private set; }
        internal static MissionDetailsUI Page { get; private set; }

        internal static void NewGame()
        {
            if (!started)
            {
                new GameObject("loader").AddComponent<PostalExpansionPlugin>();
                started = true;
            }

            StartMenu.StartNewGame();
            PlayerMissions.missions.Clear();
            IslandMissionOffice.warehouse.Clear();
            PostalItemKinds.Held.Clear();
            PostalMissionUi.SetMailMissions(false);
            // These private fields are reset through reflection: region -1 means no region picked,
            // and a null economyOverhaul leaves that check undecided.
            SetFilter("region", -1);
            SetFilter("failed", false);
            SetFilter("economyOverhaul", null);
            // A new list and page are built for each test, so parts a test destroyed or moved do
            // not carry over.
            List = new GameObject("mission list").AddComponent<MissionListUI>();
            Page = new GameObject("mission page").AddComponent<MissionDetailsUI>();
        }

        internal static void SetFilter(string field, object value)
        {
            typeof(PostalRegionFilter).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, value);
        }

        internal static Mission Good(string name, int prefabIndex, Port to, int count = 1)
        {
            GameObject good = new GameObject(name);
            good.AddComponent<SaveablePrefab>().prefabIndex = prefabIndex;
            // The fixed reward of 50 is what makes the page show the "50 gold" line that
            // ReputationTests looks for.
            return new Mission { goodPrefab = good, destinationPort = to, goodCount = count, reward = 50 };
        }

        internal static void Open(params Mission[] missions)
        {
            List.EnablePortMissionUI(missions, new GameObject("dude").AddComponent<PortDude>());
        }

        // A part of the list, or of its page buttons' frame when the list has none of that name.
        internal static Transform Part(string name)
        {
            return List.transform.Find(name) ?? List.transform.Find("page buttons").Find(name);
        }

        internal static void Click(string name)
        {
            // Passing true includes inactive children, so a button on a hidden plate can still be
            // found; the first button found is the one clicked.
            Part(name).GetComponentsInChildren<GoPointerButton>(true)[0].OnActivate();
        }

        internal static string[] Texts(params Mission[] missions)
        {
            // Expected texts come from Mission.ToString, which is what Shown reads back from the
            // buttons.
            return missions.Select(mission => mission.ToString()).ToArray();
        }

        // Opens a port's list of mail of every kind and accepts each from the mail tab.
        internal static Mission[] AcceptEveryKind()
        {
            Mission[] mail =
            {
                Good("letter", PostalItemKinds.PlainLetter, North),
                Good("registered letter", PostalItemKinds.RegisteredLetter, South),
                Good("anonymous letter", PostalItemKinds.AnonymousLetter, North),
                Good("golden letter", PostalItemKinds.GoldenLetter, South),
                Good("express parcel", PostalItemKinds.ExpressMail, North)
            };
            Open(mail);
            Click("postal_expansion_mail_tab");
            foreach (Mission mission in mail)
            {
                Page.InsertMissionData(mission);
                Page.ClickButton();
            }

            return mail;
        }

        internal static string[] Shown()
        {
            // Only active buttons count, so the spare buttons the list keeps hidden are left out.
            return List.missionButtons.Where(button => button.activeSelf)
                .Select(button => button.GetComponentsInChildren<TextMesh>(true)[0].text).ToArray();
        }
    }
}
