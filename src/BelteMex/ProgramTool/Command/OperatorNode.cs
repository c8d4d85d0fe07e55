/*
 * Builds and runs one operator of the command language over child value nodes. Validate first
 * validates the children, so their ReturnTypes are known, then Resolve asks Build for an
 * expression tree in which each operand is a call to that child's Invoke converted to its
 * ReturnType, compiles it into a delegate and records the tree's type as ReturnType. Invoke only
 * runs that delegate, so operands are evaluated afresh on each call, and a node that has not
 * resolved returns null. The compiled delegate holds the operand nodes it was built from, so a
 * replaced operand takes effect only after ResetValidCheck and a new Validate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// Operator over one to three operand nodes. Validation turns the operator and the operands'
    /// ReturnTypes into a compiled expression, as C# would: numbers are promoted to a common type
    /// (int, long, float, double), a string on either side of + concatenates, other types use
    /// their op_ methods, && and || evaluate Item2 only when needed and ?: evaluates only the
    /// branch taken. Operands that don't fit leave the node invalid with ReturnType object.
    /// </summary>
    public class OperatorNode : CommandNode
    {
        /// <summary>
        /// Backing field of Operator; Clone writes it directly so the setter's Construct call is
        /// skipped.
        /// </summary>
        private OperatorType op;
        public CommandNode Item1;
        public CommandNode Item2;
        public CommandNode Item3;
        /// <summary>
        /// Compiled form of the operator; null until Resolve succeeds and again whenever it fails.
        /// </summary>
        private Func<object> run;

        /// <summary>
        /// Expression kinds of Addition (16) to LogicalOr (37), in OperatorType order.
        /// </summary>
        private static readonly ExpressionType[] exprTypes =
        {
            ExpressionType.Add, ExpressionType.Subtract, ExpressionType.Multiply, ExpressionType.Divide,
            ExpressionType.Modulo, ExpressionType.UnaryPlus, ExpressionType.Negate, ExpressionType.LessThan,
            ExpressionType.GreaterThan, ExpressionType.LessThanOrEqual, ExpressionType.GreaterThanOrEqual,
            ExpressionType.Equal, ExpressionType.NotEqual, ExpressionType.Not, ExpressionType.OnesComplement,
            ExpressionType.And, ExpressionType.Or, ExpressionType.ExclusiveOr, ExpressionType.LeftShift,
            ExpressionType.RightShift, ExpressionType.AndAlso, ExpressionType.OrElse,
        };

        /// <summary>
        /// CommandNode.Invoke is virtual, so calls built on it reach each operand's own override.
        /// </summary>
        private static readonly MethodInfo invokeMethod = typeof(CommandNode).GetMethod("Invoke");
        /// <summary>
        /// Concat(object, object) accepts any operand types and turns a null side into an empty
        /// string, as C# string + does.
        /// </summary>
        private static readonly MethodInfo concatMethod = typeof(string).GetMethod("Concat", new Type[] { typeof(object), typeof(object) });
        /// <summary>
        /// The static object.Equals(object, object), which treats two nulls as equal and otherwise
        /// calls the first argument's Equals.
        /// </summary>
        private static readonly MethodInfo equalsMethod = typeof(object).GetMethod("Equals", BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// ReturnType is object until the node validates.
        /// </summary>
        public OperatorNode(ICommandProgram program) : base(program)
        {
            ReturnType = typeof(object);
        }

        public OperatorType Operator
        {
            get { return op; }
            set
            {
                // Construct also runs on the first assignment even when the value equals the
                // default, so a node is constructed once any operator is set.
                if (op != value || !constructed)
                {
                    op = value;
                    Construct();
                }
            }
        }

        /// <summary>
        /// Number of operands, from the operator alone.
        /// </summary>
        public int ParamCount
        {
            get
            {
                switch (op)
                {
                    case OperatorType.FieldAccess:
                    case OperatorType.StaticFieldAccess:
                    case OperatorType.TypeCast:
                        return 2;
                    case OperatorType.StaticFieldAccessAssign:
                    case OperatorType.FieldAccessAssign:
                    case OperatorType.Condition:
                        return 3;
                    case OperatorType.UnaryPlus:
                    case OperatorType.UnaryNegation:
                    case OperatorType.LogicalNot:
                    case OperatorType.OnesComplement:
                        return 1;
                }
                // Operators below Addition not listed above take one operand; those from Addition
                // on take two, e.g. Addition gives 2.
                return op < OperatorType.Addition ? 1 : 2;
            }
        }

        /// <summary>
        /// True when Item2 is used: two or three operands.
        /// </summary>
        public bool IsTwoParam
        {
            get { return ParamCount >= 2; }
        }

        /// <summary>
        /// Works out ReturnType and the operation from the operands as they are, for a node whose
        /// operands were just set (the loader passes true). Operands are never replaced here.
        /// </summary>
        public void SelfValidate(bool keepItems)
        {
            // Resolves at once without setting validChecked, so a later Validate still visits the
            // children and resolves again.
            valid = Resolve();
        }

        public override void Validate()
        {
            // Children first, so every operand's ReturnType is settled before Build reads it.
            base.Validate();
            // Resolves once per check: later calls do nothing until ResetValidCheck clears
            // validChecked, and a node that was never constructed is not resolved.
            if (constructed && !validChecked)
            {
                valid = Resolve();
                validChecked = true;
            }
        }

        private bool Resolve()
        {
            // Cleared first so a failed resolve leaves no stale delegate and ReturnType back at
            // object.
            run = null;
            ReturnType = typeof(object);
            try
            {
                Expression body = Build();
                if (body == null)
                {
                    return false;
                }
                // Boxing to object gives one delegate type for every operator, while ReturnType
                // keeps the real static type.
                run = Expression.Lambda<Func<object>>(Expression.Convert(body, typeof(object))).Compile();
                ReturnType = body.Type;
                return true;
            }
            catch (ArgumentException)
            {
                // The Expression factories throw these when types don't fit, e.g. a non-bool ?:
                // test or an operator undefined for the operand types; either one just marks the
                // node invalid.
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private Expression Build()
        {
            switch (op)
            {
                case OperatorType.FieldAccess:
                case OperatorType.StaticFieldAccess:
                    return Member();
                case OperatorType.FieldAccessAssign:
                case OperatorType.StaticFieldAccessAssign:
                    MemberExpression target = Member();
                    // Item3's static type must be assignable to the member's type: a string into
                    // an object field passes, an object into a string field does not.
                    if (target == null || !target.Type.IsAssignableFrom(Item3.ReturnType))
                    {
                        return null;
                    }
                    // An assignment expression yields the assigned value, so ReturnType becomes
                    // the member's type.
                    return Expression.Assign(target, Expression.Convert(Operand(Item3), target.Type));
                case OperatorType.TypeCast:
                    Type castType = DataNode.AsType(Item2);
                    // Item2 must yield a Type; a cast with no conversion defined throws and leaves
                    // the node invalid.
                    return castType == null ? null : Expression.Convert(Operand(Item1), castType);
                case OperatorType.Condition:
                    Type t2 = Item2.ReturnType, t3 = Item3.ReturnType;
                    // The branch type is whichever of the two accepts the other: string and object
                    // give object, while int and long give null, since neither is assignable from
                    // the other.
                    Type t = t2.IsAssignableFrom(t3) ? t2 : t3.IsAssignableFrom(t2) ? t3 : null;
                    if (t == null)
                    {
                        return null;
                    }
                    // Item1 must have ReturnType bool, otherwise Expression.Condition throws
                    // ArgumentException.
                    return Expression.Condition(Operand(Item1), Expression.Convert(Operand(Item2), t), Expression.Convert(Operand(Item3), t));
            }
            if (op < OperatorType.Addition)
            {
                return null;
            }
            // Indexed by offset from Addition, so Addition itself maps to entry 0, Add.
            ExpressionType et = exprTypes[op - OperatorType.Addition];
            if (ParamCount == 1)
            {
                return Unary(et, Operand(Item1));
            }
            return Binary(et, Operand(Item1), Operand(Item2));
        }

        /// <summary>
        /// Item2 names a public field or property; Item1 is the instance, or a Type literal for the
        /// static forms. A struct instance is reached inside its box, so assigning to a variable's
        /// struct changes the value the variable holds.
        /// </summary>
        private MemberExpression Member()
        {
            string name = DataNode.AsString(Item2);
            if (op == OperatorType.StaticFieldAccess || op == OperatorType.StaticFieldAccessAssign)
            {
                MemberInfo sm = FindMember(DataNode.AsType(Item1), name, BindingFlags.Static | BindingFlags.FlattenHierarchy);
                // A null instance expression makes the access static.
                return sm == null ? null : Expression.MakeMemberAccess(null, sm);
            }
            Type type = Item1.ReturnType;
            MemberInfo m = FindMember(type, name, BindingFlags.Instance);
            if (m == null)
            {
                return null;
            }
            // Embeds the Item1 node itself and calls its Invoke when the delegate runs, giving an
            // object to unbox or cast.
            Expression obj = Expression.Call(Expression.Constant(Item1), invokeMethod);
            return Expression.MakeMemberAccess(type.IsValueType ? Expression.Unbox(obj, type) : Expression.Convert(obj, type), m);
        }

        private Expression Binary(ExpressionType et, Expression a, Expression b)
        {
            Type ta = a.Type, tb = b.Type;
            if (et == ExpressionType.AndAlso || et == ExpressionType.OrElse)
            {
                // && and || go straight to MakeBinary, which keeps the short-circuit and needs
                // bool operands or a type with the matching operators.
                return Expression.MakeBinary(et, a, b);
            }
            if (et == ExpressionType.Add && (ta == typeof(string) || tb == typeof(string)))
            {
                return Expression.Call(concatMethod, Expression.Convert(a, typeof(object)), Expression.Convert(b, typeof(object)));
            }
            Type num = Promote(ta, tb);
            if (num != null)
            {
                bool shift = et == ExpressionType.LeftShift || et == ExpressionType.RightShift;
                // Shifts keep the left operand's own promoted type and take an int count, so a
                // byte shifted by a long becomes int shifted by int, where the other operators
                // would take both to long.
                return Expression.MakeBinary(et, Expression.Convert(a, shift ? Promote(ta, ta) : num), Expression.Convert(b, shift ? typeof(int) : num));
            }
            // Same-type enums work on their underlying type: &, | and ^ give an underlying-type
            // result that is cast back to the enum, while comparisons give bool and stay bool.
            if (ta.IsEnum && ta == tb)
            {
                Type u = Enum.GetUnderlyingType(ta);
                Expression e = Expression.MakeBinary(et, Expression.Convert(a, u), Expression.Convert(b, u));
                return e.Type == u ? Expression.Convert(e, ta) : e;
            }
            // The name is op_ followed by the OperatorType name, e.g. op_Addition, and a's methods
            // are searched before b's.
            MethodInfo method = FindOperator("op_" + op, ta, tb);
            if (method != null)
            {
                return Expression.MakeBinary(et, a, b, false, method);
            }
            // Types without an equality operator still compare, boxed, through object.Equals, so
            // reference types fall back to their Equals override.
            if (et == ExpressionType.Equal || et == ExpressionType.NotEqual)
            {
                Expression eq = Expression.Call(equalsMethod, Expression.Convert(a, typeof(object)), Expression.Convert(b, typeof(object)));
                return et == ExpressionType.Equal ? eq : Expression.Not(eq);
            }
            // Last resort: MakeBinary either finds an operator itself or throws
            // InvalidOperationException, which Resolve turns into an invalid node.
            return Expression.MakeBinary(et, a, b);
        }

        private static Expression Unary(ExpressionType et, Expression a)
        {
            Type t = a.Type;
            if (et == ExpressionType.Not)
            {
                // Not on an integer would be ~, so ! takes bool only.
                return t == typeof(bool) ? Expression.Not(a) : null;
            }
            if (Promote(t, t) != null)
            {
                // Numbers are promoted first, so negating a byte gives an int, as in C#.
                return Expression.MakeUnary(et, Expression.Convert(a, Promote(t, t)), null);
            }
            if (t.IsEnum && et == ExpressionType.OnesComplement)
            {
                // ~ on an enum flips the bits of its underlying value and casts back, so
                // ReturnType stays the enum.
                return Expression.Convert(Expression.OnesComplement(Expression.Convert(a, Enum.GetUnderlyingType(t))), t);
            }
            return Expression.MakeUnary(et, a, null);
        }

        /// <summary>
        /// Common type of two numbers: double, then float, then long (for long, ulong and uint),
        /// else int. Null when either is not a number (bool, char and enums are not).
        /// </summary>
        private static Type Promote(Type a, Type b)
        {
            TypeCode ca = Type.GetTypeCode(a), cb = Type.GetTypeCode(b);
            // The TypeCode range SByte to Double covers the integral types, float and double;
            // char, bool and decimal fall outside it, and enums are excluded even though their
            // TypeCode is that of their underlying type.
            if (a.IsEnum || b.IsEnum || ca < TypeCode.SByte || ca > TypeCode.Double || cb < TypeCode.SByte || cb > TypeCode.Double)
            {
                return null;
            }
            // The larger code marks the wider operand: int with uint takes UInt32, which gives
            // long, and short with byte takes Int16, which gives int.
            TypeCode c = ca > cb ? ca : cb;
            if (c == TypeCode.Double)
            {
                return typeof(double);
            }
            if (c == TypeCode.Single)
            {
                return typeof(float);
            }
            return c >= TypeCode.UInt32 ? typeof(long) : typeof(int);
        }

        private static MethodInfo FindOperator(string name, Type a, Type b)
        {
            foreach (Type owner in new Type[] { a, b })
            {
                foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    // The first method whose name matches and whose two parameters accept a and b
                    // in that order wins.
                    if (m.Name == name && ps.Length == 2 && ps[0].ParameterType.IsAssignableFrom(a) && ps[1].ParameterType.IsAssignableFrom(b))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        private static MemberInfo FindMember(Type type, string name, BindingFlags flags)
        {
            if (type == null || name == null)
            {
                return null;
            }
            MemberInfo[] members = type.GetMember(name, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | flags);
            // Only the first public field or property found with that name is used.
            return members.Length > 0 ? members[0] : null;
        }

        private static Expression Operand(CommandNode node)
        {
            // The object result is unboxed or cast back to the operand's static type, so the tree
            // is typed by ReturnType while the value is still computed at run time.
            return Expression.Convert(Expression.Call(Expression.Constant(node), invokeMethod), node.ReturnType);
        }

        public override object Invoke()
        {
            // Null until Validate has resolved the node.
            return run == null ? null : run();
        }

        public override IEnumerable<BaseNode> Children
        {
            get
            {
                // Item1 is always listed; the base class methods skip it when null.
                yield return Item1;
                if (IsTwoParam)
                {
                    yield return Item2;
                }
                if (ParamCount == 3)
                {
                    yield return Item3;
                }
            }
        }

        public override RefType NodeType
        {
            get { return RefType.Operator; }
        }

        public override void Construct()
        {
            constructed = true;
        }

        public override CommandNode Clone()
        {
            // The copy takes op and ReturnType but not the compiled delegate, so its Invoke
            // returns null until it is validated on its own.
            OperatorNode res = new OperatorNode(program);
            res.constructed = true;
            res.validChecked = false;
            res.ReturnType = ReturnType;
            res.op = op;
            // Operands are cloned deeply, only as many as the operator uses.
            res.Item1 = Item1.Clone();
            if (IsTwoParam)
            {
                res.Item2 = Item2.Clone();
            }
            if (ParamCount == 3)
            {
                res.Item3 = Item3.Clone();
            }
            return res;
        }
    }
}
