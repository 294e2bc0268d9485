// Stand-in for CutilDotNet.Util.API, the host library's user32/gdi32/wininet imports. There is no
// user32 here: each member does its call's work on the window whose handle it gets, through
// Windows Forms. GetClassLong/SetClassLong (window class styles such as CS_DROPSHADOW) have no
// effect on this platform: the style is only kept so that it can be read back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CutilDotNet.Util
{
    public static class API
    {
        public const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOZORDER = 0x4, SWP_NOACTIVATE = 0x10,
            SWP_SHOWWINDOW = 0x40, SWP_HIDEWINDOW = 0x80;
        public const int GCL_STYLE = -26, CS_DROPSHADOW = 0x20000;
        private const int GWL_STYLE = -16, WS_HSCROLL = 0x100000, WS_VSCROLL = 0x200000;
        private const int WM_SETFONT = 0x30, LVM_SETICONSPACING = 0x1035;

        [Flags]
        public enum SWP : uint
        {
            NOSIZE = SWP_NOSIZE, NOMOVE = SWP_NOMOVE, NOZORDER = SWP_NOZORDER, NOACTIVATE = SWP_NOACTIVATE,
            SHOWWINDOW = SWP_SHOWWINDOW, HIDEWINDOW = SWP_HIDEWINDOW
        }

        public static class HWND
        {
            public static readonly IntPtr TOPMOST = new IntPtr(-1);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left, top, right, bottom;
            public int Width => right - left;
            public int Height => bottom - top;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ComboBoxInfo
        {
            public int cbSize;
            public RECT rcItem, rcButton;
            public int stateButton;
            public IntPtr hwndCombo, hwndEdit, hwndList;
        }

        public struct SYSTEMTIME
        {
            public DateTime Time;
            public long TicksOfDay => Time.TimeOfDay.Ticks;
        }

        private static readonly Dictionary<IntPtr, int> classStyles = new Dictionary<IntPtr, int>();
        private static readonly Dictionary<IntPtr, Region> regions = new Dictionary<IntPtr, Region>();

        private static Control Find(IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : Control.FromHandle(handle);
        }

        public static bool SetLayeredWindowAttributes(IntPtr hwnd, uint colorKey, byte alpha, uint flags)
        {
            if (!(Find(hwnd) is Form form))
                return false;
            if ((flags & 0x2) != 0) // LWA_ALPHA
                form.Opacity = alpha / 255.0;
            return true;
        }

        public static bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, int repaint)
        {
            Control control = Find(hwnd);
            if (control == null)
                return false;
            control.Bounds = new Rectangle(x, y, width, height);
            if (repaint != 0)
                control.Refresh();
            return true;
        }

        public static bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, SWP flags)
        {
            return SetWindowPos(hwnd, insertAfter, x, y, cx, cy, (uint)flags);
        }

        public static bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags)
        {
            Control control = Find(hwnd);
            if (control == null)
                return false;
            if ((flags & SWP_NOMOVE) == 0)
                control.Location = new Point(x, y);
            if ((flags & SWP_NOSIZE) == 0)
                control.Size = new Size(cx, cy);
            if ((flags & SWP_NOZORDER) == 0 && control is Form form && insertAfter == HWND.TOPMOST)
                form.TopMost = true;
            if ((flags & SWP_SHOWWINDOW) != 0)
                control.Visible = true;
            if ((flags & SWP_HIDEWINDOW) != 0)
                control.Visible = false;
            return true;
        }

        public static IntPtr GetParent(IntPtr hwnd)
        {
            Control parent = Find(hwnd)?.Parent;
            return parent != null ? parent.Handle : IntPtr.Zero;
        }

        /// <summary>Makes the window a child of newParent, or a top-level window again for a zero handle.</summary>
        public static IntPtr SetParent(IntPtr hwnd, IntPtr newParent)
        {
            Control control = Find(hwnd);
            if (control == null)
                return IntPtr.Zero;
            IntPtr old = GetParent(hwnd);
            Control parent = Find(newParent);
            if (parent == null)
            {
                control.Parent?.Controls.Remove(control);
                if (control is Form topForm)
                    topForm.TopLevel = true;
            }
            else
            {
                if (control is Form form)
                    form.TopLevel = false;
                parent.Controls.Add(control);
            }
            return old;
        }

        public static IntPtr SetFocus(IntPtr hwnd)
        {
            IntPtr old = IntPtr.Zero;
            Find(hwnd)?.Focus();
            return old;
        }

        public static int GetClassLong(IntPtr hwnd, int index)
        {
            lock (classStyles)
                return classStyles.TryGetValue(hwnd, out int value) ? value : 0;
        }

        public static int SetClassLong(IntPtr hwnd, int index, int value)
        {
            lock (classStyles)
            {
                int old = GetClassLong(hwnd, index);
                classStyles[hwnd] = value;
                return old;
            }
        }

        /// <summary>Window styles as Windows Forms has them: the scroll bars of a scrollable control.</summary>
        public static int GetWindowLong(IntPtr hwnd, int index)
        {
            if (index != GWL_STYLE || !(Find(hwnd) is ScrollableControl control))
                return 0;
            return (control.HorizontalScroll.Visible ? WS_HSCROLL : 0) | (control.VerticalScroll.Visible ? WS_VSCROLL : 0);
        }

        public static int SetWindowLong(IntPtr hwnd, int index, int value)
        {
            int old = GetWindowLong(hwnd, index);
            if (index == GWL_STYLE && Find(hwnd) is ScrollableControl control)
            {
                control.HorizontalScroll.Visible = (value & WS_HSCROLL) != 0;
                control.VerticalScroll.Visible = (value & WS_VSCROLL) != 0;
            }
            return old;
        }

        public static IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse)
        {
            using (GraphicsPath path = new GraphicsPath())
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                int w = Math.Max(1, widthEllipse), h = Math.Max(1, heightEllipse);
                path.AddArc(left, top, w, h, 180, 90);
                path.AddArc(right - w, top, w, h, 270, 90);
                path.AddArc(right - w, bottom - h, w, h, 0, 90);
                path.AddArc(left, bottom - h, w, h, 90, 90);
                path.CloseFigure();
                Region region = new Region(path);
                IntPtr handle = region.GetHrgn(graphics);
                lock (regions)
                    regions[handle] = region;
                return handle;
            }
        }

        public static bool DeleteObject(IntPtr handle)
        {
            lock (regions)
            {
                if (!regions.TryGetValue(handle, out Region region))
                    return false;
                regions.Remove(handle);
                region.Dispose();
                return true;
            }
        }

        public static void GetSystemTime(out SYSTEMTIME time)
        {
            time = new SYSTEMTIME { Time = DateTime.UtcNow };
        }

        /// <summary>mapType 2 (MAPVK_VK_TO_CHAR): the character of a virtual key, 0 for none.</summary>
        public static uint MapVirtualKey(uint code, uint mapType)
        {
            Keys key = (Keys)code;
            if (mapType != 2)
                return code;
            if (key >= Keys.A && key <= Keys.Z || key >= Keys.D0 && key <= Keys.D9 || key == Keys.Space)
                return code;
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return '0' + code - (uint)Keys.NumPad0;
            return 0;
        }

        public static bool GetComboBoxInfo(IntPtr hwnd, ref ComboBoxInfo info)
        {
            if (!(Find(hwnd) is ComboBox combo))
                return false;
            Control edit = typeof(ComboBox).GetField("textbox_ctrl", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(combo) as Control
                ?? combo.Controls.OfType<TextBox>().FirstOrDefault();
            info.hwndCombo = hwnd;
            info.hwndEdit = edit != null ? edit.Handle : IntPtr.Zero;
            return true;
        }

        public static bool GetWindowRect(IntPtr hwnd, out RECT rect)
        {
            rect = new RECT();
            Control control = Find(hwnd);
            if (control == null)
                return false;
            Rectangle bounds = control.Parent != null ? control.Parent.RectangleToScreen(control.Bounds) : control.Bounds;
            rect = new RECT { left = bounds.Left, top = bounds.Top, right = bounds.Right, bottom = bounds.Bottom };
            return true;
        }

        /// <summary>
        /// WM_SETFONT sets the control's font. A font handle cannot be read back into a font here, so
        /// the font is taken from the parent whose font has that handle (a combo box hands its edit
        /// box its own font). LVM_SETICONSPACING has no Windows Forms counterpart.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hwnd, int msg, int wParam, int lParam)
        {
            Control control = Find(hwnd);
            if (control != null && msg == WM_SETFONT)
            {
                for (Control owner = control.Parent; owner != null; owner = owner.Parent)
                {
                    if (owner.Font.ToHfont().ToInt32() == wParam)
                    {
                        control.Font = owner.Font;
                        break;
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>The grey text that an empty text box shows while it has no focus: a label in the box.</summary>
        public static bool SetCueBanner(IntPtr hwnd, string text)
        {
            if (!(Find(hwnd) is TextBox box))
                return false;
            Label cue = box.Controls.OfType<Label>().FirstOrDefault(label => label.Name == "CueBanner");
            if (cue == null)
            {
                cue = new Label { Name = "CueBanner", Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText, Cursor = Cursors.IBeam };
                cue.Click += (sender, e) => box.Focus();
                EventHandler update = (sender, e) =>
                {
                    cue.Font = box.Font;
                    cue.BackColor = box.BackColor;
                    cue.Visible = box.TextLength == 0 && !box.Focused;
                };
                box.TextChanged += update;
                box.GotFocus += update;
                box.LostFocus += update;
                box.Controls.Add(cue);
                update(box, EventArgs.Empty);
            }
            cue.Text = text;
            return true;
        }

        public static bool InternetGetConnectedState(out int flags, int reserved)
        {
            flags = 0;
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
