using System;
using UnityEngine;

namespace ZalleVan
{
    // The helpers behind which the part hides its strings and some of its reads. What they hide is not in
    // the project: each answers only what its callers and the comments beside them say, and decodes nothing.

    /// <summary>
    /// Td(n, Instance) stands for hidden string n. The table is not in the project, so it answers a marker
    /// that names the number, such as "[3746]", and matches no real name, file or command.
    /// </summary>
    public sealed class SingletonHolder58
    {
        public static readonly SingletonHolder58 Instance = new SingletonHolder58();

        public static string Td(int id, SingletonHolder58 holder) => "[" + id + "]";
    }

    /// <summary>
    /// The starting value of hideUI: true, so the scans run and the notice stays hidden until a find.
    /// </summary>
    public sealed class SingletonHolder80
    {
        public static readonly SingletonHolder80 Instance = new SingletonHolder80();

        public static bool Td(SingletonHolder80 holder) => true;
    }

    /// <summary>
    /// A true/false state of a target. Instance02 and Instance03 read the two ways a ZNet is the running
    /// server: it is the server; it is a dedicated server. Nothing in the project says what Instance04 to
    /// Instance08 read on the player and the console, so they read nothing and answer false.
    /// </summary>
    public sealed class SingletonHolder49
    {
        private static readonly Func<object, bool> readsNothing = target => false;
        public static readonly SingletonHolder49 Instance02 = new SingletonHolder49(target => ((ZNet)target).IsServer());
        public static readonly SingletonHolder49 Instance03 = new SingletonHolder49(target => ((ZNet)target).IsDedicated());
        public static readonly SingletonHolder49 Instance04 = new SingletonHolder49(readsNothing);
        public static readonly SingletonHolder49 Instance05 = new SingletonHolder49(readsNothing);
        public static readonly SingletonHolder49 Instance06 = new SingletonHolder49(readsNothing);
        public static readonly SingletonHolder49 Instance07 = new SingletonHolder49(readsNothing);
        public static readonly SingletonHolder49 Instance08 = new SingletonHolder49(readsNothing);
        private readonly Func<object, bool> read;

        private SingletonHolder49(Func<object, bool> read)
        {
            this.read = read;
        }

        public static bool Td(object target, SingletonHolder49 holder) => holder.read(target);
    }

    /// <summary>
    /// A hidden number of the player. Nothing in the project says which, so each reads nothing and is 0.
    /// </summary>
    public sealed class SingletonHolder11
    {
        public static readonly SingletonHolder11 Instance01 = new SingletonHolder11();
        public static readonly SingletonHolder11 Instance02 = new SingletonHolder11();
        public static readonly SingletonHolder11 Instance03 = new SingletonHolder11();

        public static float Td(Player player, SingletonHolder11 holder) => 0f;
    }

    /// <summary>
    /// Td(text, value, Instance02) is true when the typed text holds the value.
    /// </summary>
    public sealed class SingletonHolder43
    {
        public static readonly SingletonHolder43 Instance02 = new SingletonHolder43();

        public static bool Td(string text, string value, SingletonHolder43 holder) => text.Contains(value);
    }

    /// <summary>
    /// The notice's colours: Instance01 its background, Instance02 its text.
    /// </summary>
    public sealed class SingletonHolder36
    {
        public static readonly SingletonHolder36 Instance01 = new SingletonHolder36(Color.black);
        public static readonly SingletonHolder36 Instance02 = new SingletonHolder36(Color.red);
        private readonly Color colour;

        private SingletonHolder36(Color colour)
        {
            this.colour = colour;
        }

        public static Color Td(SingletonHolder36 holder) => holder.colour;
    }

    /// <summary>
    /// Sets the GUI background colour to the colour given.
    /// </summary>
    public sealed class SingletonHolder39
    {
        public static readonly SingletonHolder39 Instance = new SingletonHolder39();

        public static void Td(Color colour, SingletonHolder39 holder) => GUI.backgroundColor = colour;
    }
}
