// The start: the stand-in game (stubs/StandIn) with the plug-in loaded as BepInEx's chainloader loads
// it, played by typed commands, one a line, each followed by one frame. See README.md for the commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SandSailorStudio.Localization;
using SSSGame.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

var world = World.Load();
Engine.LoadPlugin(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "AskaSettingsPlus.dll")));
Engine.Frame();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var rest = words.Length > 1 ? words[1].Trim() : "";
    if (words[0] == "quit") break;
    bool done = words[0] switch
    {
        "pause" => Run(Play.Pause),
        "click" => Play.Click(rest),
        "set" => rest.LastIndexOf(' ') > 0 && int.TryParse(rest[(rest.LastIndexOf(' ') + 1)..], out var level)
            && Play.Set(rest[..rest.LastIndexOf(' ')], level),
        "hover" => Play.Hover(rest),
        "select" => Play.Select(rest),
        "pad" => rest is "on" or "off" && Run(() => Play.UseController(rest == "on")),
        "press" => Play.Press(rest),
        "back" => Run(Play.Back),
        "show" => Run(Show),
        "world" => Run(ShowWorld),
        "runner" => rest is "host" or "client" or "none" && Run(() => world.SetRole(rest)),
        "lang" => Enum.TryParse<Language>(rest, out var language) && Run(() => LocalizationManager.Instance.SystemLanguage = language),
        "forge" => rest switch
        {
            "open" => Run(AskaSettingsPlus.ForgeLink.Open),
            "reason" => Run(() => Console.WriteLine(AskaSettingsPlus.ForgeLink.GetBlockedReason() ?? "(null)")),
            _ => false,
        },
        _ => false,
    };
    if (!done) Console.WriteLine($"? '{line.Trim()}' matches nothing; nothing changed.");
    Engine.Frame();
}

static bool Run(Action action)
{
    action();
    return true;
}

// The top open menu, its active objects in order: texts, colours, and where the canvas's own parts sit.
void Show()
{
    var top = Play.TopMenu;
    if (top == null)
    {
        Console.WriteLine("(no menu open)");
        return;
    }
    var output = new StringBuilder();
    Walk(top.gameObject, 0, output, top.gameObject.transform);
    Console.Write(output);
}

void Walk(GameObject at, int depth, StringBuilder output, Transform root)
{
    if (!at.activeSelf) return;
    var parts = new StringBuilder();
    var text = at.GetComponent<TMP_Text>();
    if (text != null && text.text.Length > 0) parts.Append($" \"{text.text.Replace("\n", " / ")}\" {text.color}");
    var button = at.GetComponent<Button>();
    if (button != null && button.targetGraphic != null) parts.Append($" [button {button.colors.normalColor}]");
    else if (button != null) parts.Append(" [button]");
    if (at.GetComponent<GlyphDisplayComponent>() != null) parts.Append(" [glyph]");
    if (EventSystemSelected() == at) parts.Append(" [selected]");
    if (at.transform.parent == root && at.transform is RectTransform rect)
    {
        var r = rect.rect;
        var min = rect.TransformPoint(r.min);
        parts.Append($" @({min.x:0},{min.y:0} {r.width:0}x{r.height:0})");
    }
    if (parts.Length > 0 || depth <= 1) output.Append(new string(' ', depth * 2)).Append(at.name).Append(parts).Append('\n');
    foreach (var child in Enumerable.Range(0, at.transform.childCount).Select(at.transform.GetChild).ToList())
        Walk(child.gameObject, depth + 1, output, root);
}

GameObject EventSystemSelected() => UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;

void ShowWorld()
{
    foreach (var id in new[] { 1, 2, 3, 10, 11, 12, 13, 20, 21, 30, 31, 32, 40, 41, 42 })
    {
        var setting = world.Setting(id);
        Console.WriteLine($"setting {id} {setting.nameKey}: level {setting.GetSelectedLevel()} = {setting.GetValue():0.##} (default {setting.defaultLevel})");
    }
    Console.WriteLine($"weather: winter {world.Weather.winterDays:0.##} days, storm level {world.Weather.stormLevel:0.##}");
    foreach (var item in world.Costs.items) Console.WriteLine($"cost: {item.name} {item.cost:0.##} (base {item.baseCost:0.##})");
    foreach (var character in new SSSGame.Character[] { world.PlayerCharacter }.Concat(world.Villagers))
    {
        var attributes = string.Join(", ", character.GetAttributeManager().attributes.Select(a => $"{a.id}={a.GetValue():0.##}"));
        var highest = character is SSSGame.Villager v && v.HighestProficiency != null ? $"; highest proficiency {v.HighestProficiency.id}" : "";
        Console.WriteLine($"{character.GetName()}: {attributes}{highest}");
    }
}
