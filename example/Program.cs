// The host's part: plays the loader (adds the plug-in's component) and the game (builds the mission
// list and page, opens a port's list, clicks, saves, loads), printing what a player would see.
using System;
using System.Linq;
using PostalExpansion;
using UnityEngine;

internal static class Program
{
    private static readonly Port North = new Port { portName = "North Reach", region = 0 };
    private static readonly Port South = new Port { portName = "South Isle", region = 1 };
    /// <summary>
    /// Shared by Show and Plate; Main sets it before either runs.
    /// </summary>
    private static MissionListUI list;

    private static void Main()
    {
        // Added first, so its Awake and Start run before the list and the page exist, because the
        // stub's AddComponent calls them at once.
        new GameObject("loader").AddComponent<PostalExpansionPlugin>();
        // Its Awake builds the four mission buttons and the page buttons, and it sets
        // MissionListUI.instance.
        list = new GameObject("mission list").AddComponent<MissionListUI>();
        MissionDetailsUI page = new GameObject("mission page").AddComponent<MissionDetailsUI>();
        Mission[] mail =
        {
            Good("letter", PostalItemKinds.PlainLetter, North, 1, 2),
            Good("registered letter", PostalItemKinds.RegisteredLetter, South, 1, 3),
            Good("anonymous letter", PostalItemKinds.AnonymousLetter, North, 2, 2),
            Good("golden letter", PostalItemKinds.GoldenLetter, South, 1, 5),
            Good("express parcel", PostalItemKinds.ExpressMail, South, 3, 4)
        };
        // A cargo good with prefab index 1 beside the mail; it is prepended to the port's list and
        // appended to the loop that accepts missions.
        Mission cargo = Good("rum", 1, North, 3, 1);

        // Six missions with the cargo first; on the stub's four buttons, List makes (6 + 3) / 4 =
        // 2 pages.
        list.EnablePortMissionUI(mail.Prepend(cargo).ToArray(), new GameObject("dude").AddComponent<PortDude>());
        Show("The port's list opens");
        // Transform.Find looks only at direct children, so each named button must sit directly
        // under the list or under page buttons.
        Click(list.transform.Find("postal_expansion_mail_tab"));
        Show("Mail");
        list.ChangePage(1);
        Show("Next page");
        Click(Plate("postal_expansion_region"));
        Show("The region plate");
        Click(Plate("postal_expansion_region_choice_2"));
        Show("Mail to the picked region");
        Click(Plate("postal_expansion_region"));
        Click(Plate("postal_expansion_region_choice_0"));

        foreach (Mission mission in mail.Append(cargo))
        {
            page.InsertMissionData(mission);
            // Inactive labels are included and empty ones dropped. The express parcel's reward
            // reads 120 gold, since Good pays 40 for each of its 3 goods.
            Console.WriteLine("\nPage of " + mission + ": " + string.Join(", ", page
                .GetComponentsInChildren<TextMesh>(true).Select(text => text.text).Where(text => text != "")));
            // Gives the mission to the player's missions and to the office, which puts goodCount
            // copies of its prefab in the warehouse.
            page.ClickButton();
        }

        Show("After accepting every mission");
        Console.WriteLine("Player's missions: " + string.Join("; ", PlayerMissions.missions));
        Console.WriteLine("Warehouse: " + string.Join(", ", IslandMissionOffice.warehouse.Select(good => good.name)));
        Held();
        // Copies modData; StartNewGame then empties it and LoadGame puts the copy back.
        SaveLoadManager.SaveModData();
        Console.WriteLine("\nSaved mod data:");
        foreach (var entry in GameState.modData)
        {
            // Each mission list is stored as lines joined by newlines, so its lines are printed on
            // one line here.
            Console.WriteLine("  " + entry.Key + " = " + entry.Value.Replace("\n", ", "));
        }

        StartMenu.StartNewGame();
        Lists("New game");
        SaveLoadManager.LoadGame();
        Lists("Loaded");
        Held();
        Click(list.transform.Find("world missions"));
        Show("The world tab");
    }

    /// <summary>
    /// prefabIndex goes on the good's SaveablePrefab; the reward is 40 gold a good, so 3 goods pay
    /// 120.
    /// </summary>
    private static Mission Good(string name, int prefabIndex, Port to, int count, int reputation)
    {
        GameObject good = new GameObject(name);
        good.AddComponent<SaveablePrefab>().prefabIndex = prefabIndex;
        return new Mission
        {
            goodPrefab = good, destinationPort = to, goodCount = count, reward = 40 * count, deliveryRep = reputation
        };
    }

    private static Transform Plate(string name)
    {
        return list.transform.Find("page buttons").Find(name);
    }

    private static void Click(Transform button)
    {
        // Fires the first GoPointerButton at or under the button, inactive ones included; a button
        // without one throws.
        button.GetComponentsInChildren<GoPointerButton>(true)[0].OnActivate();
    }

    private static void Show(string step)
    {
        Console.WriteLine($"\n{step} (page {list.page + 1} of {list.pageCount}):");
        // Only active buttons print; DisplayMissions hides the buttons past the end of the list.
        foreach (GameObject button in list.missionButtons.Where(button => button.activeSelf))
        {
            TextMesh label = button.GetComponentsInChildren<TextMesh>(true)[0];
            Console.WriteLine("  " + label.text + "  " + label.color);
        }

        // Without includeInactive, hidden plates and everything under them are skipped; each plate
        // that is found must have text and bg+trigger children.
        foreach (Transform plate in list.transform.Find("page buttons").GetComponentsInChildren<Transform>()
            .Where(plate => plate.name.StartsWith("postal_expansion_region")))
        {
            Console.WriteLine("  [" + plate.Find("text").GetComponent<TextMesh>().text + "]  "
                + plate.Find("bg+trigger").GetComponent<MeshRenderer>().sharedMaterial.color);
        }
    }

    private static void Lists(string step)
    {
        // Prints the in-memory lists, so comparing its output before and after LoadGame shows what
        // loading brings back.
        Console.WriteLine($"\n{step}: express mail to {string.Join(", ", UrgentExpressMail.Accepted.Destinations)}; "
            + $"registered to {string.Join(", ", RegisteredLetterMissions.Accepted.Destinations)}; "
            + $"golden to {string.Join(", ", GoldenDeliveryMissions.Accepted.Destinations)}; "
            + $"anonymous to {string.Join(", ", AnonymousLetterMissions.Accepted.Destinations)}; "
            + $"special mail to {string.Join(", ", SpecialMailHistory.Mail.Destinations)}");
    }

    private static void Held()
    {
        // Empty slots are left out; each item shows its name and prefab index.
        Console.WriteLine("Held postal items: " + string.Join(", ", PostalItemKinds.Held
            .Where(item => item != null).Select(item => item.name + " (" + item.prefabIndex + ")")));
    }
}
