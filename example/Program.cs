// The start: plays BepInEx's part and no more. The preloader runs GarneBex's patcher over the game's
// Assembly-CSharp.dll, then the chainloader loads the stand-in mods and GarneBex; the log is printed.
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;

Preloader.Run(typeof(GarneBex.Preloader.DunGenForwarder));
Chainloader.Start(new[] { "Mods", "RuntimeIcons", "GarneBex" }.Select(Assembly.Load));
