// Stand-in for the tray icon library (System.Windows.NotifyIcon): one icon in the system tray with
// its image, tooltip, visibility, clicks and context menu. Nothing is drawn; the user's clicks are
// the Perform* calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows
{
    public sealed class NotifyIcon : IDisposable
    {
        private NotifyIcon()
        {
        }

        /// <summary>The icons in the system tray, oldest first.</summary>
        public static List<NotifyIcon> Tray { get; } = new List<NotifyIcon>();

        public static NotifyIcon Create()
        {
            var icon = new NotifyIcon();
            Tray.Add(icon);
            return icon;
        }

        public Icon Icon { get; set; }
        public string Text { get; set; } = "";
        public bool Visible { get; set; }
        public ContextMenuStrip ContextMenuStrip { get; } = new ContextMenuStrip();

        public event EventHandler Click;
        public event EventHandler RightClick;

        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        public void PerformRightClick()
        {
            RightClick?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Visible = false;
            Tray.Remove(this);
        }
    }

    public sealed class ContextMenuStrip
    {
        public sealed class MenuItem
        {
            public string Text { get; set; } = "";
            public bool Visible { get; set; }

            public event EventHandler Click;

            public void PerformClick()
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<MenuItem> Items { get; } = new List<MenuItem>();
    }
}
