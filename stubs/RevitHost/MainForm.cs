// Stand-in for the Revit program: its main window (the ribbon and an empty view area).

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// The host's main window: the ribbon the add-ins built (tabs, panels with their titles,
    /// separators, large buttons with the image over the text, stacks of small buttons) over a view
    /// area naming the document and view. A button runs its command through the Host; closing the
    /// window shuts the Host down (OnShutdown, save).
    /// </summary>
    public class MainForm : Form
    {
        private const int ContentTop = 3;
        private const int LargeHeight = 88;
        private const int SmallHeight = 26;
        private const int TitleHeight = 19;
        private const int LargeTextWidth = 76;

        private static readonly Color sRibbonBack = Color.FromArgb(245, 246, 247);
        private static readonly Color sLineColor = Color.FromArgb(185, 190, 198);

        private readonly Host mHost;
        private readonly string mSaveToPath;
        private readonly ToolTip mToolTip = new ToolTip { ShowAlways = true };
        private readonly Dictionary<PushButton, Button> mButtons = new Dictionary<PushButton, Button>();
        private readonly TabControl mRibbon = new TabControl();
        private readonly Label mViewLabel = new Label();

        /// <summary>A window over a started host; the model is saved to <paramref name="saveToPath"/> (or its file when null) on close.</summary>
        public MainForm(Host host, string saveToPath)
        {
            mHost = host;
            mSaveToPath = saveToPath;

            Text = "Autodesk Revit 2019";
            ClientSize = new Size(1200, 700);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font(FontFamily.GenericSansSerif, 8.25f);
            mViewLabel.Dock = DockStyle.Fill;
            mViewLabel.BackColor = Color.White;
            mViewLabel.ForeColor = Color.Gray;
            mViewLabel.TextAlign = ContentAlignment.MiddleCenter;
            mRibbon.Dock = DockStyle.Top;
            mRibbon.Height = ContentTop + LargeHeight + 3 + TitleHeight + 32;
            // Docking runs from the last control added: the ribbon first, the view area takes the rest.
            Controls.Add(mViewLabel);
            Controls.Add(mRibbon);

            foreach (string tabName in host.UIControlledApplication.GetRibbonTabNames())
            {
                var page = new TabPage(tabName) { BackColor = sRibbonBack };
                foreach (RibbonPanel panel in host.UIControlledApplication.GetRibbonPanels(tabName))
                {
                    page.Controls.Add(CreatePanel(panel));
                }
                mRibbon.TabPages.Add(page);
            }
            LayoutRibbon();

            Autodesk.Revit.DB.Document document = host.Document;
            string title = Path.GetFileNameWithoutExtension(document.PathName);
            string viewName = document.ActiveView != null ? document.ActiveView.Name : "";
            Text += " - [" + title + (viewName.Length > 0 ? " - " + viewName : "") + "]";
            mViewLabel.Text = title + "\n" + viewName;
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
                mHost.Report("The model could not be saved.\n" + ex.Message, ex.ToString());
            }
        }

        // A panel: its slots (a separator line, a large button or a stack of small ones) left to
        // right over its title; the slots' controls are kept in Tag for the layout.
        private Control CreatePanel(RibbonPanel panel)
        {
            var view = new Panel { BackColor = sRibbonBack, Height = ContentTop + LargeHeight + 3 + TitleHeight };
            view.Paint += (sender, e) =>
            {
                using (var pen = new Pen(sLineColor))
                {
                    e.Graphics.DrawLine(pen, view.Width - 1, 0, view.Width - 1, view.Height);
                }
            };
            view.Controls.Add(new Label
            {
                Text = panel.Name,
                Dock = DockStyle.Bottom,
                Height = TitleHeight,
                BackColor = Color.FromArgb(222, 225, 230),
                TextAlign = ContentAlignment.MiddleCenter,
                UseMnemonic = false
            });
            var slots = new List<Control[]>();
            foreach (RibbonItem[] slot in panel.GetSlots())
            {
                var controls = new Control[Math.Max(1, slot.Length)];
                if (slot.Length == 0)
                {
                    controls[0] = new Panel { BackColor = sLineColor, Size = new Size(1, LargeHeight - 8) };
                }
                for (int i = 0; i < slot.Length; i++)
                {
                    var item = (PushButton)slot[i];
                    var button = new Button
                    {
                        Tag = mHost.Buttons.First(b => b.Item == item),
                        FlatStyle = FlatStyle.Flat,
                        UseMnemonic = false,
                        TextImageRelation = slot.Length > 1 ? TextImageRelation.ImageBeforeText : TextImageRelation.ImageAboveText,
                        ImageAlign = slot.Length > 1 ? ContentAlignment.MiddleLeft : ContentAlignment.TopCenter,
                        TextAlign = slot.Length > 1 ? ContentAlignment.MiddleLeft : ContentAlignment.TopCenter
                    };
                    button.FlatAppearance.BorderSize = 0;
                    button.FlatAppearance.MouseOverBackColor = Color.FromArgb(203, 228, 253);
                    button.Click += Button_Click;
                    item.PropertyChanged += Item_PropertyChanged;
                    mButtons.Add(item, button);
                    UpdateButton(button);
                    controls[i] = button;
                }
                foreach (Control control in controls)
                {
                    view.Controls.Add(control);
                }
                slots.Add(controls);
            }
            view.Tag = slots;
            return view;
        }

        private void UpdateButton(Button button)
        {
            var hostButton = (HostButton)button.Tag;
            PushButton item = hostButton.Item;
            string text = item.ItemText ?? "";
            System.Windows.Media.ImageSource image = hostButton.Stacked ? item.Image : item.LargeImage;
            int side = hostButton.Stacked ? 16 : 32;
            Image old = button.Image;
            button.Image = image != null ? new Bitmap(image.Bitmap, side, side) : null;
            if (old != null)
            {
                old.Dispose();
            }
            button.Enabled = hostButton.IsEnabled;
            mToolTip.SetToolTip(button, string.IsNullOrEmpty(item.ToolTip) ? text : text + "\n" + item.ToolTip);
            if (hostButton.Stacked)
            {
                button.Text = text;
                button.Size = new Size(TextRenderer.MeasureText(text, button.Font).Width + 34, SmallHeight);
                return;
            }
            // A large button's text goes on one line, or on two split at the space giving the
            // narrowest button, as on Revit's ribbon.
            Func<string, int> measure = line => TextRenderer.MeasureText(line, button.Font).Width;
            int width = measure(text);
            button.Text = text;
            for (int i = width > LargeTextWidth ? text.IndexOf(' ') : -1; i >= 0; i = text.IndexOf(' ', i + 1))
            {
                int split = Math.Max(measure(text.Substring(0, i)), measure(text.Substring(i + 1)));
                if (split < width)
                {
                    width = split;
                    button.Text = text.Substring(0, i) + "\n" + text.Substring(i + 1);
                }
            }
            button.Size = new Size(Math.Max(52, width + 14), LargeHeight);
        }

        // Places every panel's slots left to right (a stack's buttons centred in the height, as
        // wide as the widest) and the panels of each tab side by side.
        private void LayoutRibbon()
        {
            foreach (TabPage page in mRibbon.TabPages)
            {
                int left = 0;
                foreach (Control view in page.Controls)
                {
                    int x = 4;
                    foreach (Control[] slot in (List<Control[]>)view.Tag)
                    {
                        int width = 0;
                        foreach (Control control in slot)
                        {
                            width = Math.Max(width, control.Width);
                        }
                        int y = slot.Length > 1 ? ContentTop + (LargeHeight - slot.Length * (SmallHeight + 2)) / 2 : ContentTop + (LargeHeight - slot[0].Height) / 2;
                        foreach (Control control in slot)
                        {
                            control.Bounds = new Rectangle(x + (control is Button ? 0 : 3), y, control is Button ? width : 1, control.Height);
                            y += SmallHeight + 2;
                        }
                        x += (slot[0] is Button ? width : 7) + 2;
                    }
                    view.Bounds = new Rectangle(left, 0, Math.Max(x + 3, TextRenderer.MeasureText(view.Controls[0].Text, Font).Width + 16), view.Height);
                    left += view.Width + 1;
                    view.Invalidate();
                }
            }
        }

        private void Button_Click(object sender, EventArgs e)
        {
            var hostButton = (HostButton)((Button)sender).Tag;
            if (hostButton.IsEnabled)
            {
                mHost.Press(hostButton);
                foreach (Button button in mButtons.Values)
                {
                    UpdateButton(button);
                }
                LayoutRibbon();
            }
        }

        // The add-in changed a button's text, tooltip or image: shown at once, even while its
        // command still runs.
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PropertyChangedEventHandler(Item_PropertyChanged), sender, e);
                return;
            }
            Button button = mButtons[(PushButton)sender];
            UpdateButton(button);
            LayoutRibbon();
            button.Parent.Update();
        }
    }
}
