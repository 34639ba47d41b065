/*
 * Extends the port mission tablet through Harmony patches: a mail tab button, a region dropdown
 * that can narrow the mission list to one region, and a reputation line on the mission details
 * page. Opening a port's list runs a prefix that lets PostalMissionUi filter the missions, then a
 * postfix that adds the mail button, refreshes the page count and builds or refreshes the
 * dropdown. Dropdown state lives in static fields, so the chosen region outlasts the plates that
 * show it. Choosing a region resets the page, and the ResetPage and ChangePage prefixes skip the
 * game's versions whenever PostalMissionUi reports it handled them. Other patches pass mission
 * acceptance, save, load and new-game events on to the postal mission classes, and the dropdown
 * and reputation line both stay out when Economy Overhaul is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace PostalExpansion
{
    /// <summary>
    /// A world-mission tab button whose activation switches the list to mail missions instead of
    /// running the base activation.
    /// </summary>
    internal sealed class PostalMailTabButton : GPButtonMissionListWorld
    {
        public override void Start()
        {
            // The Outline component is found by type name. It is disabled before Destroy because
            // Unity only destroys it at the end of the frame, so without this it would still draw
            // for one frame.
            Component outline = GetComponent("Outline");
            if (outline != null)
            {
                Behaviour behaviour = outline as Behaviour;
                if (behaviour != null)
                {
                    behaviour.enabled = false;
                }

                UnityEngine.Object.Destroy(outline);
            }

            base.Start();
        }

        public override void OnActivate()
        {
            // The mail flag is set before ResetPage, because the ResetPage prefix hands the reset
            // to PostalMissionUi.TryResetPage, which then sees mail mode.
            PostalMissionUi.SetMailMissions(true);
            MissionListUI.instance.ResetPage();
        }
    }

    // ---- Port mission list, region filter ---------------------------------
    //
    // A region dropdown sits beside the mission list: a head plate showing the
    // current region and one choice plate per region below it. Plates are
    // cloned from the list's back button in a parentless, inactive stash and
    // then attached to the page buttons' frame; if any reference is missing
    // the dropdown is given up for good and the vanilla list is untouched.
    internal static class PostalRegionFilter
    {
        /// <summary>
        /// When this plugin is in the chainloader's table, Apply and Opened both return at once and
        /// the list stays as the game built it.
        /// </summary>
        private const string EconomyOverhaulGuid = "ExampleAuthor.EconomyOverhaul";
        private const string SourceButtonName = "mission button (back)";
        /// <summary>
        /// Fallback centre of the head plate in the page-buttons frame, used when the room cannot
        /// be measured.
        /// </summary>
        private const float X = 0.4f;
        private const float Y = 0.19f;
        /// <summary>
        /// Vertical distance between plates; choice i sits Step × (i + 1) below the head.
        /// </summary>
        private const float Step = 0.049f;
        /// <summary>
        /// Width and MinWidth are scale factors applied to the back button body along its
        /// horizontal axis, not absolute sizes.
        /// </summary>
        private const float Width = 0.62f;
        private const float MinWidth = 0.3f;
        private const float ListGap = 0.016f;
        /// <summary>
        /// Inset from the camera's left pixel edge, as a fraction of its pixel width, for the point
        /// that bounds the room.
        /// </summary>
        private const float EdgeMargin = 0.02f;
        /// <summary>
        /// Colour multiplier for choice plates that are not selected; the selected one is drawn
        /// white.
        /// </summary>
        private const float Shade = 0.78f;

        /// <summary>
        /// Indexed by region + 1: entry 0 matches region -1, which means no filter, and entries 1
        /// to 3 match region values 0 to 2.
        /// </summary>
        private static readonly string[] Names = { "All regions", "Al'Ankh", "Emerald", "Aestrin" };

        /// <summary>
        /// These private fields are read by reflection with ?. so a missing field gives null, which
        /// makes Build fail and Room return NaN.
        /// </summary>
        private static readonly FieldInfo PageButtonsField =
            AccessTools.Field(typeof(MissionListUI), "pageButtons");
        private static readonly FieldInfo PortWelcomeField =
            AccessTools.Field(typeof(MissionListUI), "portWelcome");
        private static readonly FieldInfo CurrentPortDudeField =
            AccessTools.Field(typeof(MissionListUI), "currentPortDude");

        private static readonly List<Plate> Choices = new List<Plate>();
        private static bool? economyOverhaul;
        /// <summary>
        /// -1 means all regions; any other value is compared with the integer value of a mission's
        /// destination region.
        /// </summary>
        private static int region = -1;
        private static bool open;
        /// <summary>
        /// Set once a build fails and never cleared, so the dropdown stays off for the rest of the
        /// session.
        /// </summary>
        private static bool failed;
        private static MissionListUI builtFor;
        private static Plate head;
        private static GameObject stash;
        private static Camera uiCamera;
        /// <summary>
        /// Room measured at the last build; starts as NaN, so a first NaN measurement counts as the
        /// same room.
        /// </summary>
        private static float builtRoom = float.NaN;

        /// <summary>
        /// TextScale is the label's original scale, restored before each fit; TextWidth is the
        /// widest the text may be, and 0 turns fitting off.
        /// </summary>
        private sealed class Plate
        {
            internal GameObject Root;
            internal TextMesh Text;
            internal Material Material;
            internal Vector3 TextScale;
            internal float TextWidth;
        }

        // ---- the filter ------------------------------------------------------

        internal static void Apply(List<Mission> missions)
        {
            // With region -1 (all regions) or Economy Overhaul loaded, the list is left as it is.
            if (region < 0 || HasEconomyOverhaul())
            {
                return;
            }

            // Drops every mission whose destination lies outside the chosen region.
            missions.RemoveAll(mission => (int)mission.destinationPort.region != region);
        }

        // ---- the tablet's view of it ------------------------------------------

        // Called after each EnablePortMissionUI. The plates are rebuilt when the
        // list, the plates or the measured room changed; a failed build turns
        // the dropdown off for the rest of the session.
        internal static void Opened(MissionListUI ui)
        {
            if (ui == null || failed || HasEconomyOverhaul())
            {
                return;
            }

            // NaN (the camera or the list missing) keeps the fixed width.
            float room = Room(ui, out float listEdge);
            // Rebuilds when another list instance opens, when Unity has destroyed the head plate,
            // or when the room changed by 0.002 or more.
            if (head != null && (builtFor != ui || head.Root == null || !SameRoom(room, builtRoom)))
            {
                Unmake();
            }

            // Unmake has cleared head, so a build is tried. On failure Unmake removes any plates
            // already made, and failed stops later attempts.
            if (head == null && !Build(ui, room, listEdge))
            {
                Unmake();
                failed = true;
                Debug.LogWarning(
                    "Postal Expansion: the mission list's plates were not found; no region dropdown.");
                return;
            }

            // Each opening starts with the dropdown closed.
            open = false;
            Refresh();
        }

        internal static void Refresh()
        {
            if (head == null || head.Root == null)
            {
                return;
            }

            // The plates show only while the mail tab is shown, and the choice plates also need
            // the dropdown to be open.
            bool shown = PostalMissionUi.MailTabShown;
            head.Root.SetActive(shown);
            SetText(head, "Region: " + Names[region + 1]);

            for (int i = 0; i < Choices.Count; i++)
            {
                Plate plate = Choices[i];
                // Setting Material.color writes the _Color property, so materials without it keep
                // their colour.
                if (plate.Material.HasProperty("_Color"))
                {
                    // The choice at index region + 1 is highlighted; with region 1 the third
                    // plate, "Emerald", is white and the rest are grey at 0.78.
                    plate.Material.color = i == region + 1
                        ? Color.white
                        : new Color(Shade, Shade, Shade, 1f);
                }

                plate.Root.SetActive(shown && open);
            }
        }

        private static bool HasEconomyOverhaul()
        {
            if (!economyOverhaul.HasValue)
            {
                // Checked once and cached for the rest of the session.
                economyOverhaul = Chainloader.PluginInfos.ContainsKey(EconomyOverhaulGuid);
            }

            return economyOverhaul.Value;
        }

        private static bool SameRoom(float a, float b)
        {
            // && binds tighter than ||. Two NaN values count as equal, while NaN against a number
            // gives a NaN difference that fails the < test, so the room counts as changed.
            return float.IsNaN(a) && float.IsNaN(b) || Mathf.Abs(a - b) < 0.002f;
        }

        private static bool Build(MissionListUI ui, float room, float listEdge)
        {
            // The frame's parent is needed because the back button is searched for under it, not
            // under the frame itself.
            GameObject buttons = PageButtonsField?.GetValue(ui) as GameObject;
            if (buttons == null || buttons.transform.parent == null)
            {
                return false;
            }

            // The back button is the template; with a measured room the plates
            // shrink to fit right of the list, never wider than the fixed width.
            Transform source = FindChild(buttons.transform.parent, SourceButtonName);
            Transform sourceBody = source != null ? source.Find("bg+trigger") : null;
            MeshRenderer sourceRenderer = sourceBody != null
                ? sourceBody.GetComponent<MeshRenderer>()
                : null;
            if (sourceRenderer == null || sourceRenderer.GetComponent<MeshFilter>() == null)
            {
                return false;
            }

            // The back button's width in the frame's space, after any rotation or parent scale.
            Bounds sourceBounds = InFrameBounds(sourceRenderer, buttons.transform);
            float sourceWidth = sourceBounds.size.x;
            float width = Width;
            float x = X;
            if (!float.IsNaN(room) && sourceWidth > 0f)
            {
                // For example, room 0.12 and sourceWidth 0.6 give 0.2, which is clamped up to 0.3,
                // so a narrow room can still be overrun.
                width = Mathf.Clamp(room / sourceWidth, MinWidth, Width);
                // Centres the plate half its scaled width past the gap, so its left edge sits
                // ListGap right of the list. With listEdge 1.0, sourceWidth 0.6 and width 0.5, x =
                // 1.0 + 0.016 + 0.15 = 1.166.
                x = listEdge + ListGap + sourceWidth * width / 2f;
            }

            builtFor = ui;
            builtRoom = room;
            head = MakePlate(buttons.transform, source, "postal_expansion_region", x, Y, width,
                Toggle);
            if (head == null)
            {
                return false;
            }

            // Makes four choice plates, i from 0 to 3. choiceRegion is a fresh local on each pass,
            // so each lambda keeps its own value from -1 to 2. Their y runs from 0.19 − 0.049 =
            // 0.141 down to 0.19 − 0.196 = −0.006.
            for (int i = 0; i < Names.Length; i++)
            {
                int choiceRegion = i - 1;
                Plate plate = MakePlate(buttons.transform, source,
                    "postal_expansion_region_choice_" + i,
                    x, Y - Step * (i + 1), width, () => Pick(choiceRegion));
                if (plate == null)
                {
                    return false;
                }

                SetText(plate, Names[i]);
                // Choices start hidden until Toggle opens the dropdown.
                plate.Root.SetActive(false);
                Choices.Add(plate);
            }

            return true;
        }

        private static void Unmake()
        {
            // Unmake clears neither region nor failed, so the chosen filter outlasts a rebuild.
            foreach (Plate plate in Choices)
            {
                DestroyPlate(plate);
            }

            Choices.Clear();
            DestroyPlate(head);
            head = null;
            builtFor = null;
        }

        private static void DestroyPlate(Plate plate)
        {
            if (plate == null)
            {
                return;
            }

            // The material was made with new Material, so destroying the object would not remove
            // it; it is destroyed on its own.
            if (plate.Material != null)
            {
                UnityEngine.Object.Destroy(plate.Material);
            }

            if (plate.Root != null)
            {
                UnityEngine.Object.Destroy(plate.Root);
            }
        }

        private static Plate MakePlate(Transform parent, Transform source, string name, float x,
            float y, float share, Action action)
        {
            // The stash is inactive, so a clone made under it does not wake its components before
            // the button and outline are stripped. DontDestroyOnLoad keeps the stash for reuse
            // across scene loads.
            if (stash == null)
            {
                stash = new GameObject("postal_expansion_ui_stash");
                stash.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(stash);
            }

            GameObject root = UnityEngine.Object.Instantiate(source.gameObject, stash.transform, false);
            foreach (Component component in root.GetComponentsInChildren<Component>(true))
            {
                // Removes every pointer button so clicks reach only the PostalPlateButton added
                // below, and removes Outline components by type name.
                if (component is GoPointerButton || (component != null
                    && component.GetType().Name == "Outline"))
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }

            // The false argument keeps the clone's local values, so the position set next is in
            // the frame's space.
            root.transform.SetParent(parent, false);
            root.SetActive(true);
            root.name = name;
            root.transform.localPosition = new Vector3(x, y, source.localPosition.z);

            Transform body = root.transform.Find("bg+trigger");
            Transform textChild = root.transform.Find("text");
            TextMesh label = textChild != null ? textChild.GetComponent<TextMesh>() : null;
            MeshRenderer renderer = body != null ? body.GetComponent<MeshRenderer>() : null;
            MeshFilter filter = body != null ? body.GetComponent<MeshFilter>() : null;
            // The clone needs a label, renderer, mesh filter and collider; without any of them it
            // is destroyed and null fails the whole build.
            if (label == null || renderer == null || filter == null
                || body.GetComponent<Collider>() == null)
            {
                UnityEngine.Object.Destroy(root);
                return null;
            }

            Vector3 plateScale = body.localScale;
            // Finds which local axis of the body points most along the parent's x after the body's
            // rotation, so scaling that axis narrows the plate sideways. For a body turned 90°
            // about z, local up lies along x and axis becomes 1.
            int axis = 0;
            float axisWeight = -1f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 world = body.localRotation * (i == 0 ? Vector3.right
                    : i == 1 ? Vector3.up : Vector3.forward);
                if (Mathf.Abs(world.x) > axisWeight)
                {
                    axisWeight = Mathf.Abs(world.x);
                    axis = i;
                }
            }

            plateScale[axis] *= share;
            body.localScale = plateScale;
            Vector3 rootLocal = root.transform.localPosition;
            // Scaling moves the visible centre, so the root is shifted until the body's bounds
            // centre lands on x. A centre at 1.20 with x 1.166 moves the root by −0.034.
            rootLocal.x += x - InFrameBounds(renderer, parent).center.x;
            root.transform.localPosition = rootLocal;

            // Each plate gets its own material so its colour can change alone.
            Material material = new Material(renderer.sharedMaterial);
            renderer.sharedMaterial = material;

            PostalPlateButton clicker = body.gameObject.AddComponent<PostalPlateButton>();
            // A click plays the UI click sound when a sound player exists, then runs the plate's
            // action.
            clicker.Action = () =>
            {
                if (UISoundPlayer.instance != null)
                {
                    UISoundPlayer.instance.PlayUIClickSound();
                }

                action();
            };

            // The text is emptied so that the first SetText with a name never matches and is never
            // skipped.
            label.color = Color.black;
            label.text = string.Empty;
            return new Plate
            {
                Root = root,
                Text = label,
                Material = material,
                TextScale = label.transform.localScale,
                TextWidth = filter.sharedMesh != null
                    ? filter.sharedMesh.bounds.size[axis] * plateScale[axis] * 0.9f
                    : 0f
            };
        }

        /// <summary>
        /// Skips the work when the text is unchanged. Otherwise it resets the scale to the original
        /// so shrinks do not add up, and estimates the width from each glyph's advance. If that
        /// width passes TextWidth the label is shrunk evenly; for example 0.5 against 0.4 scales it
        /// by 0.8.
        /// </summary>
        private static void SetText(Plate plate, string value)
        {
            if (plate.Text.text == value)
            {
                return;
            }

            TextMesh text = plate.Text;
            text.text = value;
            text.transform.localScale = plate.TextScale;
            if (plate.TextWidth <= 0f || text.font == null)
            {
                return;
            }

            // Loads the glyphs into the font texture first, since GetCharacterInfo can fail for
            // glyphs not yet loaded; characters it still cannot find add no width.
            text.font.RequestCharactersInTexture(value, text.fontSize, text.fontStyle);
            float width = 0f;
            foreach (char c in value)
            {
                if (text.font.GetCharacterInfo(c, out CharacterInfo info, text.fontSize, text.fontStyle))
                {
                    width += info.advance * 0.1f * text.characterSize * plate.TextScale.x;
                }
            }

            if (width > plate.TextWidth)
            {
                text.transform.localScale = plate.TextScale * (plate.TextWidth / width);
            }
        }

        private static void Toggle()
        {
            open = !open;
            Refresh();
        }

        /// <summary>
        /// The list is reset only while a port dude is current, meaning a port list is open; the
        /// reset goes through the ResetPage prefix.
        /// </summary>
        private static void Pick(int choiceRegion)
        {
            region = choiceRegion;
            open = false;
            Refresh();

            MissionListUI ui = MissionListUI.instance;
            if (ui != null && CurrentPortDudeField?.GetValue(ui) as PortDude != null)
            {
                ui.ResetPage();
            }
        }

        // The horizontal room the plates have, or NaN when it cannot be
        // measured: from the right edge of the back button and the port list
        // to a point just inside the left edge of the UI camera's view, taken
        // on the frame's plane, minus the gap.
        private static float Room(MissionListUI ui, out float listEdge)
        {
            listEdge = 0f;
            GameObject buttons = PageButtonsField?.GetValue(ui) as GameObject;
            if (buttons == null || buttons.transform.parent == null)
            {
                return float.NaN;
            }

            Transform frame = buttons.transform;
            Transform source = FindChild(frame.parent, SourceButtonName);
            Transform sourceBody = source != null ? source.Find("bg+trigger") : null;
            MeshRenderer sourceRenderer = sourceBody != null
                ? sourceBody.GetComponent<MeshRenderer>()
                : null;
            if (sourceRenderer == null || sourceRenderer.GetComponent<MeshFilter>() == null)
            {
                return float.NaN;
            }

            // listEdge is the largest right edge of the back button and of every meshed part of
            // the port list, measured in the frame's space.
            listEdge = InFrameBounds(sourceRenderer, frame).max.x;

            GameObject list = PortWelcomeField?.GetValue(ui) as GameObject;
            if (list != null)
            {
                foreach (MeshRenderer renderer in list.GetComponentsInChildren<MeshRenderer>(true))
                {
                    if (renderer.GetComponent<MeshFilter>() != null)
                    {
                        listEdge = Mathf.Max(listEdge, InFrameBounds(renderer, frame).max.x);
                    }
                }
            }

            // The camera named "UI camera" is looked up once and cached; the main camera is the
            // fallback.
            if (uiCamera == null)
            {
                GameObject found = GameObject.Find("UI camera");
                uiCamera = found != null ? found.GetComponent<Camera>() : null;
            }

            Camera camera = uiCamera != null ? uiCamera : Camera.main;
            if (camera == null)
            {
                return float.NaN;
            }

            // The ray leaves the inset screen point at the same screen height as the point at
            // listEdge and Y. It is cut with the frame's plane through that point, and the hit is
            // brought back into frame space.
            Vector3 centre = frame.TransformPoint(
                new Vector3(listEdge, Y, source.localPosition.z));
            Ray ray = camera.ScreenPointToRay(new Vector3(
                camera.pixelRect.xMin + camera.pixelWidth * EdgeMargin,
                camera.WorldToScreenPoint(centre).y, 0f));
            if (!new Plane(frame.TransformDirection(Vector3.forward), centre).Raycast(ray,
                out float rayDistance))
            {
                return float.NaN;
            }

            // For example, a hit at x 1.5 with listEdge 1.0 gives a room of 1.5 − 1.0 − 0.016 =
            // 0.484. Raycast is false when the ray is parallel to the plane or the plane lies
            // behind it, and then the result is NaN.
            return frame.InverseTransformPoint(ray.GetPoint(rayDistance)).x - listEdge - ListGap;
        }

        /// <summary>
        /// Searches the whole subtree, including inactive objects and the root itself, and returns
        /// the first object with that name.
        /// </summary>
        private static Transform FindChild(Transform root, string name)
        {
            foreach (Transform candidate in root.GetComponentsInChildren<Transform>(true))
            {
                if (candidate.name == name)
                {
                    return candidate;
                }
            }

            return null;
        }

        // A renderer's mesh bounds in another frame's space (all eight corners
        // through the full transform path, so a rotation or a parent scale
        // shows in the width).
        private static Bounds InFrameBounds(MeshRenderer renderer, Transform frame)
        {
            Bounds meshed = renderer.GetComponent<MeshFilter>().sharedMesh.bounds;
            Transform space = renderer.transform;
            Bounds bounds = new Bounds(
                frame.InverseTransformPoint(space.TransformPoint(meshed.center)), Vector3.zero);
            // Bits 0, 1 and 2 of i choose the sign on x, y and z; i = 5 is the corner (+, −, +).
            // The box starts with zero size at the centre and grows to take in all eight corners.
            for (int i = 0; i < 8; i++)
            {
                bounds.Encapsulate(frame.InverseTransformPoint(space.TransformPoint(
                    meshed.center + Vector3.Scale(meshed.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f,
                            (i & 4) == 0 ? -1f : 1f)))));
            }

            return bounds;
        }
    }

    // Click handler for the region plates: runs the plate's action unless the
    // button is unclickable.
    internal sealed class PostalPlateButton : GoPointerButton
    {
        /// <summary>
        /// Set by MakePlate to play the click sound and run the plate's own action.
        /// </summary>
        internal Action Action;

        public override void OnActivate()
        {
            if (!unclickable)
            {
                Action?.Invoke();
            }
        }
    }

    [HarmonyPatch(typeof(MissionListUI), nameof(MissionListUI.EnablePortMissionUI))]
    internal static class MissionListUiEnablePortPatch
    {
        /// <summary>
        /// The missions array may be replaced through ref. The returned count goes through __state
        /// to the postfix's RefreshPageCount.
        /// </summary>
        private static void Prefix(MissionListUI __instance, ref Mission[] missions, PortDude dude,
            out int __state)
        {
            __state = PostalMissionUi.FilterInitialPortMissions(__instance, dude, ref missions);
        }

        private static void Postfix(MissionListUI __instance, int __state)
        {
            // Adds the mail button, then the page count, then the region plates.
            PostalMissionUi.EnsureMailButton(__instance);
            PostalMissionUi.RefreshPageCount(__instance, __state);
            PostalRegionFilter.Opened(__instance);
        }
    }

    [HarmonyPatch(typeof(MissionListUI), nameof(MissionListUI.SetWorldMissions))]
    internal static class MissionListUiSetWorldPatch
    {
        private static void Postfix()
        {
            // Showing world missions in the port list turns mail mode off.
            if (GameState.inPortMissionList)
            {
                PostalMissionUi.SetMailMissions(false);
            }
        }
    }

    [HarmonyPatch(typeof(MissionListUI), nameof(MissionListUI.ResetPage))]
    internal static class MissionListUiResetPagePatch
    {
        /// <summary>
        /// Returning false skips the game's ResetPage when PostalMissionUi handled the reset.
        /// </summary>
        private static bool Prefix(MissionListUI __instance)
        {
            return !PostalMissionUi.TryResetPage(__instance);
        }
    }

    [HarmonyPatch(typeof(MissionListUI), nameof(MissionListUI.ChangePage))]
    internal static class MissionListUiChangePagePatch
    {
        /// <summary>
        /// Same as the reset prefix: the game's ChangePage runs only when PostalMissionUi did not
        /// handle the change.
        /// </summary>
        private static bool Prefix(MissionListUI __instance, int pageChange)
        {
            return !PostalMissionUi.TryChangePage(__instance, pageChange);
        }
    }

    [HarmonyPatch(typeof(MissionListUI), nameof(MissionListUI.DisplayMissions))]
    internal static class MissionListUiDisplayMissionsPatch
    {
        private static void Postfix(MissionListUI __instance)
        {
            // Runs after each display, so the highlights follow whatever page is shown.
            PostalMissionUi.UpdateMissionHighlights(__instance);
        }
    }

    [HarmonyPatch(typeof(MissionDetailsUI), nameof(MissionDetailsUI.ClickButton))]
    internal static class MissionDetailsUiClickButtonPatch
    {
        private static bool Prefix(MissionDetailsUI __instance)
        {
            // When PostalMissionUi handles acceptance of a port mission, the game's ClickButton is
            // skipped.
            return !PostalMissionUi.TryHandlePortMissionAcceptance(__instance);
        }
    }

    [HarmonyPatch(typeof(MissionDetailsUI), nameof(MissionDetailsUI.InsertMissionData))]
    internal static class MissionReputationRewardPatch
    {
        private static readonly FieldInfo TotalGoldTextField =
            AccessTools.Field(typeof(MissionDetailsUI), "totalGold");
        private static readonly FieldInfo PageRootField =
            AccessTools.Field(typeof(MissionDetailsUI), "UI");

        /// <summary>
        /// GetDeliveryRep is private on Mission; the delegate takes the mission as its first
        /// argument. If it is missing, TotalReputation returns 0 and Postfix does nothing.
        /// </summary>
        private static readonly MethodInfo DeliveryRepMethod =
            AccessTools.Method(typeof(Mission), "GetDeliveryRep");
        private static readonly Func<Mission, int> GetDeliveryRep = DeliveryRepMethod != null
            ? AccessTools.MethodDelegate<Func<Mission, int>>(DeliveryRepMethod)
            : null;

        internal const string ReputationObjectName = "postal_expansion_reputation_reward";
        private const float GoldSize = 0.8f;
        private const float ReputationSpacing = 0.082f;
        private const float GoldRaise = 0.021f;
        private const float RewardLabelRaise = 0.032f;
        private static bool? economyOverhaulPage;

        // Delivery reputation per good times the mission's good count.
        internal static int TotalReputation(Mission mission)
        {
            // For example, 3 reputation per good times 4 goods gives 12.
            return GetDeliveryRep == null ? 0 : GetDeliveryRep(mission) * mission.goodCount;
        }

        // Under Economy Overhaul its own mission page shows the reward, so the
        // reputation line is left out.
        private static bool HasEconomyOverhaulPage()
        {
            // Looks through the loaded assemblies for the EconomyOverhaul assembly with its
            // MissionPage type; Postfix caches the result on its first run.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == "EconomyOverhaul"
                    && assembly.GetType("EconomyOverhaul.MissionPage", false) != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static void Postfix(MissionDetailsUI __instance, Mission mission)
        {
            if (__instance == null || mission == null || TotalGoldTextField == null
                || GetDeliveryRep == null)
            {
                return;
            }

            if (!economyOverhaulPage.HasValue)
            {
                economyOverhaulPage = HasEconomyOverhaulPage();
            }

            if (economyOverhaulPage.Value)
            {
                return;
            }

            TextMesh totalGoldText = TotalGoldTextField.GetValue(__instance) as TextMesh;
            if (totalGoldText == null || totalGoldText.transform.parent == null)
            {
                return;
            }

            // A new reputation text is made only when FindText returns null, so the shrink and
            // raises in CreateReputationText are not repeated while the copy is found.
            TextMesh reputationText =
                LetterMissionDetailsPatch.FindText(totalGoldText.transform.parent, ReputationObjectName)
                ?? CreateReputationText(__instance, totalGoldText);
            if (reputationText == null)
            {
                return;
            }

            reputationText.text = TotalReputation(mission) + " reputation";
            reputationText.gameObject.SetActive(true);
        }

        // Shrinks and raises the gold line, raises the "Reward:" label, and
        // places a copy of the gold line below it for the reputation.
        private static TextMesh CreateReputationText(MissionDetailsUI page, TextMesh totalGoldText)
        {
            // The copy is made after this shrink and raise, so it takes both. It then moves down
            // 0.082, which puts it 0.061 below the gold line's first position (0.021 − 0.082).
            totalGoldText.characterSize *= GoldSize;
            Raise(totalGoldText.transform, GoldRaise);

            GameObject pageRoot = PageRootField?.GetValue(page) as GameObject;
            TextMesh rewardLabel = LetterMissionDetailsPatch.FindTextByContent(
                pageRoot != null ? pageRoot.transform : null, "Reward:");
            if (rewardLabel != null)
            {
                Raise(rewardLabel.transform, RewardLabelRaise);
            }
            else
            {
                Debug.LogWarning("Postal Expansion: the mission page's Reward label was not found.");
            }

            GameObject copy = UnityEngine.Object.Instantiate(
                totalGoldText.gameObject, totalGoldText.transform.parent);
            copy.name = ReputationObjectName;
            Raise(copy.transform, -ReputationSpacing);
            return copy.GetComponent<TextMesh>();
        }

        private static void Raise(Transform target, float amount)
        {
            Vector3 position = target.localPosition;
            position.y += amount;
            target.localPosition = position;
        }
    }

    [HarmonyPatch(typeof(PlayerMissions), nameof(PlayerMissions.AcceptMission))]
    internal static class PostalMissionAcceptancePatch
    {
        /// <summary>
        /// Each accepted mission goes to all four postal mission classes in this order.
        /// </summary>
        private static void Postfix(Mission mission)
        {
            UrgentExpressMail.MissionAccepted(mission);
            GoldenDeliveryMissions.MissionAccepted(mission);
            RegisteredLetterMissions.MissionAccepted(mission);
            AnonymousLetterMissions.MissionAccepted(mission);
        }
    }

    [HarmonyPatch(typeof(IslandMissionOffice), nameof(IslandMissionOffice.AcceptMission))]
    internal static class PostalWarehousePatch
    {
        /// <summary>
        /// Returning false skips IslandMissionOffice.AcceptMission; any other mission goes through
        /// the office as usual.
        /// </summary>
        private static bool Prefix(Mission mission)
        {
            // Express mail and registered letters skip the office's own acceptance.
            SaveablePrefab postalSaveable = PostalMail.SaveableOf(mission);
            return !PostalMail.IsExpressMail(postalSaveable)
                   && !PostalMail.IsRegisteredLetter(postalSaveable);
        }
    }

    [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.SaveModData))]
    internal static class PostalMissionSavePatch
    {
        /// <summary>
        /// Runs as a prefix so each class writes its state before the mod data is saved.
        /// </summary>
        private static void Prefix()
        {
            UrgentExpressMail.SavePersistentState();
            GoldenDeliveryMissions.SavePersistentState();
            RegisteredLetterMissions.SavePersistentState();
            AnonymousLetterMissions.SavePersistentState();
            SpecialMailHistory.SavePersistentState();
            PostalItemKinds.SavePersistentState();
        }
    }

    [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.LoadModData))]
    internal static class PostalMissionLoadPatch
    {
        /// <summary>
        /// Runs after the mod data is loaded, so each class reads what was just loaded; the debug
        /// state is cleared last.
        /// </summary>
        private static void Postfix()
        {
            UrgentExpressMail.LoadPersistentState();
            GoldenDeliveryMissions.LoadPersistentState();
            RegisteredLetterMissions.LoadPersistentState();
            AnonymousLetterMissions.LoadPersistentState();
            SpecialMailHistory.LoadPersistentState();
            PostalItemKinds.AfterLoad();
            LetterMissionDebug.Reset();
        }
    }

    [HarmonyPatch(typeof(StartMenu), nameof(StartMenu.StartNewGame))]
    internal static class PostalMissionNewGamePatch
    {
        /// <summary>
        /// Clears runtime state before a new game starts, so nothing carries over from an earlier
        /// session.
        /// </summary>
        private static void Prefix()
        {
            UrgentExpressMail.ResetRuntimeState();
            GoldenDeliveryMissions.ResetRuntimeState();
            RegisteredLetterMissions.ResetRuntimeState();
            AnonymousLetterMissions.ResetRuntimeState();
            SpecialMailHistory.ResetRuntimeState();
            LetterMissionDebug.Reset();
        }
    }

    [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.LoadGame))]
    internal static class SaveLoadManagerLoadGamePatch
    {
        /// <summary>
        /// Makes sure the letter and express mail templates exist before a game is loaded.
        /// </summary>
        private static void Prefix()
        {
            Letter.EnsureTemplate();
            PostalExpressMail.EnsureTemplate();
        }
    }
}
