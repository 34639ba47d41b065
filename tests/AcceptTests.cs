/*
 * Checks what accepting mail does: each mission joins the player's list in order, and mail leaves
 * the port list. Plain, anonymous and golden letters go to the warehouse, registered and express
 * mail become held items, and each kind's list and the special-mail history record the
 * destination. Plain cargo is accepted as before, and a mission with no good is listed but records
 * nothing.
 */
using System.Linq;
using Xunit;

namespace PostalExpansion.Tests
{
    public class AcceptTests
    {
        [Fact]
        public void AcceptedMailIsHeldOrWarehousedAndRecordedByItsKind()
        {
            Host.NewGame();
            Mission[] mail = Host.AcceptEveryKind();

            // The player's list keeps the five missions in the order the mail tab accepted them.
            Assert.Equal(mail, PlayerMissions.missions);
            Assert.Empty(Host.Shown());
            // Only these three kinds reach the warehouse; the other two show up in the held items
            // below.
            Assert.Equal(new[] { "letter", "anonymous letter", "golden letter" },
                IslandMissionOffice.warehouse.Select(good => good.name));
            Assert.Equal(new[] { PostalItemKinds.RegisteredLetter, PostalItemKinds.ExpressMail },
                PostalItemKinds.Held.Select(item => item.prefabIndex));
            Assert.Equal(new[] { "North Reach" }, UrgentExpressMail.Accepted.Destinations);
            Assert.Equal(new[] { "South Isle" }, RegisteredLetterMissions.Accepted.Destinations);
            Assert.Equal(new[] { "North Reach" }, AnonymousLetterMissions.Accepted.Destinations);
            Assert.Equal(new[] { "South Isle" }, GoldenDeliveryMissions.Accepted.Destinations);
            // Registered, anonymous, golden and express mail go to North, South, North and South,
            // but the history holds each port once, in first-seen order.
            Assert.Equal(new[] { "North Reach", "South Isle" }, SpecialMailHistory.Mail.Destinations);

            Mission cargo = Host.Good("rum", 1, Host.North, 2);
            Host.Page.InsertMissionData(cargo);
            Host.Page.ClickButton();
            Assert.Equal(cargo, PlayerMissions.missions.Last());
            // A good count of 2 puts two "rum" entries after the three mail goods, so skipping
            // three leaves exactly those two.
            Assert.Equal(new[] { "rum", "rum" }, IslandMissionOffice.warehouse.Skip(3).Select(good => good.name));
        }

        [Fact]
        public void MissionWithNoGoodIsNoMail()
        {
            Host.NewGame();
            // No goodPrefab is set, so this mission has no prefab index to sort by kind.
            Mission nothing = new Mission { destinationPort = Host.North, goodCount = 1 };
            Host.Open(nothing);
            // Even with no good, the mission still appears in the list that was opened.
            Assert.Equal(Host.Texts(nothing), Host.Shown());

            PlayerMissions.AcceptMission(nothing);
            Assert.Empty(PostalItemKinds.Held);
            Assert.Empty(SpecialMailHistory.Mail.Destinations);
        }
    }
}
