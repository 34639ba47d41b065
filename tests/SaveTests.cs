/*
 * Checks saving and loading of the plug-in's data. Each accepted-mail list and the special-mail
 * history are saved as newline-joined destinations under their own key. The held items are saved
 * by kind and are built again as new active objects on load. A new game empties everything, and a
 * save with no postal data loads as empty lists and no held items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PostalExpansion.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// These are the four accepted-mail lists and the history, checked together by the load and
        /// reset tests.
        /// </summary>
        private static readonly PostalMissionList[] Lists =
        {
            UrgentExpressMail.Accepted, GoldenDeliveryMissions.Accepted, RegisteredLetterMissions.Accepted,
            AnonymousLetterMissions.Accepted, SpecialMailHistory.Mail
        };

        [Fact]
        public void SaveWritesEveryListAndTheHeldItemsKinds()
        {
            Host.NewGame();
            Host.AcceptEveryKind();
            SaveLoadManager.SaveModData();

            Assert.Equal("North Reach", GameState.modData["postal_expansion_express_mail"]);
            Assert.Equal("South Isle", GameState.modData["postal_expansion_golden_letters"]);
            Assert.Equal("South Isle", GameState.modData["postal_expansion_registered_letters"]);
            Assert.Equal("North Reach", GameState.modData["postal_expansion_anonymous_letters"]);
            Assert.Equal("North Reach\nSouth Isle", GameState.modData["postal_expansion_special_mail"]);
            // Only the two held items, registered and express mail, are written, one kind per
            // line.
            Assert.Equal("9001\n9004", GameState.modData["postal_expansion_held_items"]);
        }

        [Fact]
        public void LoadBringsBackEveryListAndRemakesTheHeldItems()
        {
            Host.NewGame();
            Host.AcceptEveryKind();
            SaveLoadManager.SaveModData();
            SaveablePrefab[] before = PostalItemKinds.Held.ToArray();
            StartMenu.StartNewGame();
            SaveLoadManager.LoadGame();

            Assert.All(Lists, list => Assert.NotEmpty(list.Destinations));
            Assert.Equal(new[] { "North Reach", "South Isle" }, SpecialMailHistory.Mail.Destinations);
            // This uses Unity's null check, so it passes once the held objects from before the
            // load have been destroyed.
            Assert.All(before, item => Assert.True(item == null));
            Assert.Equal(new[] { "letter 9001", "express parcel 9004" },
                PostalItemKinds.Held.Select(item => item.name + " " + item.prefabIndex));
            Assert.All(PostalItemKinds.Held, item => Assert.True(item.gameObject.activeSelf));
        }

        [Fact]
        public void NewGameClearsEveryListAndTheLog()
        {
            StringWriter log = new StringWriter();
            // Console output is captured here to count how often each piece of mail is logged when
            // listed.
            Console.SetOut(log);
            Host.NewGame();
            Mission[] mail = Host.AcceptEveryKind();
            Host.Open(mail);
            StartMenu.StartNewGame();
            Host.Open(mail);

            Assert.All(Lists, list => Assert.Empty(list.Destinations));
            // The mail is opened three times: twice in the first game (once inside
            // AcceptEveryKind) and once after the new game. It is logged only twice, so a piece of
            // mail is logged once per game.
            Assert.Equal(2, log.ToString().Split("mail listed: " + mail[0]).Length - 1);
        }

        [Fact]
        public void SaveWithoutPostalDataLoadsAsEmptyLists()
        {
            Host.NewGame();
            Host.AcceptEveryKind();
            typeof(SaveLoadManager).GetField("savedModData", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Dictionary<string, string>());
            SaveLoadManager.LoadGame();

            Assert.All(Lists, list => Assert.Empty(list.Destinations));
            Assert.Empty(PostalItemKinds.Held);
        }
    }
}
