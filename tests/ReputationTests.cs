/*
 * Checks the reputation line added to the mission page under the gold reward. Its text is the
 * reputation per good times the good count. It is positioned once, so filling the page again only
 * changes the text, and it is added even when the "Reward:" label is missing.
 */
using UnityEngine;
using Xunit;

namespace PostalExpansion.Tests
{
    public class ReputationTests
    {
        /// <summary>
        /// Three reputation per good over four goods gives the "12 reputation" the first tests
        /// expect.
        /// </summary>
        private static readonly Mission Delivery = Reputed(3, 4);

        [Fact]
        public void PageShowsTheReputationUnderTheGoldLine()
        {
            Host.NewGame();
            Host.Page.InsertMissionData(Delivery);

            Assert.Equal("12 reputation", Line().text);
            // The line's height and the shrunken gold text are compared to three decimals.
            Assert.Equal(-0.061f, Line().transform.localPosition.y, 3);
            Assert.Equal(0.8f, Gold().characterSize, 3);
            Assert.Equal(0.132f, Label("Reward:").transform.localPosition.y, 3);
        }

        [Fact]
        public void SecondFillOfThePageMovesNoLine()
        {
            Host.NewGame();
            Host.Page.InsertMissionData(Delivery);
            // The second fill has 2 reputation × 1 good = 2; the positions must match the first
            // fill, so no line moves a second time.
            Host.Page.InsertMissionData(Reputed(2, 1));

            Assert.Equal("2 reputation", Line().text);
            Assert.Equal(-0.061f, Line().transform.localPosition.y, 3);
            Assert.Equal(0.021f, Gold().transform.localPosition.y, 3);
            Assert.Equal(0.8f, Gold().characterSize, 3);
            Assert.Equal(0.132f, Label("Reward:").transform.localPosition.y, 3);
        }

        [Fact]
        public void PageWithoutRewardLabelStillGetsTheLine()
        {
            Host.NewGame();
            // With the label gone, nothing can be placed relative to it, yet the line is still
            // created.
            Object.Destroy(Label("Reward:").gameObject);
            Host.Page.InsertMissionData(Delivery);

            Assert.Equal("12 reputation", Line().text);
        }

        private static Mission Reputed(int perGood, int goods)
        {
            Mission mission = Host.Good("letter", PostalItemKinds.PlainLetter, Host.North, goods);
            mission.deliveryRep = perGood;
            return mission;
        }

        private static TextMesh Label(string text)
        {
            return LetterMissionDetailsPatch.FindTextByContent(Host.Page.transform, text);
        }

        private static TextMesh Gold()
        {
            // Host.Good always sets a reward of 50, so this finds the gold line.
            return Label("50 gold");
        }

        private static TextMesh Line()
        {
            return LetterMissionDetailsPatch.FindText(Host.Page.transform, MissionReputationRewardPatch.ReputationObjectName);
        }
    }
}
