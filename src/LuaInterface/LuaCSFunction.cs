/*
 * Signature of a C# function that Lua can call. It receives the raw Lua state pointer and returns
 * the number of results it pushed, following the Lua C API convention.
 */
using System;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr luaState);
}
