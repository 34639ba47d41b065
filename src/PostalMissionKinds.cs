/*
 * Each postal mission kind keeps the destination port names of the missions it accepted in its own
 * PostalMissionList. A kind's MissionAccepted checks the mission's SaveablePrefab through
 * PostalMail and acts only on its own kind. Express mail and registered letters also hand the
 * player an item through PostalItemKinds.Give. Golden and anonymous letters also copy the
 * destination into SpecialMailHistory. SavePersistentState writes a list into GameState.modData
 * under the kind's key, LoadPersistentState replaces the list with what is stored there, and
 * ResetRuntimeState empties it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PostalExpansion
{
    // The destinations of a kind's accepted missions, kept in the save's mod data under its own
    // key.
    internal sealed class PostalMissionList
    {
        /// <summary>
        /// The modData entry this list owns; every list here uses a different key, so saving one
        /// never overwrites another.
        /// </summary>
        private readonly string key;

        internal PostalMissionList(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// Names in order of acceptance, duplicates kept: two letters to South Isle leave "South
        /// Isle" in the list twice.
        /// </summary>
        internal List<string> Destinations { get; } = new List<string>();

        // The lines stored under key; none when the key is missing.
        internal static string[] Read(string key)
        {
            // An empty stored value gives no lines instead of one empty line, so a list saved
            // empty loads back empty; "North Reach\nSouth Isle" gives two names.
            return GameState.modData.TryGetValue(key, out string value) && value.Length > 0
                ? value.Split('\n')
                : new string[0];
        }

        internal void Record(Mission mission)
        {
            // Stores only the port's name, so the mission must have a destination port.
            Destinations.Add(mission.destinationPort.portName);
        }

        internal void Save()
        {
            // Replaces whatever was stored under the key; an empty list is stored as an empty
            // string, which Read turns back into no names.
            GameState.modData[key] = string.Join("\n", Destinations);
        }

        internal void Load()
        {
            // Clearing first keeps a second load from adding the same names twice; a missing key
            // leaves the list empty.
            Reset();
            Destinations.AddRange(Read(key));
        }

        internal void Reset()
        {
            Destinations.Clear();
        }
    }

    // Express mail skips the warehouse: the parcel is handed to the player.
    internal static class UrgentExpressMail
    {
        internal static readonly PostalMissionList Accepted =
            new PostalMissionList("postal_expansion_express_mail");

        internal static void MissionAccepted(Mission mission)
        {
            // Every other mission is ignored, so this check can run on any accepted mission and
            // only express mail is recorded and handed out.
            if (PostalMail.IsExpressMail(PostalMail.SaveableOf(mission)))
            {
                Accepted.Record(mission);
                PostalItemKinds.Give(PostalItemKinds.ExpressMail);
            }
        }

        internal static void SavePersistentState()
        {
            Accepted.Save();
        }

        internal static void LoadPersistentState()
        {
            Accepted.Load();
        }

        internal static void ResetRuntimeState()
        {
            Accepted.Reset();
        }
    }

    // Registered letters skip the warehouse: the letter is handed to the player.
    internal static class RegisteredLetterMissions
    {
        internal static readonly PostalMissionList Accepted =
            new PostalMissionList("postal_expansion_registered_letters");

        internal static void MissionAccepted(Mission mission)
        {
            // Only registered letters pass, so other missions leave this list and the player's
            // items unchanged.
            if (PostalMail.IsRegisteredLetter(PostalMail.SaveableOf(mission)))
            {
                Accepted.Record(mission);
                PostalItemKinds.Give(PostalItemKinds.RegisteredLetter);
            }
        }

        internal static void SavePersistentState()
        {
            Accepted.Save();
        }

        internal static void LoadPersistentState()
        {
            Accepted.Load();
        }

        internal static void ResetRuntimeState()
        {
            Accepted.Reset();
        }
    }

    // Golden letters are special mail.
    internal static class GoldenDeliveryMissions
    {
        internal static readonly PostalMissionList Accepted =
            new PostalMissionList("postal_expansion_golden_letters");

        internal static void MissionAccepted(Mission mission)
        {
            if (PostalMail.IsGoldenLetter(PostalMail.SaveableOf(mission)))
            {
                Accepted.Record(mission);
                // A golden letter is recorded twice, in its own list and in the special mail, and
                // each is saved under its own key.
                SpecialMailHistory.Mail.Record(mission);
            }
        }

        internal static void SavePersistentState()
        {
            Accepted.Save();
        }

        internal static void LoadPersistentState()
        {
            Accepted.Load();
        }

        internal static void ResetRuntimeState()
        {
            Accepted.Reset();
        }
    }

    // Anonymous letters are special mail.
    internal static class AnonymousLetterMissions
    {
        internal static readonly PostalMissionList Accepted =
            new PostalMissionList("postal_expansion_anonymous_letters");

        internal static void MissionAccepted(Mission mission)
        {
            if (PostalMail.IsAnonymousLetter(PostalMail.SaveableOf(mission)))
            {
                Accepted.Record(mission);
                // As with golden letters, the destination also goes to the shared special mail
                // list.
                SpecialMailHistory.Mail.Record(mission);
            }
        }

        internal static void SavePersistentState()
        {
            Accepted.Save();
        }

        internal static void LoadPersistentState()
        {
            Accepted.Load();
        }

        internal static void ResetRuntimeState()
        {
            Accepted.Reset();
        }
    }

    // The special mail accepted so far.
    internal static class SpecialMailHistory
    {
        /// <summary>
        /// Has no MissionAccepted of its own; only the golden and anonymous kinds add to it.
        /// </summary>
        internal static readonly PostalMissionList Mail =
            new PostalMissionList("postal_expansion_special_mail");

        internal static void SavePersistentState()
        {
            Mail.Save();
        }

        internal static void LoadPersistentState()
        {
            Mail.Load();
        }

        internal static void ResetRuntimeState()
        {
            Mail.Reset();
        }
    }

    // The mail list writes each new letter mission to the log once; Reset forgets them.
    internal static class LetterMissionDebug
    {
        /// <summary>
        /// Holds every mission logged since the last Reset, so the same mission object listed again
        /// is not logged again.
        /// </summary>
        private static readonly HashSet<Mission> Logged = new HashSet<Mission>();

        internal static void LogOnce(Mission mission)
        {
            // HashSet.Add returns false when the mission is already present, which skips the log
            // line.
            if (Logged.Add(mission))
            {
                Debug.Log("Postal Expansion: mail listed: " + mission);
            }
        }

        internal static void Reset()
        {
            // After this, a mission listed again is logged once more.
            Logged.Clear();
        }
    }
}
