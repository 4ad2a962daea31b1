// Stand-in for the DockPanelSuite theme packages (ThemeVS20xx), which no registry serves: DockPanelSuite 3.x
// draws only through a ThemeBase, while the client was written for 2.x, where a DockPanelSkin was set on the
// DockPanel itself. This theme carries that skin and takes the rest of its services from the library's own
// built-in theme.
using System.Reflection;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class SkinTheme : ThemeBase
    {
        public SkinTheme(DockPanelSkin skin)
        {
            ThemeBase builtIn = (ThemeBase)typeof(ThemeBase).Assembly
                .GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme")
                .GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)
                .Invoke(null);
            foreach (FieldInfo f in typeof(ThemeBase).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                f.SetValue(this, f.GetValue(builtIn));
            Skin = skin;
        }
    }
}
