/*
 * Drives the built scene's menus through button clicks and direct pointer calls, then checks which
 * panels are active, which colours buttons take from the colour style utility and how a theme
 * switch repaints them. Further tests cover the tray icon shown on minimize with its click actions
 * and menu items, and the localized names of the device types. Because xUnit creates a new
 * instance for every test, the constructor gives each test a freshly built scene. Tests that
 * switch the static theme to Light set Dark again before they return. Expected colours are read
 * back through Style, so they follow whichever theme is current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Windows;
using Xunit;
using NotifyIcon = System.Windows.NotifyIcon;
using Object = UnityEngine.Object;

namespace Tests
{
    public class NavigationTests : EngineFixture
    {
        public NavigationTests()
        {
            // One frame is run after building, so the scene has been stepped once before any test
            // looks at it.
            Scene.Build();
            RunFrames(1);
        }

        private static GameObject Find(string name)
        {
            // FindObjectsOfType yields active objects only, but searching their children with
            // includeInactive true also finds hidden panels. First throws when no object has the
            // name, which fails the test, and with duplicate names the first one found wins.
            return Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;
        }

        private static Color Style(ColorStyleNames style)
        {
            // Tests compare against the current theme's colour for a style rather than fixed
            // values, so the assertions hold under either theme.
            return ColorStyleUtil.Instance.GetColorFromStyle(style);
        }

        /// <summary>The background and label colours of a menu button.</summary>
        private static (Color, Color) Colors(string button)
        {
            GameObject buttonObject = Find(button);
            // The background is the Image on the button itself and the label is the first TMP_Text
            // below it.
            return (buttonObject.GetComponent<Image>().color, buttonObject.GetComponentInChildren<TMP_Text>().color);
        }

        [Fact]
        public void PanelButtonShowsItsPanelAndContentPanelAndHidesTheOthers()
        {
            // Records every panel change notification, so the test can check that exactly one was
            // sent.
            var heard = new List<PanelTypes>();
            SceneHandlerHelper.AddPanelChangedAction(heard.Add);
            // Invoking onClick runs the button's listeners directly, without any pointer events.
            Find("PEDALMAPSButton").GetComponent<Button>().onClick.Invoke();

            Assert.True(Find("PEDALMAPS").activeSelf);
            Assert.True(Find("DEVICEPEDALPanel").activeSelf);
            // Another page of the same menu and another top-level panel must both be hidden.
            Assert.False(Find("PEDALCALIBRATION").activeSelf);
            Assert.False(Find("SETTINGSGENERAL").activeSelf);
            Assert.False(Find("SETTINGSPanel").activeSelf);
            // Assert.Single fails if the click raised no notification or more than one.
            Assert.Equal(PanelTypes.PEDALMAPS, Assert.Single(heard));
            Assert.Equal(PanelTypes.PEDALMAPS, SceneHandlerHelper.currentPanel);
        }

        [Fact]
        public void SubMenusStartAtTheirStartIndexAndToggleOneButton()
        {
            // The start index is set before the page opens, so the LED menu opens on its Default
            // page.
            ContentPanelHandler.Instance.SetStartIndex(ContentPanelType.LEDCONFIG, (int)MenuPanel.Default);
            Assert.False(Find("LEDCONFIGDENSITYButton").activeSelf);
            // Opened, the LED page tells its sub-mediators: with no LED device it names its default page, whose idle effect shows.
            Find("LEDCONFIG").GetComponent<Button>().onClick.Invoke();
            Assert.True(Find("LEDCONFIGDEFAULT").activeSelf && Find("LEDCONFIGDEFAULTButton").activeSelf);
            // The accent background marks the submenu button that is selected.
            Assert.Equal(Style(ColorStyleNames.ACCENT), Colors("LEDCONFIGDEFAULTButton").Item1);
            // The mediator state is read only after a frame has run.
            RunFrames(1);
            Assert.Equal(LedMediatorState.Idle, LedMediatorMaster.Instance.mediatorStateCurrent);

            Find("SETTINGSINFOButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(Find("SETTINGSINFO").activeSelf);
            Assert.False(Find("LEDCONFIGPanel").activeSelf);
            Assert.Equal(Style(ColorStyleNames.ACCENT), Colors("SETTINGSINFOButton").Item1);
            // An unselected sibling button keeps the secondary background.
            Assert.Equal(Style(ColorStyleNames.SECONDARYBACKGROUND), Colors("SETTINGSGENERALButton").Item1);

            // The side button chosen shows itself selected, also once the pointer leaves it, until another is chosen.
            Find("LEDCONFIG").GetComponent<Button>().onClick.Invoke();
            // The pointer leaving is simulated with null event data; a selected button must not
            // fall back to its plain colour.
            Find("LEDCONFIG").GetComponent<LeftPanelButton>().OnPointerExit(null);
            Assert.Equal(Style(ColorStyleNames.ACCENT), Colors("LEDCONFIG").Item1);
            Find("SETTINGS").GetComponent<Button>().onClick.Invoke();
            Assert.Equal((Style(ColorStyleNames.SECONDARYBACKGROUND), Style(ColorStyleNames.ACCENT)), (Colors("LEDCONFIG").Item1, Colors("SETTINGS").Item1));
        }

        [Fact]
        public void SideMenuButtonPaintsItsFiveStatesAndFollowsTheTheme()
        {
            LeftPanelButton button = Find("SETTINGS").GetComponent<LeftPanelButton>();
            // Walks one side button through its states: plain, hovered, selected, selected and
            // hovered, and deactivated.
            Assert.Equal((Style(ColorStyleNames.SECONDARYBACKGROUND), Style(ColorStyleNames.TEXT)), Colors("SETTINGS"));
            button.OnPointerEnter(null);
            Assert.Equal((Style(ColorStyleNames.HOVER), Style(ColorStyleNames.TEXT)), Colors("SETTINGS"));
            button.ButtonSetToggleState(true);
            Assert.Equal((Style(ColorStyleNames.ACCENT), Style(ColorStyleNames.TEXT)), Colors("SETTINGS"));
            button.OnPointerEnter(null);
            // Hovering a selected button keeps the accent background and turns the label to the
            // primary background colour.
            Assert.Equal((Style(ColorStyleNames.ACCENT), Style(ColorStyleNames.PRIMARYBACKGROUND)), Colors("SETTINGS"));
            button.ButtonDeactivate();
            Assert.Equal((Style(ColorStyleNames.SECONDARYBACKGROUND), Style(ColorStyleNames.DEACTIVATED)), Colors("SETTINGS"));
            // Deactivating also makes the underlying Button non-interactable.
            Assert.False(button.button.interactable);

            Color darkBackground = Style(ColorStyleNames.SECONDARYBACKGROUND);
            ColorStyleUtil.SetTheme(ColorStyleThemeType.Light);
            Assert.NotEqual(darkBackground, Style(ColorStyleNames.SECONDARYBACKGROUND));
            // A theme switch repaints even a deactivated button, in the new theme's colours.
            Assert.Equal((Style(ColorStyleNames.SECONDARYBACKGROUND), Style(ColorStyleNames.DEACTIVATED)), Colors("SETTINGS"));
            button.ButtonActivate();
            Assert.True(button.button.interactable);
            // Activating restores interactability and the plain background.
            Assert.Equal(Style(ColorStyleNames.SECONDARYBACKGROUND), Colors("SETTINGS").Item1);
            ColorStyleUtil.SetTheme(ColorStyleThemeType.Dark);

            // The settings menu button hovers once the event system reaches it.
            PanelMenuButtonHandler menuButton = Find("SettingsMenuButton").GetComponent<PanelMenuButtonHandler>();
            ((IPointerEnterHandler)menuButton).OnPointerEnter(null);
            // The hover line takes the hover colour when the pointer enters the settings menu
            // button.
            Assert.Equal(Style(ColorStyleNames.HOVER), menuButton.lineHover.color);
        }

        [Fact]
        public void ThemeDropdownRecoloursTheUiAndTellsTheListeners()
        {
            int themeChanges = 0;
            EventHandler listener = (sender, e) => themeChanges++;
            // Counts the raisings of the static theme event; the listener is removed again before
            // the asserts.
            ColorStyleUtil.ThemeChangedEvent += listener;
            TMP_Dropdown dropdown = Find("ThemeChangeTest").GetComponent<TMP_Dropdown>();
            // Option order matters: index 1 is Light.
            Assert.Equal(new[] { "Dark", "Light" }, dropdown.options.Select(o => o.text));
            Color darkBackground = Colors("LEDCONFIG").Item1;

            dropdown.value = 1;
            // Only the dropdown's selection is set; the theme is applied by the set button's
            // click.
            Find("SetThemeButton").GetComponent<Button>().onClick.Invoke();
            ColorStyleUtil.ThemeChangedEvent -= listener;
            // One click must raise the theme event exactly once.
            Assert.Equal(1, themeChanges);
            Assert.NotEqual(darkBackground, Colors("LEDCONFIG").Item1);
            Assert.Equal(Style(ColorStyleNames.SECONDARYBACKGROUND), Colors("LEDCONFIG").Item1);
            ColorStyleUtil.SetTheme(ColorStyleThemeType.Dark);
        }

        [Fact]
        public void TrayIconShowsOnMinimizeAndItsItemsAct()
        {
            // A unique temp path records each target that the opener command receives.
            string opened = Path.Combine(Path.GetTempPath(), "racehub-opened-" + Guid.NewGuid().ToString("N"));
            string bin = Directory.CreateDirectory(opened + "-bin").FullName;
            // The script named xdg-open appends its first argument as a line to the recording
            // file.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> {opened}\n");
            System.Diagnostics.Process.Start("chmod", $"+x {bin}/xdg-open").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The new directory goes first on PATH, so this script is found before any other
            // xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);

            RaceHubWindowHandler.MinimizeWindow();
            // Last takes the most recently created tray icon.
            NotifyIcon icon = NotifyIcon.Tray.Last();
            Assert.True(icon.Visible);
            Assert.Equal("RaceHub", icon.Text);
            Assert.NotNull(icon.Icon);
            // Minimizing hides the window while the tray icon becomes visible.
            Assert.False(User32.IsWindowVisible(User32.GetActiveWindow()));
            // An action registered for the right click runs on the right click alone.
            int rightClicks = 0;
            NotifyIconWrapper.AddNotifyRightClickEventAction(() => rightClicks++);
            // A left click restores the window to the top and hides the icon, without running the
            // right-click action.
            icon.PerformClick();
            Assert.True(RaceHubWindowHandler.CheckIfTopWindow());
            Assert.False(icon.Visible);
            Assert.Equal(0, rightClicks);
            icon.PerformRightClick();
            Assert.Equal(1, rightClicks);

            // Menu items are keyed by their text; duplicate texts would make ToDictionary throw.
            Dictionary<string, System.Windows.ContextMenuStrip.MenuItem> items = icon.ContextMenuStrip.Items.ToDictionary(i => i.Text);
            // The window is first placed at the origin with a known 1600 by 900 size, so the
            // position after centering can be checked.
            User32.SetWindowPos(User32.GetActiveWindow(), IntPtr.Zero, 0, 0, 1600, 900, 0);
            items["Center RaceHub (Ctrl+Alt+R)"].PerformClick();
            User32.GetWindowRect(User32.GetActiveWindow(), out User32.RECT rect);
            Assert.Equal((480, 270), (rect.Left, rect.Top));

            RaceHubWindowHandler.MinimizeWindow();
            // From the minimized state, the Settings item restores the window and opens the
            // general settings page.
            items["Settings"].PerformClick();
            Assert.True(Find("SETTINGSGENERAL").activeSelf);
            Assert.True(RaceHubWindowHandler.CheckIfTopWindow());

            items["Support"].PerformClick();
            items["Store"].PerformClick();
            // Polls up to 50 times with 100 ms pauses, about 5 seconds in all, until both opener
            // calls have written their lines.
            for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); i++)
            {
                Thread.Sleep(100);
            }
            // PATH is restored before the assertion, so a failing check still leaves it as it was.
            Environment.SetEnvironmentVariable("PATH", path);
            // OrderByDescending on the bool puts the line containing "support" first, so the check
            // does not depend on which launch finished first.
            Assert.Equal(new[] { "https://support.racehub.example", "https://store.racehub.example" }, File.ReadAllLines(opened).OrderByDescending(l => l.Contains("support")));

            items["Exit RaceHub"].PerformClick();
            // Frames are run until the player loop reports that it has quit.
            RunFramesUntil(() => PlayerLoop.HasQuit, 10, 0.02f);
        }

        [Fact]
        public void DeviceTypesHaveLocalizedNames()
        {
            // Enum.GetValues returns the members in order of their underlying values, so adding or
            // reordering SimDeviceType members changes the expected list.
            Assert.Equal(new[] { "No device", "Pedals", "Steering wheel", "Wheelbase", "Display", "Unknown device" },
                ((SimDeviceType[])Enum.GetValues(typeof(SimDeviceType))).Select(LocalizationStringManager.GetSimDeviceTypeLocalizedString));
        }
    }
}
