/*
 * Stand-in for the game's API (Vintagestory.API.Datastructures): a dictionary that keeps insertion order.
 */
namespace Vintagestory.API.Datastructures;

/// Keys are enumerated in the order they were added.
public class OrderedDictionary<TKey, TValue> : System.Collections.Generic.OrderedDictionary<TKey, TValue>
{
}
