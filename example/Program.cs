using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The start, doing Unity's part and no more: it loads the scene's root prefabs, runs frames and
// passes on the input typed on standard input, one command a line:
//   touch P SECONDS        hold a finger on point P for SECONDS, then lift it
//   drag P1 P2 SECONDS     put a finger down on P1, move it to P2 over SECONDS, then lift it
//   wait SECONDS           run frames
//   quit                   (or the end of the input) quit, which saves the game
// A point is "X Y" in screen pixels, the path of a canvas object (its centre, e.g. Hud/InventoryButton)
// or a world cell "@X,Y". After each command it prints the screen as text.
public static class Program
{
    const string Usage = "commands: touch P SECONDS | drag P1 P2 SECONDS | wait SECONDS | quit  (P: X Y | Canvas/Path | @X,Y)";

    public static void Main()
    {
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers"));
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene"));
        Engine.Frame();
        PlayerController player = Player.instance.GetComponent<PlayerController>();
        Transform canvas = GameObject.Find("Canvas").transform;
        Report(player, canvas);

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                int i = 1;
                if (words[0] == "touch")
                {
                    Vector2 point = Point(words, ref i, canvas);
                    float seconds = Number(words[i]);
                    Input.SetTouches(new Touch { position = point });
                    Engine.Run(seconds);
                }
                else if (words[0] == "drag")
                {
                    Vector2 from = Point(words, ref i, canvas), to = Point(words, ref i, canvas);
                    int frames = Math.Max(1, (int)Math.Ceiling(Number(words[i]) / 0.02f - 1e-4));
                    for (int f = 0; f <= frames; f++)
                    {
                        Input.SetTouches(new Touch { position = from + (to - from) * ((float)f / frames) });
                        Engine.Frame();
                    }
                }
                else if (words[0] == "wait") Engine.Run(Number(words[1]));
                else throw new FormatException();
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
            {
                Console.WriteLine(Usage);
                continue;
            }
            if (Input.touchCount > 0)
            {
                Input.SetTouches();
                Engine.Frame();
            }
            Report(player, canvas);
        }
        Application.Quit();
        Console.WriteLine("saved to " + Application.persistentDataPath);
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // A point on the screen: "X Y" in pixels, the centre of a canvas object by its path, or a world cell "@X,Y".
    static Vector2 Point(string[] words, ref int i, Transform canvas)
    {
        string word = words[i++];
        if (word.StartsWith("@"))
        {
            string[] xy = word.Substring(1).Split(',');
            return Camera.main.WorldToScreenPoint(new Vector2(Number(xy[0]), Number(xy[1])));
        }
        if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) return new Vector2(x, Number(words[i++]));
        RectTransform target = (RectTransform)canvas.Find(word);
        return target.TransformPoint(target.rect.center);
    }

    // The screen as text: the player, the HUD's hearts and hunger, the toolbar and bag, the open windows and the message.
    static void Report(PlayerController player, Transform canvas)
    {
        HealthManager health = canvas.GetComponent<HealthManager>();
        HungerManager hunger = canvas.GetComponent<HungerManager>();
        Console.WriteLine("player at " + player.transform.position + "; health " + Icons(health.hearts, health.fullHeart, health.halfHeart)
            + "/" + health.hearts.Length + ", hunger " + Icons(hunger.hungerIcons, hunger.fullHunger, hunger.halfHunger) + "/" + hunger.hungerIcons.Length);
        Console.WriteLine("toolbar: " + Stacks(player.ToolBarInv));
        Console.WriteLine("bag: " + Stacks(player.InventoryRef));
        var open = new List<string>();
        Opened(Resources.Load<GameObject>("Prefabs/Scene").transform.Find("Canvas"), canvas, open);
        open.AddRange(UIManager.uiHolder.transform.Cast<Transform>().Select(w => w.name));
        Console.WriteLine("open: " + (open.Count > 0 ? string.Join(", ", open) : "none"));
        string message = canvas.Find("Hud/Message").GetComponent<Text>().text;
        if (message != "") Console.WriteLine("message: " + message);
    }

    static float Icons(Image[] icons, Sprite full, Sprite half) => icons.Sum(i => i.sprite == full ? 1 : i.sprite == half ? 0.5f : 0);

    static string Stacks(InventoryScript inv)
    {
        var stacks = new List<string>();
        for (int i = 0; i < inv.items.Count; i++)
            if (inv.items[i].itemID != -1) stacks.Add((i + 1) + ": " + inv.items[i].itemName + " x" + inv.itemDatas[i].Amount);
        return stacks.Count > 0 ? string.Join(", ", stacks) : "empty";
    }

    // The windows: the canvas's objects the scene holds closed that are now shown.
    static void Opened(Transform scene, Transform live, List<string> open)
    {
        foreach (Transform child in scene)
        {
            Transform shown = live.Find(child.name);
            if (shown == null || !shown.gameObject.activeSelf) continue;
            if (!child.gameObject.activeSelf) open.Add(child.name);
            else Opened(child, shown, open);
        }
    }
}
