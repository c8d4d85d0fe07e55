/*
 * Name-keyed variable store: add a variable, test for it, read it and write it by string name,
 * with every value held as object.
 */
using BelteMex;

namespace BelteMex
{
    public interface IVariableCollection
    {
        void AddVariable(string name, object value);
        bool HasVariable(string name);
        object GetVariable(string name);
        void SetVariable(string name, object obj);
    }
}
