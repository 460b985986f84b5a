using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Non-generic type with no members.
    /// </summary>
    public class VariableBase
    {
    }
}
