/*
 * Contract for a component that exposes a read-only AnotherName string.
 */
using BelteMex.PropertyDrawerLib;

namespace BelteMex.PropertyDrawerLib
{
    public interface IAnotherNameComponent
    {
        string AnotherName { get; }
    }

}
