using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MapMaker.Tests
{
    /// <summary>
    /// Starts the editor through Program.Main on a UI thread of its own and drives its real
    /// controls: the pointer is moved on the X display and the button state is set the way a
    /// press leaves it, then the control raises the mouse event that its handlers are wired to.
    /// </summary>
    sealed class Editor : IDisposable
    {
        public const int Chip = 32;
        public frmMapMain Main { get; }
        public frmMapChips Chips => Main.frmMapChipsInstance;
        readonly Thread thread;

        public Editor(string sheet = null)
        {
            Properties.Settings.Default["strMapChipsPath"] = sheet ?? "images/mapchips.png";
            Program.sysSystem = null;
            thread = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            for (int i = 0; i < 300 && !(Program.sysSystem?.frmMapMainInstance is frmMapMain f && f.IsHandleCreated && f.Visible); i++)
                Thread.Sleep(50);
            Main = Program.sysSystem.frmMapMainInstance;
            // No window manager places the windows here: the chip window goes beside the map.
            Ui(() => { Main.Location = Point.Empty; Chips.Location = new Point(Main.Right, 0); });
            Settle(500);
        }

        public void Ui(Action a) => Main.Invoke(a);
        public T Ui<T>(Func<T> f) => (T)Main.Invoke(f);

        static readonly FieldInfo mouseState = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")
            .GetField("MouseState", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>Raises Mouse{kind} ("Down", "Move", "Up") on the control at a client point.</summary>
        public void Mouse(Control c, string kind, Point p, MouseButtons b = MouseButtons.Left)
        {
            // The X server answers a pointer move with crossing and motion events of its own;
            // they are let in first, so that none of them lands between a press and its release.
            if (Ui(() => { var at = c.PointToScreen(p); bool moved = Cursor.Position != at; Cursor.Position = at; return moved; }))
                Settle(50);
            Ui(() => Raise(c, kind, p, b));
        }

        /// <summary>Waits, then lets the window handle what has come in meanwhile.</summary>
        void Settle(int ms)
        {
            Thread.Sleep(ms);
            Ui(() => Application.DoEvents());
        }

        void Raise(Control c, string kind, Point p, MouseButtons b)
        {
            mouseState.SetValue(null, kind == "Up" ? MouseButtons.None : b);
            typeof(Control).GetMethod("OnMouse" + kind, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new MouseEventArgs(b, 1, p.X, p.Y, 0) });
            mouseState.SetValue(null, MouseButtons.None);
        }

        /// <summary>Point, press, move through the points, release: a drag from the first to the last.</summary>
        public void Drag(Control c, MouseButtons b, params Point[] ps)
        {
            Mouse(c, "Move", ps[0], MouseButtons.None);
            Mouse(c, "Down", ps[0], b);
            foreach (var p in ps) Mouse(c, "Move", p, b);
            Mouse(c, "Up", ps[ps.Length - 1], b);
        }

        public object Field(string name) => typeof(frmMapMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Main);

        /// <summary>Clicks a tool button on the tool bar: pointer over it, press, release.</summary>
        public void Tool(string button)
        {
            var item = (ToolStripItem)Field(button);
            var p = Ui(() => new Point(item.Bounds.X + item.Bounds.Width / 2, item.Bounds.Y + item.Bounds.Height / 2));
            foreach (var kind in new[] { "Move", "Down", "Up" }) Mouse(item.Owner, kind, p);
        }

        /// <summary>Clicks a check box or a button.</summary>
        public void Click(Control c) => Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }));

        /// <summary>Clicks an item of the map's context menu.</summary>
        public void Menu(string item) => Ui(() => ((ToolStripItem)Field(item)).PerformClick());

        /// <summary>The colour shown on the display at a client point of the control.</summary>
        public Color Screen(Control c, Point p)
        {
            Settle(1000);
            using (var bmp = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(Ui(() => c.PointToScreen(p)), Point.Empty, new Size(1, 1));
                var px = bmp.GetPixel(0, 0);
                return Color.FromArgb(px.R, px.G, px.B);
            }
        }

        /// <summary>Clicks a layer's line in the layer list, which checks or unchecks it.</summary>
        public void ToggleLayer(int i)
        {
            var r = Ui(() => Main.clbLayers.GetItemRectangle(i));
            var p = new Point(r.X + 5, r.Y + r.Height / 2);
            Mouse(Main.clbLayers, "Down", p);
            Mouse(Main.clbLayers, "Up", p);
        }

        /// <summary>A point of the map view (the panel), as a point of the map picture under it.</summary>
        public Point View(int x, int y) => Ui(() => Main.picMapMain.PointToClient(Main.pnlMapMain.PointToScreen(new Point(x, y))));

        /// <summary>Clicks the map's horizontal scroll bar right of its thumb.</summary>
        public void ScrollRight()
        {
            var bar = (Control)typeof(ScrollableControl).GetField("hscrollbar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main.pnlMapMain);
            var p = Ui(() => new Point(bar.Width * 4 / 5, bar.Height / 2));
            Mouse(bar, "Down", p);
            Thread.Sleep(300);
            Mouse(bar, "Up", p);
        }

        /// <summary>Turns the mouse wheel over the map view (a negative delta scrolls down).</summary>
        public void Wheel(int delta) => Ui(() => typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Main.pnlMapMain, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta) }));

        /// <summary>The colour of the map picture at a pixel.</summary>
        public Color Map(int x, int y) => Ui(() => { var c = ((Bitmap)Main.picMapMain.Image).GetPixel(x, y); return Color.FromArgb(c.R, c.G, c.B); });

        /// <summary>The centre of a cell in chip units.</summary>
        public static Point Cell(int x, int y) => new Point(x * Chip + Chip / 2, y * Chip + Chip / 2);

        public MyPictureBox Palette => Ui(() => ((MyTabPage)Chips.tbcTabs.SelectedTab).pnlChild.picChild);

        /// <summary>Clicks a tab's title on the chip window.</summary>
        public void SelectTab(int i)
        {
            var r = Ui(() => Chips.tbcTabs.GetTabRect(i));
            Mouse(Chips.tbcTabs, "Down", new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
            Mouse(Chips.tbcTabs, "Up", new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
        }

        /// <summary>Picks the chips from one cell to another on the selected sheet tab.</summary>
        public void Pick(int x1, int y1, int x2, int y2) => Drag(Palette, MouseButtons.Left, Cell(x1, y1), Cell(x2, y2));

        /// <summary>Selects the map's cells from one cell to another with the select tool.</summary>
        public void Select(int x1, int y1, int x2, int y2)
        {
            Tool("tsbSelect");
            Drag(Main.picMapMain, MouseButtons.Left, Cell(x1, y1), Cell(x2, y2));
        }

        public void Dispose()
        {
            Ui(() => Main.Close());
            thread.Join(10000);
        }

        /// <summary>A 640x480 sheet of 32-pixel chips, each of its own colour (see ChipColor).</summary>
        public static string MakeSheet()
        {
            string path = Path.Combine(Path.GetTempPath(), "mapmaker-sheet.png");
            using (var bmp = new Bitmap(640, 480))
            using (var g = Graphics.FromImage(bmp))
            {
                for (int x = 0; x < 20; x++)
                    for (int y = 0; y < 15; y++)
                        using (var br = new SolidBrush(ChipColor(x, y))) g.FillRectangle(br, x * Chip, y * Chip, Chip, Chip);
                bmp.Save(path);
            }
            return path;
        }

        public static Color ChipColor(int x, int y) => Color.FromArgb(x * 12, y * 16, 200 - x * 5 - y * 3);
    }
}
