using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PostalExpansion
{
    // ---- Port mission list, mail tab -------------------------------------
    //
    // The port's mail missions are taken out of its list and kept for a Mail
    // tab, a clone of the world tab placed beside it. On the mail tab the list
    // pages through the mail, narrowed by the region dropdown.
    internal static class PostalMissionUi
    {
        private const string MailButtonName = "postal_expansion_mail_tab";
        private const float MailButtonOffset = 0.25f;
        private static readonly Color Gold = new Color(1f, 0.84f, 0f, 1f);
        private static readonly List<Mission> MailMissions = new List<Mission>();

        internal static bool MailTabShown { get; private set; }

        internal static void SetMailMissions(bool shown)
        {
            MailTabShown = shown;
            PostalRegionFilter.Refresh();
        }

        // Returns the number of missions now listed.
        internal static int FilterInitialPortMissions(MissionListUI ui, PortDude dude,
            ref Mission[] missions)
        {
            MailMissions.Clear();
            MailMissions.AddRange(missions.Where(PostalMail.IsMail));
            MailMissions.ForEach(LetterMissionDebug.LogOnce);
            missions = MailTabShown
                ? MailPage().ToArray()
                : missions.Where(mission => !PostalMail.IsMail(mission)).ToArray();
            return missions.Length;
        }

        // Once per list: a clone of the world tab, labelled Mail, that opens the mail tab.
        internal static void EnsureMailButton(MissionListUI ui)
        {
            GPButtonMissionListWorld world =
                ui.GetComponentsInChildren<GPButtonMissionListWorld>(true).FirstOrDefault();
            if (world == null || world.transform.parent.Find(MailButtonName) != null)
            {
                return;
            }

            GameObject mail = UnityEngine.Object.Instantiate(world.gameObject, world.transform.parent);
            mail.name = MailButtonName;
            Vector3 position = mail.transform.localPosition;
            position.x += MailButtonOffset;
            mail.transform.localPosition = position;
            UnityEngine.Object.DestroyImmediate(mail.GetComponent<GPButtonMissionListWorld>());
            mail.AddComponent<PostalMailTabButton>();
            TextMesh label = LetterMissionDetailsPatch.FindText(mail.transform, "text");
            if (label != null)
            {
                label.text = "Mail";
            }
        }

        internal static void RefreshPageCount(MissionListUI ui, int count)
        {
            int perPage = ui.missionButtons.Length;
            ui.pageCount = Math.Max(1, (count + perPage - 1) / perPage);
        }

        internal static bool TryResetPage(MissionListUI ui)
        {
            return TryChangePage(ui, -ui.page);
        }

        // Pages through the mail as the game pages its own list.
        internal static bool TryChangePage(MissionListUI ui, int pageChange)
        {
            if (!MailTabShown)
            {
                return false;
            }

            ui.missions = MailPage().ToArray();
            RefreshPageCount(ui, ui.missions.Length);
            ui.page = Math.Max(0, Math.Min(ui.pageCount - 1, ui.page + pageChange));
            ui.DisplayMissions();
            return true;
        }

        // On the shown page golden letters are drawn gold and express mail red.
        internal static void UpdateMissionHighlights(MissionListUI ui)
        {
            for (int i = 0; i < ui.missionButtons.Length; i++)
            {
                int index = ui.page * ui.missionButtons.Length + i;
                TextMesh label = LetterMissionDetailsPatch.FindText(ui.missionButtons[i].transform, "text");
                if (label != null && index < ui.missions.Length)
                {
                    SaveablePrefab saveable = PostalMail.SaveableOf(ui.missions[index]);
                    label.color = PostalMail.IsGoldenLetter(saveable) ? Gold
                        : PostalMail.IsExpressMail(saveable) ? Color.red
                        : Color.black;
                }
            }
        }

        // Accepts a mail mission shown on the mail tab of a port list and lists the mail again.
        internal static bool TryHandlePortMissionAcceptance(MissionDetailsUI page)
        {
            Mission mission = page.mission;
            if (!MailTabShown || !GameState.inPortMissionList || !MailMissions.Contains(mission))
            {
                return false;
            }

            PlayerMissions.AcceptMission(mission);
            IslandMissionOffice.AcceptMission(mission);
            MailMissions.Remove(mission);
            TryChangePage(MissionListUI.instance, 0);
            return true;
        }

        private static List<Mission> MailPage()
        {
            List<Mission> mail = new List<Mission>(MailMissions);
            PostalRegionFilter.Apply(mail);
            return mail;
        }
    }
}
