/*
 * Stand-in for the game's API (Vintagestory.API.Config): the game's version and path helpers.
 */
using System;

namespace Vintagestory.API.Config;

public static class GameVersion
{
    /// The version of the game API this stand-in follows.
    public const string ShortGameVersion = "1.21.5";
}

public static class GamePaths
{
    /// The path with the user's name replaced, so it can be shared in a report.
    public static string RemoveUsername(string path)
    {
        string user = Environment.UserName;
        return string.IsNullOrEmpty(user) ? path : path.Replace(user, "[username]");
    }
}
