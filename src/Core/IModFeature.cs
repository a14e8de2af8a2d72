/*
 * What the start needs of a feature: its id, whether the settings enable it, its settings page, and
 * a Register call at client start with the mod's context.
 */
using IxviBex.Gui;
using Vintagestory.API.Client;

namespace IxviBex.Core;

/// A feature IxviBex adds to the game.
public interface IModFeature
{
    /// The id ConflictReport's needs list the feature under.
    string Id { get; }

    bool IsEnabled(ConfigLoader c);

    /// The feature's settings page, null where it has none.
    GuiInterface? Page { get; }

    void Register(ModContext ctx);
}

/// What a feature gets at client start.
public sealed record ModContext(ICoreClientAPI Api);
