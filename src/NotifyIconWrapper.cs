/*
 * Static wrapper around one NotifyIcon. SetNotifyIconIcon creates the icon on first use, so it has
 * to run before the other setters, the Add…Action methods and EnableContextMenuStrip, which all
 * use the field directly. Left click, right click and the menu's exit item each run a list of
 * registered actions through ActionUtil.RunActionList, and an action already in a list is not
 * added again. EnableContextMenuStrip fills the icon's existing menu with show, center, settings,
 * support, store and exit items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using ServicesAndManagers;
using Services.LaunchURLUtil;
using UnityEngine;
using Application = UnityEngine.Application;

public static class NotifyIconWrapper
{
    /// <summary>
    /// Makes sure the Click and RightClick handlers are attached only once, together, whichever Add
    /// method runs first.
    /// </summary>
    private static bool clickActionsAdded = false;
    private static System.Windows.NotifyIcon notifyIcon;
    private static List<System.Action> clickActions = new List<System.Action>();
    private static List<System.Action> clickActionsRight = new List<System.Action>();
    private static List<System.Action> contextMenuExitActions = new List<System.Action>();
    /// <summary>
    /// Only stored here, for other code to read back through GetWindowPointer.
    /// </summary>
    private static IntPtr windowPointer;
    private static string contextMenuExitString;

    public static void SetNotifyIconIcon(string iconPath)
    {
        if (notifyIcon == null)
        {
            // Later calls reuse the same icon and only replace its image.
            notifyIcon = System.Windows.NotifyIcon.Create();
        }
        
        notifyIcon.Icon = new Icon(iconPath);
    }
    
    public static void AddNotifyClickEventAction(System.Action action)
    {
        if (!clickActionsAdded)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }
        
        // Duplicates are found by delegate equality.
        if (!clickActions.Contains(action))
        {
            clickActions.Add(action);
        }
    }
    
    public static void AddNotifyRightClickEventAction(System.Action action)
    {
        if (!clickActionsAdded)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }
        
        if (!clickActionsRight.Contains(action))
        {
            clickActionsRight.Add(action);
        }
    }

    private static void RunClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActions);
    }
    
    private static void RunRightClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActionsRight);
    }
    
    public static void AddContextMenuExitAction(System.Action action)
    {
        if (!contextMenuExitActions.Contains(action))
        {
            contextMenuExitActions.Add(action);
        }
    }

    public static void SetNotifyIconTooltip(string tooltip)
    {
        notifyIcon.Text = tooltip;
    }

    public static void SetNotifyIconVisible(bool visible)
    {
        notifyIcon.Visible = visible;
    }

    public static void SetWindowPointer(IntPtr ptr)
    {
        windowPointer = ptr;
    }
    
    public static IntPtr GetWindowPointer()
    {
        return windowPointer;
    }

    public static void SetContextMenuExitString(string text)
    {
        contextMenuExitString = text;
    }

    public static void EnableContextMenuStrip()
    {
        // Items are added to the strip the icon already exposes, so each call adds another full
        // set.
        var contextMenu = notifyIcon.ContextMenuStrip;

        var showButton = new System.Windows.ContextMenuStrip.MenuItem();
        showButton.Text = "Show RaceHub";
        showButton.Visible = true;
        // Show runs the same action list as a left click on the icon.
        showButton.Click += RunClickActions;
        contextMenu.Items.Add(showButton);
            
        
        var centerButton = new System.Windows.ContextMenuStrip.MenuItem();
        centerButton.Text = "Center RaceHub (Ctrl+Alt+R)";
        centerButton.Visible = true;
        centerButton.Click += ((obj, e) => {RaceHubWindowHandler.ResetWindow(); });
        contextMenu.Items.Add(centerButton);
            
            
        var settingsButton = new System.Windows.ContextMenuStrip.MenuItem();
        settingsButton.Text = "Settings";
        settingsButton.Visible = true;
        settingsButton.Click += ((obj, e) =>
        {
            ContentPanelHandler.Instance.PanelActivateWithEnum(ContentPanelType.SETTINGS);
            // The settings panel is opened before the click actions run.
            RunClickActions(obj, e);
        });
        contextMenu.Items.Add(settingsButton);
            
        var supportButton = new System.Windows.ContextMenuStrip.MenuItem();
        supportButton.Text = "Support";
        supportButton.Visible = true;
        supportButton.Click += ((obj, e) => {LaunchURLUtil.LaunchURL(LaunchURLUtil.websiteSupport);});
        contextMenu.Items.Add(supportButton);
            
        var storeButton = new System.Windows.ContextMenuStrip.MenuItem();
        storeButton.Text = "Store";
        storeButton.Visible = true;
        storeButton.Click += ((obj, e) => {LaunchURLUtil.LaunchURL(LaunchURLUtil.websiteStore);});
        contextMenu.Items.Add(storeButton);
            
        var exitButton = new System.Windows.ContextMenuStrip.MenuItem();
        exitButton.Text = "Exit RaceHub";
        exitButton.Visible = true;
        // Exit runs only the exit action list.
        exitButton.Click += RunExitActions;
        contextMenu.Items.Add(exitButton);
    }

    public static void DisposeNotifyIcon()
    {
        // Does nothing if no icon was ever created.
        if (notifyIcon == null)
        {
            return;
        }
        
        notifyIcon.Dispose();
    }

    private static void RunExitActions(object sender, EventArgs args)
    {
        ActionUtil.RunActionList(contextMenuExitActions);
    }
}
