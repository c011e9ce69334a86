/*
 * Declares a MessagePack union of two saved node reference forms, each resolved to a Node by
 * GetNode.
 */
using MessagePack;

namespace Game.Railroad
{
    [Union (0, typeof (SavedNodeFull))]
    [Union (1, typeof (SavedNodeNameReference))]
    public interface SavedNodeReference
    {
        Node GetNode ();
    }}
