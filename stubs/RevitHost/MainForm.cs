// Stand-in for the Revit program: its main window (ribbon, empty view area, status bar).

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;

namespace RevitHost
{
    /// <summary>
    /// The host's main window: the ribbon the add-ins built (tabs, panels with their titles,
    /// separators, large buttons with the image over the text, stacks of small buttons), an
    /// empty view area and a status bar naming the open document. Pressing a button runs its
    /// command through the Host; closing the window shuts the Host down (OnShutdown, save).
    /// </summary>
    public class MainForm : Form
    {
        private const int ContentTop = 3;
        private const int LargeButtonHeight = 88;
        private const int SmallButtonHeight = 26;
        private const int TitleHeight = 19;
        private const int PanelHeight = ContentTop + LargeButtonHeight + 3 + TitleHeight;
        private const int LargeTextWidth = 76;

        private static readonly Color sRibbonBack = Color.FromArgb(245, 246, 247);
        private static readonly Color sTitleBack = Color.FromArgb(222, 225, 230);
        private static readonly Color sLineColor = Color.FromArgb(185, 190, 198);
        private static readonly Color sHotBack = Color.FromArgb(203, 228, 253);

        private readonly Host mHost;
        private readonly string mSaveToPath;
        private readonly Queue<string> mPresses;
        private readonly ToolTip mToolTip = new ToolTip();
        private readonly Dictionary<PushButton, Button> mButtons = new Dictionary<PushButton, Button>();
        private readonly Dictionary<RibbonPanel, Control> mPanels = new Dictionary<RibbonPanel, Control>();
        private readonly List<TabPage> mPages = new List<TabPage>();
        private TabControl mRibbon;
        private Label mViewLabel;
        private ToolStripStatusLabel mStatusLabel;

        /// <summary>
        /// A window over a started host. <paramref name="saveToPath"/> (or null) is where the
        /// model is saved on close; <paramref name="presses"/> (or null) are buttons (text or
        /// name) pressed in order once the window is shown, after which the window closes.
        /// </summary>
        public MainForm(Host host, string saveToPath, IEnumerable<string> presses)
        {
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }
            mHost = host;
            mSaveToPath = saveToPath;
            mPresses = new Queue<string>(presses ?? new string[0]);
            // Tooltips also while another window (a command's dialog) has the focus.
            mToolTip.ShowAlways = true;
            InitializeComponent();
            BuildRibbon();
            UpdateStatus();
            mHost.AvailabilityChanged += Host_AvailabilityChanged;
        }

        /// <summary>False when pressing scripted buttons or saving on close went wrong.</summary>
        public bool Succeeded { get; private set; } = true;

        #region Window

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "Autodesk Revit 2019";
            ClientSize = new Size(1200, 700);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font(FontFamily.GenericSansSerif, 8.25f);

            mViewLabel = new Label();
            mViewLabel.Dock = DockStyle.Fill;
            mViewLabel.BackColor = Color.White;
            mViewLabel.ForeColor = Color.Gray;
            mViewLabel.TextAlign = ContentAlignment.MiddleCenter;

            mRibbon = new TabControl();
            mRibbon.Dock = DockStyle.Top;
            mRibbon.Height = PanelHeight + 32;

            var status = new StatusStrip();
            mStatusLabel = new ToolStripStatusLabel();
            mStatusLabel.Spring = true;
            mStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            status.Items.Add(mStatusLabel);

            // Docking runs from the last control added: status bar and ribbon first, the view
            // area takes what is left.
            Controls.Add(mViewLabel);
            Controls.Add(mRibbon);
            Controls.Add(status);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>Starts the scripted presses, if any, once the window is on screen.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (mPresses.Count > 0)
            {
                BeginInvoke(new MethodInvoker(PressNext));
            }
        }

        /// <summary>Shuts the host down (OnShutdown, then save) when the window closes.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || mHost.IsShutDown)
            {
                return;
            }
            try
            {
                mHost.Shutdown(mSaveToPath);
            }
            catch (Exception ex)
            {
                Succeeded = false;
                mHost.Report("The model could not be saved.\n" + ex.Message, ex.ToString());
            }
        }

        /// <summary>Stops listening to the host and the ribbon.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            mHost.AvailabilityChanged -= Host_AvailabilityChanged;
            foreach (PushButton item in mButtons.Keys)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            foreach (RibbonPanel panel in mPanels.Keys)
            {
                panel.PropertyChanged -= Panel_PropertyChanged;
            }
            base.OnFormClosed(e);
        }

        private void PressNext()
        {
            if (mPresses.Count == 0)
            {
                Close();
                return;
            }
            string name = mPresses.Dequeue();
            HostButton button = mHost.FindButton(name);
            if (button == null)
            {
                // A script error, not the add-in's: told on the console, no message box.
                Succeeded = false;
                Console.Error.WriteLine("RevitHost: --press: no ribbon button is named or shows \"" + name + "\".");
            }
            else if (!button.IsEnabled)
            {
                Succeeded = false;
                Console.Error.WriteLine("RevitHost: --press: the button \"" + button.Text + "\" is disabled.");
            }
            else
            {
                if (!RunCommand(button))
                {
                    Succeeded = false;
                }
            }
            // Let the window repaint between two commands.
            BeginInvoke(new MethodInvoker(PressNext));
        }

        private bool RunCommand(HostButton button)
        {
            CommandOutcome outcome = mHost.Press(button);
            UpdateStatus();
            return outcome.Result != Result.Failed;
        }

        private void UpdateStatus()
        {
            UIDocument active = mHost.UIApplication != null ? mHost.UIApplication.ActiveUIDocument : null;
            if (active == null)
            {
                Text = "Autodesk Revit 2019";
                mStatusLabel.Text = "Aucun document ouvert";
                mViewLabel.Text = "";
                return;
            }
            string file = Path.GetFileName(active.Document.PathName);
            string title = Path.GetFileNameWithoutExtension(active.Document.PathName);
            View view = active.ActiveView;
            string viewName = view != null ? view.Name : "";
            Text = "Autodesk Revit 2019 - [" + title + (viewName.Length > 0 ? " - " + viewName : "") + "]";
            mStatusLabel.Text = "Document : " + file + (viewName.Length > 0 ? "   |   Vue : " + viewName : "") + "   |   " + active.Document.PathName;
            mViewLabel.Text = title + (viewName.Length > 0 ? "\n" + viewName : "");
        }

        #endregion

        #region Ribbon

        private void BuildRibbon()
        {
            mRibbon.SuspendLayout();
            foreach (string tabName in mHost.UIControlledApplication.GetRibbonTabNames())
            {
                var page = new TabPage(tabName);
                page.BackColor = sRibbonBack;
                page.Padding = new Padding(0);
                foreach (RibbonPanel panel in mHost.UIControlledApplication.GetRibbonPanels(tabName))
                {
                    page.Controls.Add(CreatePanel(panel));
                    panel.PropertyChanged += Panel_PropertyChanged;
                }
                mRibbon.TabPages.Add(page);
                mPages.Add(page);
            }
            mRibbon.ResumeLayout();
            foreach (TabPage page in mPages)
            {
                LayoutPage(page);
            }
        }

        private Control CreatePanel(RibbonPanel panel)
        {
            var view = new Panel();
            view.BackColor = sRibbonBack;
            view.Height = PanelHeight;
            view.Tag = panel;
            view.Paint += PanelView_Paint;
            mPanels.Add(panel, view);

            var title = new Label();
            title.Name = "title";
            title.BackColor = sTitleBack;
            title.ForeColor = Color.FromArgb(60, 60, 60);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.UseMnemonic = false;
            view.Controls.Add(title);

            foreach (RibbonSlot slot in panel.GetSlots())
            {
                if (slot.Kind == RibbonSlotKind.Separator)
                {
                    var separator = new Panel();
                    separator.BackColor = sLineColor;
                    separator.Tag = slot;
                    view.Controls.Add(separator);
                    continue;
                }
                foreach (RibbonItem item in slot.Items)
                {
                    var push = item as PushButton;
                    if (push == null)
                    {
                        continue;
                    }
                    HostButton hostButton = FindHostButton(push);
                    Button button = CreateButton(hostButton);
                    view.Controls.Add(button);
                    mButtons.Add(push, button);
                    push.PropertyChanged += Item_PropertyChanged;
                }
            }
            LayoutPanel(view);
            return view;
        }

        private HostButton FindHostButton(PushButton item)
        {
            foreach (HostButton button in mHost.Buttons)
            {
                if (ReferenceEquals(button.Item, item))
                {
                    return button;
                }
            }
            throw new InvalidOperationException("The button \"" + item.Name + "\" is unknown to the host.");
        }

        private Button CreateButton(HostButton hostButton)
        {
            var button = new RibbonButtonControl();
            button.Tag = hostButton;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseOverBackColor = sHotBack;
            button.FlatAppearance.MouseDownBackColor = Color.FromArgb(160, 200, 245);
            button.BackColor = sRibbonBack;
            button.UseMnemonic = false;
            button.Padding = new Padding(0);
            if (hostButton.Stacked)
            {
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.TextAlign = ContentAlignment.MiddleLeft;
            }
            else
            {
                button.TextImageRelation = TextImageRelation.ImageAboveText;
                button.ImageAlign = ContentAlignment.TopCenter;
                button.TextAlign = ContentAlignment.TopCenter;
            }
            button.Click += Button_Click;
            UpdateButton(button);
            return button;
        }

        private void UpdateButton(Button button)
        {
            var hostButton = (HostButton)button.Tag;
            PushButton item = hostButton.Item;
            string text = item.ItemText ?? "";
            Bitmap source = hostButton.Stacked
                ? (item.Image != null ? item.Image.Bitmap : null)
                : (item.LargeImage != null ? item.LargeImage.Bitmap : null);
            int side = hostButton.Stacked ? 16 : 32;
            Image old = button.Image;
            button.Image = source != null ? MakeIcon(source, side, hostButton.IsEnabled) : null;
            if (old != null)
            {
                old.Dispose();
            }
            button.Enabled = hostButton.IsEnabled;
            button.Visible = item.Visible;
            mToolTip.SetToolTip(button, string.IsNullOrEmpty(item.ToolTip) ? text : text + "\n" + item.ToolTip);

            if (hostButton.Stacked)
            {
                button.Text = text;
                int width = TextRenderer.MeasureText(text, button.Font).Width;
                button.Size = new Size(4 + 16 + 6 + width + 8, SmallButtonHeight);
            }
            else
            {
                string[] lines = SplitLargeText(text, button.Font);
                button.Text = string.Join("\n", lines);
                int width = 0;
                foreach (string line in lines)
                {
                    width = Math.Max(width, TextRenderer.MeasureText(line, button.Font).Width);
                }
                button.Size = new Size(Math.Max(52, width + 14), LargeButtonHeight);
            }
        }

        // A large button's text goes on one line, or on two split at the space giving the
        // narrowest button, as on Revit's ribbon.
        private static string[] SplitLargeText(string text, Font font)
        {
            if (TextRenderer.MeasureText(text, font).Width <= LargeTextWidth || text.IndexOf(' ') < 0)
            {
                return new[] { text };
            }
            string[] best = null;
            int bestWidth = int.MaxValue;
            for (int i = text.IndexOf(' '); i >= 0; i = text.IndexOf(' ', i + 1))
            {
                string first = text.Substring(0, i).TrimEnd();
                string second = text.Substring(i + 1).TrimStart();
                int width = Math.Max(TextRenderer.MeasureText(first, font).Width, TextRenderer.MeasureText(second, font).Width);
                if (width < bestWidth)
                {
                    bestWidth = width;
                    best = new[] { first, second };
                }
            }
            return best;
        }

        private static Bitmap MakeIcon(Bitmap source, int side, bool enabled)
        {
            var icon = new Bitmap(side, side);
            using (Graphics g = Graphics.FromImage(icon))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, new Rectangle(0, 0, side, side));
            }
            if (!enabled)
            {
                // Greyed out and faded, as a disabled ribbon button.
                for (int y = 0; y < side; y++)
                {
                    for (int x = 0; x < side; x++)
                    {
                        Color c = icon.GetPixel(x, y);
                        int grey = (int)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11);
                        grey = 128 + grey / 2;
                        icon.SetPixel(x, y, Color.FromArgb(c.A / 2, grey, grey, grey));
                    }
                }
            }
            return icon;
        }

        private void LayoutPanel(Control view)
        {
            var panel = (RibbonPanel)view.Tag;
            view.SuspendLayout();
            int x = 4;
            foreach (RibbonSlot slot in panel.GetSlots())
            {
                if (slot.Kind == RibbonSlotKind.Separator)
                {
                    foreach (Control child in view.Controls)
                    {
                        if (ReferenceEquals(child.Tag, slot))
                        {
                            child.Bounds = new Rectangle(x + 3, ContentTop + 4, 1, LargeButtonHeight - 8);
                        }
                    }
                    x += 8;
                    continue;
                }
                var buttons = new List<Button>();
                foreach (RibbonItem item in slot.Items)
                {
                    Button button;
                    var push = item as PushButton;
                    if (push != null && mButtons.TryGetValue(push, out button) && push.Visible)
                    {
                        buttons.Add(button);
                    }
                }
                if (buttons.Count == 0)
                {
                    continue;
                }
                if (slot.Kind == RibbonSlotKind.Item)
                {
                    buttons[0].Location = new Point(x, ContentTop);
                    x += buttons[0].Width + 2;
                    continue;
                }
                // A stack: rows of small buttons, centred in the panel's height, left aligned.
                int width = 0;
                foreach (Button button in buttons)
                {
                    width = Math.Max(width, button.Width);
                }
                int y = ContentTop + (LargeButtonHeight - buttons.Count * SmallButtonHeight - (buttons.Count - 1) * 2) / 2;
                foreach (Button button in buttons)
                {
                    button.Width = width;
                    button.Location = new Point(x, y);
                    y += SmallButtonHeight + 2;
                }
                x += width + 2;
            }

            Control title = view.Controls["title"];
            title.Text = panel.Title;
            int titleWidth = TextRenderer.MeasureText(panel.Title ?? "", title.Font).Width + 16;
            view.Width = Math.Max(x + 3, titleWidth);
            title.Bounds = new Rectangle(0, PanelHeight - TitleHeight, view.Width - 1, TitleHeight);
            view.Visible = panel.Visible;
            view.Enabled = panel.Enabled;
            view.ResumeLayout();
            view.Invalidate();
        }

        private static void LayoutPage(TabPage page)
        {
            int x = 0;
            foreach (Control view in page.Controls)
            {
                view.Location = new Point(x, 0);
                if (view.Visible)
                {
                    x += view.Width + 1;
                }
            }
        }

        private void PanelView_Paint(object sender, PaintEventArgs e)
        {
            var view = (Control)sender;
            using (var pen = new Pen(sLineColor))
            {
                e.Graphics.DrawLine(pen, view.Width - 1, 0, view.Width - 1, view.Height);
            }
        }

        private void RelayoutPanel(RibbonPanel panel)
        {
            Control view;
            if (mPanels.TryGetValue(panel, out view))
            {
                LayoutPanel(view);
                LayoutPage((TabPage)view.Parent);
            }
        }

        #endregion

        #region Events

        private void Button_Click(object sender, EventArgs e)
        {
            var button = (RibbonButtonControl)sender;
            var hostButton = (HostButton)button.Tag;
            if (hostButton.IsEnabled)
            {
                RunCommand(hostButton);
            }
            button.ResetHover();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PropertyChangedEventHandler(Item_PropertyChanged), sender, e);
                return;
            }
            var item = (PushButton)sender;
            Button button;
            if (mButtons.TryGetValue(item, out button))
            {
                UpdateButton(button);
                RelayoutPanel(item.Panel);
                // Show the change at once, even while the command is still running.
                button.Parent.Update();
            }
        }

        private void Panel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PropertyChangedEventHandler(Panel_PropertyChanged), sender, e);
                return;
            }
            var panel = (RibbonPanel)sender;
            foreach (KeyValuePair<PushButton, Button> pair in mButtons)
            {
                if (ReferenceEquals(pair.Key.Panel, panel))
                {
                    UpdateButton(pair.Value);
                }
            }
            RelayoutPanel(panel);
        }

        private void Host_AvailabilityChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(Host_AvailabilityChanged), sender, e);
                return;
            }
            foreach (Button button in mButtons.Values)
            {
                UpdateButton(button);
            }
            foreach (Control view in mPanels.Values)
            {
                LayoutPanel(view);
            }
            foreach (TabPage page in mPages)
            {
                LayoutPage(page);
            }
        }

        #endregion
    }

    /// <summary>
    /// A ribbon button that can drop its hover look after a modal window (opened by its command)
    /// kept it from seeing the mouse leave.
    /// </summary>
    internal class RibbonButtonControl : Button
    {
        /// <summary>Ends the hover look when the mouse is no longer over the button.</summary>
        public void ResetHover()
        {
            if (!IsDisposed && !ClientRectangle.Contains(PointToClient(Cursor.Position)))
            {
                OnMouseLeave(EventArgs.Empty);
            }
        }
    }
}
