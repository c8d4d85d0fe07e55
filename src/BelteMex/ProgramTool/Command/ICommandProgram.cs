/*
 * Declares the context that a custom command program runs against, together with enums that
 * classify the program's pieces. The context extends the name-keyed variable store with variables
 * declared by type, a local scope that is pushed and popped by name, and three control signals:
 * break, leave and continue. Each signal has a raising call, a query property and a matching
 * Resume call that clears it. The enums tag data types, operators, statement and operation kinds,
 * and reference kinds.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelteMex;
using System.Collections;
using NGUIStateMachine;
using BelteMex.PropertyDrawerLib;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using BelteMex.Tween;
using SLua;

namespace BelteMex.ProgramTool.Command
{
	/// <summary>
	///自定义命令程序执行机制
	/// 该程序有一个共享上下文的概念用于存储变量,
	/// 这些变量作为上下文可以被声明(SetVariable),也可以根据某类表达式求得
	/// (GetVariable)。
	/// 在所有命令地实现中需要 维护好全局环境.
	/// </summary>
	public interface ICommandProgram: BelteMex.IVariableCollection
	{
        object GetLocal(string name);
        void PushLocal(string name, object value);
        object PopLocal(string name);
		
		/// <summary>
		/// Declares a variable by its DataType rather than by a value, unlike the inherited
		/// AddVariable(string, object).
		/// </summary>
		void AddVariable(string name, DataType type);

		DataType GetVariableType(string name);
		System.Type GetVariableSystemType(string name);

		string[] GetAllVariables();
        
        void Break();
        
        bool IsBreaking { get; }
        
        void ResumeBreak();
        
        void Leave();
        
        bool IsLeaving { get; }
        
        void ResumeLeave();

        void Continue();

        bool IsContinuing { get; }

        void ResumeContinue();

        /// <summary>
        /// Combines two of the signals into one test. LeavingOrBreakingOrContinuing adds the
        /// continue signal to it.
        /// </summary>
        bool LeavingOrBreaking { get; }

        bool LeavingOrBreakingOrContinuing { get; }
	}

    public enum ControlType : int
    {
        /// <summary>
        /// 跳出循环
        /// </summary>
        Break,

        /// <summary>
        /// 离开
        /// </summary>
        Leave,

        /// <summary>
        /// 继续
        /// </summary>
        Continue,
    }

	/// <summary>
	/// 数据类型可以扩充成为更多的类型
	/// </summary>
    [DoToLua]
	public enum DataType : int
	{
		Empty = 0,
		Integer = 1, // 采用C#的 int类型
		String = 2,  // 采用C#的 String类型
		Boolean =3,  // 采用C#的 bool类型
		Float =4,  // 采用C#的 Float类型
        Vector2 = 5,
        Vector3 = 6,
        Object = 7, // 代表一个object类型
        Color = 8,
        Vector4 = 9,
        /// <summary>
        /// Values up to Vector4 = 9 are explicit. Double through SystemObject continue implicitly
        /// as 10 to 16, and Unknown sits at int.MaxValue, apart from that range.
        /// </summary>
        Double,
        Type,
        Enum,
        IList,
	    Rect,
        TypeObject, // 带有类型的Object
	    SystemObject,
		Unknown = int.MaxValue
	}

	public enum OperatorType : int
	{
		None = 0,
		//=== 自定义操作符部分 ==
		FieldAccess, // 读取字段(以及方法)
		StaticFieldAccess, // 读取字段(以及方法)
		TypeCast, // 类型转换
		StaticFieldAccessAssign, // 给静态字段赋值
        FieldAccessAssign, // 给对象字段赋值
		Condition, // 条件操作符 ? :
		Reserved2,
		Reserved3,
		Reserved4,
		Reserved5,
		Reserved6,
		Reserved7,
		Reserved8,
		Reserved9,
		Reserved10,

        /// <summary>
        /// Reserved10 is 15, so Addition = 16 follows it without a gap. The operators then run in
        /// order up to LogicalOr at 37, and the custom operators and reserved slots keep 0 to 15.
        /// </summary>
        Addition = 16,
        Subtraction,
        Multiply,
        Division,
        Modulus,
        UnaryPlus,
        UnaryNegation,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        Equality,
        Inequality,
        LogicalNot,
        OnesComplement,
        BitwiseAnd,
        BitwiseOr,
        ExclusiveOr,
        LeftShift,
        RightShift,
        LogicalAnd,
        LogicalOr,
	}

	public enum OperationType : int
	{
		If = 0,
		IfElse,
		WhileLoop,
		DoWhile,
        ForEach,
        Switch,
	}
	
	public enum RefType : int
	{
		Data = 0,
		Method,
		Operator,
		Variable,
        Constructor,
	}
			
	public enum StatementType : int
	{
		Action = 0,
		Operation,
		StatementList,
		Control
	}

	public enum UnknownEnum : int
	{
		None = 0
	}
}
