/*
 * Checks the Mail tab the plug-in adds to the port mission list. Mail moves off the main list and
 * into the tab, where it is split into pages. A region dropdown filters the mail but is left out
 * when the list has no back button or when another plug-in is registered under the
 * economy-overhaul key. Gold and express mail get their own text colours.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace PostalExpansion.Tests
{
    public class MailTabTests
    {
        private static readonly Mission Cargo = Host.Good("rum", 1, Host.North, 3);
        private static readonly Mission NorthLetter = Host.Good("letter", PostalItemKinds.PlainLetter, Host.North);
        private static readonly Mission SouthParcel = Host.Good("parcel", PostalItemKinds.ExpressMail, Host.South);

        [Fact]
        public void MailTabTakesTheMailOutOfThePortListAndPagesThroughIt()
        {
            Host.NewGame();
            Mission[] mail = Enumerable.Range(0, 5)
                .Select(i => Host.Good("letter " + i, PostalItemKinds.PlainLetter, Host.South)).ToArray();
            Host.Open(mail.Prepend(Cargo).ToArray());
            // Opening the same list twice must not add a second tab or show the mail twice, as
            // Assert.Single and the cargo-only list confirm.
            Host.Open(mail.Prepend(Cargo).ToArray());
            Assert.Equal(Host.Texts(Cargo), Host.Shown());
            PostalMailTabButton tab = Assert.Single(Host.List.GetComponentsInChildren<PostalMailTabButton>(true));
            Assert.Equal("Mail", tab.GetComponentsInChildren<TextMesh>(true)[0].text);
            // Before the tab is clicked, it has no component named "Outline".
            Assert.Null(tab.GetComponent("Outline"));

            Host.Click("postal_expansion_mail_tab");
            // Five letters with four per page: page 0 shows letters 0 to 3 and page 1 shows letter
            // 4, which gives a page count of 2.
            Assert.Equal(Host.Texts(mail.Take(4).ToArray()), Host.Shown());
            Assert.Equal(2, Host.List.pageCount);
            Host.List.ChangePage(1);
            Assert.Equal(Host.Texts(mail[4]), Host.Shown());

            Host.Click("world missions");
            // Switching back to the world missions hides the tab's contents again, and the cargo
            // list returns.
            Assert.False(PostalMissionUi.MailTabShown);
            Assert.Equal(Host.Texts(Cargo), Host.Shown());
        }

        [Fact]
        public void RegionDropdownListsOnlyMailToThePickedRegion()
        {
            Host.NewGame();
            Host.Open(NorthLetter, SouthParcel);
            Host.Click("postal_expansion_mail_tab");
            Transform head = Host.Part("postal_expansion_region");
            Assert.True(head.gameObject.activeSelf);
            // With the region filter at -1 from NewGame, the header reads all regions.
            Assert.Equal("Region: All regions", head.Find("text").GetComponent<TextMesh>().text);

            Host.Click("postal_expansion_region");
            // Choice 2 keeps only the South parcel (region 1), so choices are one place ahead of
            // region numbers, and choice 0 means all regions.
            Host.Click("postal_expansion_region_choice_2");
            Assert.Equal(Host.Texts(SouthParcel), Host.Shown());
            // Picking a choice closes the dropdown, so its plates become inactive.
            Assert.False(Host.Part("postal_expansion_region_choice_0").gameObject.activeSelf);

            Host.Click("postal_expansion_region");
            Assert.Equal(Color.white, Tint("postal_expansion_region_choice_2"));
            // When the dropdown is opened again, the picked choice's plate is white and the others
            // are grey.
            Assert.Equal(new Color(0.78f, 0.78f, 0.78f, 1f), Tint("postal_expansion_region_choice_0"));
            Host.Click("postal_expansion_region_choice_0");
            Assert.Equal(Host.Texts(NorthLetter, SouthParcel), Host.Shown());

            Host.Click("world missions");
            // The header belongs to the mail tab and is hidden when the world missions are shown.
            Assert.False(head.gameObject.activeSelf);
        }

        [Fact]
        public void ListWithoutBackButtonGetsNoDropdownButStillListsMail()
        {
            Host.NewGame();
            // The list is opened only after the back button is gone, so the mail tab is built
            // without it.
            Object.Destroy(Host.Part("mission button (back)").gameObject);
            Host.Open(NorthLetter, SouthParcel);
            Host.Click("postal_expansion_mail_tab");

            // With no back button the dropdown is not built, yet the mail is still listed
            // unfiltered.
            Assert.Null(Host.Part("postal_expansion_region"));
            Assert.Equal(Host.Texts(NorthLetter, SouthParcel), Host.Shown());
        }

        [Fact]
        public void EconomyOverhaulTurnsTheDropdownAndTheFilterOff()
        {
            Host.NewGame();
            // Adding an entry under this key makes the plug-in treat the economy-overhaul plug-in
            // as loaded.
            Chainloader.PluginInfos["ExampleAuthor.EconomyOverhaul"] = new PluginInfo();
            try
            {
                // Region 1 is set in advance; both letters still showing proves the filter is
                // ignored, not just hidden.
                Host.SetFilter("region", 1);
                Host.Open(NorthLetter, SouthParcel);
                Host.Click("postal_expansion_mail_tab");

                Assert.Null(Host.Part("postal_expansion_region"));
                Assert.Equal(Host.Texts(NorthLetter, SouthParcel), Host.Shown());
            }
            finally
            {
                // The entry is removed even when an assertion fails, because the plug-in table is
                // shared by later tests.
                Chainloader.PluginInfos.Remove("ExampleAuthor.EconomyOverhaul");
            }
        }

        [Fact]
        public void ShownGoldenLettersAreGoldAndExpressMailRed()
        {
            Host.NewGame();
            Host.Open(Host.Good("golden", PostalItemKinds.GoldenLetter, Host.North), SouthParcel, NorthLetter);
            Host.Click("postal_expansion_mail_tab");

            Assert.Equal(new[] { new Color(1f, 0.84f, 0f, 1f), Color.red, Color.black },
                Host.List.missionButtons.Take(3).Select(button => button.GetComponentsInChildren<TextMesh>(true)[0].color));
        }

        private static Color Tint(string plate)
        {
            return Host.Part(plate).Find("bg+trigger").GetComponent<MeshRenderer>().sharedMaterial.color;
        }
    }
}
