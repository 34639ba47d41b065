// Stand-in for the host game's classes that the plug-in calls and patches: ports and missions, the
// port mission list with its plain layout, the mission page, the player's missions, the office's
// warehouse, and the save with its mod data (kept in memory). Members are named as the plug-in
// calls them; private fields as it reads them by reflection.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Port
{
    public string portName;
    public int region;
}

public class Mission
{
    public Port destinationPort;
    public GameObject goodPrefab;
    public int goodCount;
    public int reward;
    public int deliveryRep;

    public override string ToString() =>
        goodCount + " x " + (goodPrefab != null ? goodPrefab.name : "nothing") + " to " + destinationPort.portName;

    // Reputation per good delivered.
    private int GetDeliveryRep() => deliveryRep;
}

public class SaveablePrefab : MonoBehaviour
{
    public int prefabIndex;
}

public class PortDude : MonoBehaviour
{
}

public class Outline : MonoBehaviour
{
}

public class GoPointerButton : MonoBehaviour
{
    public bool unclickable;

    public virtual void OnActivate()
    {
    }
}

public class GPButtonMissionListWorld : GoPointerButton
{
    public virtual void Start()
    {
    }

    public override void OnActivate() => MissionListUI.instance.SetWorldMissions();
}

// There is no sound here.
public class UISoundPlayer
{
    public static UISoundPlayer instance = new UISoundPlayer();

    public void PlayUIClickSound()
    {
    }
}

public static class GameState
{
    public static bool inPortMissionList;
    public static Dictionary<string, string> modData = new Dictionary<string, string>();
}

public class MissionListUI : MonoBehaviour
{
    public static MissionListUI instance;
    public GameObject[] missionButtons;
    public Mission[] missions = new Mission[0];
    public int page;
    public int pageCount = 1;
    private Mission[] portMissions = new Mission[0];
    private GameObject pageButtons;
    private GameObject portWelcome;
    private PortDude currentPortDude;

    public void EnablePortMissionUI(Mission[] missions, PortDude dude)
    {
        currentPortDude = dude;
        GameState.inPortMissionList = true;
        portMissions = missions;
        List(missions);
        ResetPage();
    }

    // The world tab lists again the missions that the list was opened with.
    public void SetWorldMissions()
    {
        List(portMissions);
        DisplayMissions();
    }

    public void ResetPage()
    {
        page = 0;
        DisplayMissions();
    }

    public void ChangePage(int pageChange)
    {
        page = Math.Max(0, Math.Min(pageCount - 1, page + pageChange));
        DisplayMissions();
    }

    // One mission a button; buttons past the list's end are hidden.
    public void DisplayMissions()
    {
        for (int i = 0; i < missionButtons.Length; i++)
        {
            int index = page * missionButtons.Length + i;
            missionButtons[i].SetActive(index < missions.Length);
            missionButtons[i].GetComponentsInChildren<TextMesh>(true)[0].text =
                index < missions.Length ? missions[index].ToString() : string.Empty;
        }
    }

    private void List(Mission[] listed)
    {
        missions = listed;
        page = 0;
        pageCount = Math.Max(1, (listed.Length + missionButtons.Length - 1) / missionButtons.Length);
    }

    private void Awake()
    {
        instance = this;
        pageButtons = Layout.Part(transform, "page buttons", 0f, 0f);
        Transform back = Layout.Part(transform, "mission button (back)", 0f, -0.3f).transform;
        Layout.Meshed(back, "bg+trigger", 0f, 0.6f).AddComponent<GoPointerButton>();
        Layout.Label(back, "Back", 0f).font = new Font();
        portWelcome = Layout.Part(transform, "port welcome", 0f, 0f);
        Layout.Meshed(portWelcome.transform, "board", -0.1f, 0.8f);
        GameObject world = Layout.Part(transform, "world missions", -0.3f, 0.4f);
        world.AddComponent<GPButtonMissionListWorld>();
        world.AddComponent<Outline>();
        Layout.Label(world.transform, "World", 0f);
        missionButtons = new GameObject[4];
        for (int i = 0; i < missionButtons.Length; i++)
        {
            missionButtons[i] = Layout.Part(transform, "mission button " + i, -0.2f, 0.25f - 0.1f * i);
            Layout.Label(missionButtons[i].transform, string.Empty, 0f);
        }
        GameObject camera = Layout.Part(transform, "UI camera", 0f, 0f);
        camera.transform.localPosition = new Vector3(0f, 0f, -10f);
        camera.AddComponent<Camera>();
    }
}

public class MissionDetailsUI : MonoBehaviour
{
    public Mission mission;
    private GameObject UI;
    private TextMesh totalGold;

    public void InsertMissionData(Mission mission)
    {
        this.mission = mission;
        totalGold.text = mission.reward + " gold";
    }

    public void ClickButton()
    {
        PlayerMissions.AcceptMission(mission);
        IslandMissionOffice.AcceptMission(mission);
    }

    private void Awake()
    {
        UI = Layout.Part(transform, "mission page", 0f, 0f);
        Layout.Label(UI.transform, "Reward:", 0.1f);
        totalGold = Layout.Label(Layout.Part(UI.transform, "reward", 0f, 0f).transform, "", 0f);
    }
}

public static class PlayerMissions
{
    public static readonly List<Mission> missions = new List<Mission>();

    public static void AcceptMission(Mission mission) => missions.Add(mission);
}

public static class IslandMissionOffice
{
    public static readonly List<GameObject> warehouse = new List<GameObject>();

    // The goods to deliver wait in the port's warehouse.
    public static void AcceptMission(Mission mission)
    {
        for (int i = 0; i < mission.goodCount; i++)
        {
            warehouse.Add(UnityEngine.Object.Instantiate(mission.goodPrefab));
        }
    }
}

public static class SaveLoadManager
{
    private static Dictionary<string, string> savedModData = new Dictionary<string, string>();

    public static void SaveModData() => savedModData = new Dictionary<string, string>(GameState.modData);

    public static void LoadModData() => GameState.modData = new Dictionary<string, string>(savedModData);

    public static void LoadGame() => LoadModData();
}

public static class StartMenu
{
    public static void StartNewGame() => GameState.modData = new Dictionary<string, string>();
}

internal static class Layout
{
    internal static GameObject Part(Transform parent, string name, float x, float y)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.transform.localPosition = new Vector3(x, y, 0f);
        return part;
    }

    // A flat unit quad stretched to width, with a collider.
    internal static GameObject Meshed(Transform parent, string name, float x, float width)
    {
        GameObject part = Part(parent, name, x, 0f);
        part.transform.localScale = new Vector3(width, 0.04f, 1f);
        part.AddComponent<MeshRenderer>().sharedMaterial = new Material("_Color");
        part.AddComponent<MeshFilter>().sharedMesh =
            new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)) };
        part.AddComponent<Collider>();
        return part;
    }

    internal static TextMesh Label(Transform parent, string text, float y)
    {
        TextMesh label = Part(parent, "text", 0f, y).AddComponent<TextMesh>();
        label.text = text;
        return label;
    }
}
