using System;
using System.Globalization;
using UnityEngine;

// The start, doing Unity's part and no more: it loads the scene's root prefabs, runs frames and
// passes on the input typed on standard input, one command a line:
//   touch X Y SECONDS   hold a finger on screen point (X, Y) for SECONDS, then lift it
//   wait SECONDS        run frames
//   quit                (or the end of the input) quit, which saves the game
// After each command it prints where the player is and what the bag's first slot holds.
public static class Program
{
    public static void Main()
    {
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers"));
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene"));
        Engine.Frame();
        PlayerController player = Player.instance.GetComponent<PlayerController>();
        Report(player);

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 4 && words[0] == "touch")
            {
                Input.SetTouches(new Touch { position = new Vector2(Number(words[1]), Number(words[2])) });
                Engine.Run(Number(words[3]));
                Input.SetTouches();
                Engine.Frame();
            }
            else if (words.Length == 2 && words[0] == "wait")
            {
                Engine.Run(Number(words[1]));
            }
            else if (words.Length > 0)
            {
                Console.WriteLine("commands: touch X Y SECONDS | wait SECONDS | quit");
                continue;
            }
            Report(player);
        }
        Application.Quit();
        Console.WriteLine("saved to " + Application.persistentDataPath);
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Report(PlayerController player)
    {
        InventoryScript bag = player.InventoryRef;
        Console.WriteLine("player at " + player.transform.position + "; bag slot 1: item " + bag.items[0].itemID
            + " x" + (bag.itemDatas[0] != null ? bag.itemDatas[0].Amount : 0));
    }
}
