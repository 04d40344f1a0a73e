// Stand-in for the controller's MMI, the plug-in's host: a main window whose keys go to the
// plug-in, and the plug-in's menu. The plug-in is created and started before the window runs.
using System;
using System.Windows.Forms;
using Calleno.IPlugins;

namespace Calleno.MMI
{
    class MainForm : Form
    {
        AutoTestPlugin m_Plugin;

        MainForm(AutoTestPlugin plugin)
        {
            m_Plugin = plugin;
            Text = "MMI";
            KeyPreview = true;
            KeyDown += delegate(object sender, KeyEventArgs e) { m_Plugin.KeyDown(e); };
            Menu = new MainMenu(new MenuItem[] {
                new MenuItem("&AutoTest", new MenuItem[] {
                    new MenuItem("&Pause/Resume", delegate { m_Plugin.PauseResume(); }),
                    new MenuItem("&Split Script", delegate { m_Plugin.SplitScript(); }),
                    new MenuItem("&Exit Record Mode", delegate { AutoTest.ExitRecordMode(); }),
                    new MenuItem("S&kip Record Mode", delegate { AutoTest.SkipRecordMode(); }),
                })
            });
        }

        [STAThread]
        static void Main()
        {
            AutoTestPlugin plugin = new AutoTestPlugin();
            plugin.Start();
            Application.Run(new MainForm(plugin));
        }
    }
}
