// Stand-in for the teach pendant's application framework (the host), which can't be had here:
// its Windows Forms controls, its resource manager and its pendant settings. A plain stand-in
// with only the members the view calls.
using DRAVEVIO.Robotics.Dcl;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>A pendant view or dialog, shown over the area of its parent.</summary>
    public class TpsForm : UserControl
    {
        public event EventHandler Closed;

        public Image Icon { get; set; }
        public MainMenu Menu { get; set; }

        public void ShowMe(Control parent)
        {
            Bounds = parent.ClientRectangle;
            parent.Controls.Add(this);
            BringToFront();
        }

        public void CloseMe()
        {
            if(Parent != null)
            {
                Parent.Controls.Remove(this);
            }
            if(Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    public class MainMenu
    {
    }

    public class ListView : System.Windows.Forms.ListView
    {
        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; }
        }
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem
    {
        public ListViewItem(string text) : base(text)
        {
        }
    }

    /// <summary>Opens a modeless message window, so that the caller goes on.</summary>
    public static class GTPUMessageBox
    {
        public static void Show(Control owner, EventHandler callback, string text, string caption,
                                MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Form box = new Form();
            box.Text = caption;
            box.ClientSize = new Size(400, 120);
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            Button ok = new Button();
            ok.Text = buttons.ToString();
            ok.Dock = DockStyle.Bottom;
            ok.Click += delegate { box.Close(); };
            box.Controls.Add(label);
            box.Controls.Add(ok);
            if(callback != null)
            {
                box.FormClosed += delegate { callback(box, EventArgs.Empty); };
            }
            box.Show();
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>Texts from a .NET resource file, images embedded under their file names.</summary>
    public class TpsResourceManager
    {
        private readonly ResourceManager _strings;
        private readonly Assembly _assembly;

        public TpsResourceManager(string baseName, Assembly assembly)
        {
            _strings = new ResourceManager(baseName, assembly);
            _assembly = assembly;
        }

        public string GetString(string key)
        {
            return _strings.GetString(key);
        }

        public Image GetImage(string name)
        {
            Stream stream = _assembly.GetManifestResourceStream(name);
            return stream == null ? null : Image.FromStream(stream);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Settings
{
    /// <summary>Pendant settings: the lines "section.key = value" of the virtual controller file.</summary>
    public class TpsFPSystemSettings
    {
        public TpsFPSystemSettings(string name)
        {
        }

        public string GetProperty(string section, string key)
        {
            return VirtualController.Read(section + "." + key) ?? string.Empty;
        }
    }
}
