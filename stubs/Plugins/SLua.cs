// Stand-in for the SLua scripting plug-in (not the real one): only the marker attributes src/ puts on its types.
using System;

namespace SLua
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class CustomLuaClassAttribute : Attribute
	{
		public bool Inclusive;
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class DoToLuaAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class DoNotToLuaAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class OptionalParameterAttribute : Attribute { }
}
