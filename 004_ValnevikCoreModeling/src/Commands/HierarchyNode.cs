using System.Collections.Generic;
using Valnevik.Core.Modeling;

namespace Valnevik.Core.Modeling.Commands
{
    /// <summary>
    /// Represents a node in the hierarchy tree.
    /// </summary>
    public sealed record HierarchyNode(
        int Id,
        string Name,
        int Level,
        double PVector,
        double RawWeight,
        string Note,
        string Question,
        string Xid,
        bool IsLowestLevel,
        IReadOnlyList<HierarchyNode> Children
    );
}
