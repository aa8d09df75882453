// The example host: installs the plug-ins, creates ImprovedTames as BepInEx does, then plays the game's
// part, one typed command a line, running the world between them.
using System.Globalization;
using BepInEx;
using BepInEx.Bootstrap;
using ImprovedTames;
using ImprovedTames.Logic;
using UnityEngine;

// Each world step advances Time.time by 0.05 s, so a "wait 1" command runs 20 steps.
const float Frame = 0.05f;

// The loader's list of installed plug-ins is filled before the plug-in is created, so anything the
// plug-in looks up there while it wakes is already present.
Chainloader.PluginInfos[Jotunn.Main.ModGuid] = new PluginInfo();
Chainloader.PluginInfos[PortalMap.PortalTeleporter.Guid] = new PluginInfo();
Chainloader.PluginInfos["com.altalix.improvedtames"] = new PluginInfo();
// The new object starts active, so AddComponent calls the plug-in's Awake at once.
new GameObject("BepInEx_Manager").AddComponent<ImprovedTamesPlugin>();

string line;
// Reads until the end of input, where ReadLine returns null.
while ((line = Console.ReadLine()) != null)
{
    // RemoveEmptyEntries makes repeated spaces harmless, and a blank line is skipped without
    // stepping the world.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    // A missing word, a number that cannot be parsed, an unknown name or a null player all throw;
    // the error is printed and the next line is read.
    try
    {
        Run(words);
    }
    catch (Exception e)
    {
        Console.WriteLine($"Can't do \"{line}\": {e.Message}");
    }

    // One frame runs after every command that is not blank, even one that failed.
    Engine.Step(Frame);
}

void Run(string[] words)
{
    // Read before the command runs, so it is null until the first "player" command, and a "move"
    // before then throws.
    Player player = Player.m_localPlayer;
    switch (words[0])
    {
        case "player":
            World.AddPlayer(words[1], Number(words[2]), Number(words[3]));
            break;
        case "as":
            World.PlayAs((Player)Find(words[1]));
            break;
        case "tame":
        case "wild":
            World.AddCreature(words[1], Number(words[2]), Number(words[3]), words[0] == "tame");
            break;
        case "use":
            // "alt" may appear anywhere after the name.
            Find(words[1]).GetComponent<Tameable>().Interact(player, false, words.Contains("alt"));
            break;
        case "ride":
            Tameable tame = Find(words[1]).GetComponent<Tameable>();
            // With "item" the saddle is offered through UseItem; otherwise the rider mounts
            // through the saddle's own Interact.
            _ = words.Contains("item") ? tame.UseItem(player, tame.m_saddleItem.m_itemData) : tame.GetComponent<Sadle>().Interact(player, false, false);
            break;
        case "move":
            // Keeps the player's current height; Player.Update clears the walk target on arrival,
            // which ends the RunWhile below.
            player.m_walkTarget = new Vector3(Number(words[1]), player.transform.position.y, Number(words[2]));
            RunWhile(() => player.m_walkTarget != null);
            break;
        case "portal":
            // The portal target always has height 0, and the word "potalmap" selects the PortalMap
            // route.
            World.EnterPortal(player, new Vector3(Number(words[1]), 0f, Number(words[2])), words.Contains("potalmap"));
            RunWhile(player.IsTeleporting);
            break;
        case "press":
            // Key names are matched without regard to case; the key counts as held only during the
            // step at the end of this loop pass, because Step clears the pressed keys.
            Engine.Press(Enum.Parse<KeyCode>(words[1], true));
            break;
        case "follow":
            Find(words[1]).GetComponent<MonsterAI>().SetFollowTarget(Find(words[2]).gameObject);
            break;
        case "stuck":
            Find(words[1]).GetBaseAI().m_stuck = true;
            break;
        case "wait":
            // The end time is fixed once, so "wait 2" runs 40 steps at 0.05 s each.
            float until = Time.time + Number(words[1]);
            RunWhile(() => Time.time < until);
            break;
        case "list":
            Character.GetAllCharacters().ForEach(Describe);
            break;
        default:
            Console.WriteLine("Unknown command: " + words[0]);
            break;
    }
}

void Describe(Character character)
{
    ZDO zdo = character.GetComponent<ZNetView>().GetZDO();
    MonsterAI ai = character.GetComponent<MonsterAI>();
    // A character without a MonsterAI is printed as a player.
    Console.WriteLine($"{character.name} at {character.transform.position}: " + (ai == null ? "player" : $"{(character.IsTamed() ? "tame" : "wild")}, "
        + $"owner {TameState.GetOwner(zdo)}, mode {TameState.GetMode(zdo)}, follows {ai.GetFollowTarget()?.name}, enemy {ai.GetTargetCreature()?.name}"));
}

Character Find(string name)
{
    // Names must match exactly; with duplicate names the first character in the list wins.
    return Character.GetAllCharacters().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("nobody is called " + name);
}

// The condition is checked before each step, so a condition that is already false runs no step.
void RunWhile(Func<bool> condition)
{
    while (condition())
    {
        Engine.Step(Frame);
    }
}

// Uses the invariant culture, so "1.5" parses the same whatever the machine's locale.
static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
