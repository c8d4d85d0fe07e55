/*
 * Holds a program as a tree of statement and expression nodes plus a table of named variables,
 * flattens both into per-kind record lists for Unity serialization, and rebuilds them on load.
 * OnBeforeSerialize clears every record list and walks each variable and then Root through
 * SerializeNode, which appends one record per node and returns a (Type, Index) ref;
 * OnAfterDeserialize follows those refs back through DeserializeNode to recreate Variables and
 * Root. Awake calls Init, which creates the local-variable stacks and validates Root; Root runs
 * only once it has been validated. Each Invoke overload clears the break, leave and continue
 * flags, writes its argument into a fixed variable name ("t", "s", "b", "i", "Target" or "val"),
 * and runs Root. The remaining accessors read and write Variables by name, and most do nothing or
 * return a type default when the name is missing or its DataType does not match.
 */
namespace BelteMex.ProgramTool.Command
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Serialization;
	using SLua;
	using System;
	using System.IO;
	using BelteMex.Tween;

	/// <summary>
	/// Define the default updating actions
	/// </summary>
	public enum UpdateMode
	{
		/// <summary>
		/// None update(You should call Invoke by yourself to enable)
		/// </summary>
		None,

		/// <summary>
		/// Update on Start()
		/// </summary>
		Start  = 0x1,

		/// <summary>
		/// Update on Update()
		/// </summary>
		Update = 0x2,

		/// <summary>
		/// Update on FixedUpdate()
		/// </summary>
		FixedUpdate = 0x4,

		/// <summary>
		/// Update on LateUpdate()
		/// </summary>
		LateUpdate = 0x8
	}

	/// <summary>
	/// Main contain the control commands
	/// </summary>
	[CustomLuaClass(Inclusive = true), ExecuteInEditMode]
	public class ObjectCommand : MonoBehaviour,
		PropertyDrawerLib.IAnotherNameComponent,
		ISerializationCallbackReceiver,
		ICommandProgram, IVariableCollection
	{
		/// <summary>
		/// Flat tables for expression nodes, one entry per serialized node; a CommandRef's Type
		/// selects the table and its Index selects the entry, and each entry stores the same number
		/// in its own Index field.
		/// </summary>
		public List<MethodValue>      MethodRecords;
		public List<DataValue>        DataRecords;
		/// <summary>
		/// ListRecords is not addressed by a ref: a list DataValue stores its ListRecords index as
		/// text in StrValue.
		/// </summary>
		public List<ListValue>        ListRecords;
		public List<OperatorValue>    OperatorRecords;
		public List<VariableValue>    VariableRecords;
		public List<VariableItem>     VariableItemRecords;
		public List<ControlValue>     ControlRecords;
		public List<ConstructorValue> ConstructorRecords;

		/// <summary>
		/// Flat tables for statement nodes, addressed by StatementRef in the same way as the
		/// expression tables.
		/// </summary>
		public List<ActionValue>        ActionRecords;
		public List<OperationValue>     OperationRecords;
		public List<StatementListValue> StatementListRecords;

		/// <summary>
		/// Entry ref for the top statement; rewritten by OnBeforeSerialize and followed by
		/// OnAfterDeserialize to rebuild Root.
		/// </summary>
		public StatementRef RootID;

		/// <summary>
		/// Shown in the inspector label built by AnotherName; an empty or null value gives the
		/// plain label.
		/// </summary>
		public string       CommandName;
		public bool         UseEnumMask;
		/// <summary>
		/// Bit mask tested with &amp; by Start, Update, FixedUpdate and LateUpdate: None is 0, so
		/// no callback invokes; Start=1, Update=2, FixedUpdate=4, LateUpdate=8, and a value of 0x3
		/// runs on Start and then on every Update.
		/// </summary>
		public UpdateMode   UpdateMode;

		/// <summary>
		/// Writes one expression node and its subtree into the record tables and returns the ref
		/// that locates it. The record is added before the children are walked, so its index is
		/// fixed first and children take higher indexes in their own tables; for an operator whose
		/// Item1 is another operator, the outer one takes OperatorRecords[0] and the inner one [1].
		/// </summary>
		private CommandRef SerializeNode(CommandNode node)
		{
			CommandRef newRef = new CommandRef();
			newRef.Type = node.NodeType;
			switch (newRef.Type)
			{
			case RefType.Data:
				var data = node as DataNode;
				var eData = new DataValue();
				// Types are stored as assembly-qualified names so that Type.GetType can resolve
				// them again on load.
				eData.ReturnType = data.ReturnType.AssemblyQualifiedName;
				newRef.Index = DataRecords.Count;
				eData.Index = newRef.Index;
				DataRecords.Add(eData);
				eData.DataType = data.DataType;
				eData.Value = data.Value;
				
				// A list keeps its element refs in a separate ListValue, and StrValue holds that
				// entry's ListRecords index as a decimal string.
				if(eData.DataType == DataType.IList)
				{
					var listData = new ListValue();
					listData.List = new CommandRef[data.List.Count];
					for (int i = 0; i < listData.List.Length; ++i)
					{
						listData.List[i] = SerializeNode(data.List[i]);
					}
					// Count is read only after the elements have been serialized, so nested lists
					// are already in ListRecords; for a list holding one inner list, the inner one
					// is added at 0 and the outer one gets StrValue "1" and is added at 1.
					eData.StrValue = ListRecords.Count.ToString();
					eData.ReturnType = data.ReturnType.AssemblyQualifiedName;
					ListRecords.Add(listData);
				}
				break;
			case RefType.Operator:
				var opNode = node as OperatorNode;
				var opValue = new OperatorValue();
				opValue.ReturnType = opNode.ReturnType.AssemblyQualifiedName;
				newRef.Index = OperatorRecords.Count;
				opValue.Index = newRef.Index;
				OperatorRecords.Add(opValue);
				opValue.Operator = opNode.Operator;
				
				// Item1 is always written, Item2 only when IsTwoParam is set and Item3 only when
				// ParamCount is 3; DeserializeNode applies the same two tests after restoring
				// Operator, so the slots written here must match what those tests report for the
				// restored node.
				opValue.Item1 = SerializeNode(opNode.Item1);
				if (opNode.IsTwoParam)
				{
					opValue.Item2 = SerializeNode(opNode.Item2);
				}
				if(opNode.ParamCount == 3)
				{
					opValue.Item3 = SerializeNode(opNode.Item3);
				}
				break;
			case RefType.Method:
				var methodNode = node as MethodNode;
				var methodValue = new MethodValue();
				methodValue.ReturnType = methodNode.ReturnType.AssemblyQualifiedName;
				newRef.Index = MethodRecords.Count;
				methodValue.Index = newRef.Index;
				MethodRecords.Add(methodValue);
				// The target expression is always serialized; when DataNode.AsType finds a type in
				// it, the call is recorded as static, otherwise as an instance call.
				methodValue.ObjectRef = SerializeNode(methodNode.Object);
				var paramType = DataNode.AsType(methodNode.Object);
				if(paramType == null)
				{
					paramType = methodNode.Object.ReturnType;
					methodValue.Static = false;
				}
				else
				{
					methodValue.Static = true;
				}
				// There are three cases. A bound method stores its signature text and parameters;
				// an unbound node marked Missing keeps its remembered full name, generic arguments
				// and parameters so it can be rebound later; any other unbound node stores an
				// empty name and leaves the parameter and generic arrays unset.
				var method = methodNode.Method;
				if(method == null)
				{
					if(methodNode.Missing)
					{
						methodValue.MethodFullName = methodNode.MissingFullname;
						methodValue.GenericTypes = new string[methodNode.GenericTypes.Count];
						// Generic arguments that are null are stored as empty strings, so the
						// array length always equals GenericTypes.Count.
						for (int i = 0; i < methodValue.GenericTypes.Length; ++i)
						{
							if(methodNode.GenericTypes[i] != null)
								methodValue.GenericTypes[i] = methodNode.GenericTypes[i].AssemblyQualifiedName;
							else
								methodValue.GenericTypes[i] = String.Empty;
						}
						methodValue.ParametrRef = new CommandRef[methodNode.Parameters.Count];
						var parametr = methodValue.ParametrRef;
						for (int i = 0; i < parametr.Length; ++i)
						{
							parametr[i] = SerializeNode(methodNode.Parameters[i]);
						}
					}
					else
					{
						methodValue.MethodFullName = String.Empty;
					}
				}
				else
				{
					// For a generic method the open definition's text is stored, so Bind can find
					// it by name; the type arguments are saved separately and closed again by
					// MakeGeneric on load.
					if(method.IsGenericMethod)
					{
						if(method.IsGenericMethodDefinition)
						{
							methodValue.MethodFullName = method.ToString();
						}
						else
						{
							methodValue.MethodFullName = method.GetGenericMethodDefinition().ToString();
						}
						methodValue.GenericTypes = new string[methodNode.GenericTypes.Count];
						for (int i = 0; i < methodValue.GenericTypes.Length; ++i)
						{
							if(methodNode.GenericTypes[i] != null)
								methodValue.GenericTypes[i] = methodNode.GenericTypes[i].AssemblyQualifiedName;
							else
								methodValue.GenericTypes[i] = String.Empty;
						}
					}
					else
					{
						methodValue.MethodFullName = method.ToString();
					}

					// Parameters are written in order, and DeserializeNode adds them back in the
					// same order.
					methodValue.ParametrRef = new CommandRef[methodNode.Parameters.Count];
					var parametr = methodValue.ParametrRef;
					for (int i = 0; i < parametr.Length; ++i)
					{
						parametr[i] = SerializeNode(methodNode.Parameters[i]);
					}
				}
				break;
			case RefType.Constructor:
				var conNode = node as ConstructorNode;
				var conValue = new ConstructorValue();
				conValue.ReturnType = conNode.ReturnType.AssemblyQualifiedName;
				newRef.Index = ConstructorRecords.Count;
				conValue.Index = newRef.Index;
				ConstructorRecords.Add(conValue);
				// Generic constructed types are reduced to their open definition plus a list of
				// argument names, the same scheme used for generic methods.
				if(conNode.Type.IsGenericType)
				{
					if(conNode.Type.IsGenericTypeDefinition)
					{
						conValue.Type = conNode.Type.AssemblyQualifiedName;
					}
					else
					{
						conValue.Type = conNode.Type.GetGenericTypeDefinition().AssemblyQualifiedName;
					}
					conValue.GenericTypes = new string[conNode.GenericTypes.Count];
					for (int i = 0; i < conValue.GenericTypes.Length; ++i)
					{
						if (conNode.GenericTypes[i] != null)
							conValue.GenericTypes[i] = conNode.GenericTypes[i].AssemblyQualifiedName;
						else
							conValue.GenericTypes[i] = String.Empty;
					}
				}
				else
				{
					conValue.Type = conNode.Type.AssemblyQualifiedName;
				}
				var constructor = conNode.Constructor;
				// Constructor binding follows the same three cases as methods: bound, Missing with
				// its remembered name and parameters, or neither, with an empty name and no
				// parameters.
				if(constructor == null)
				{
					if(conNode.Missing)
					{
						conValue.ConstructorFullName = conNode.MissingFullname;
						conValue.ParametrRef = new CommandRef[conNode.Parameters.Count];
						var parametr = conValue.ParametrRef;
						for (int i = 0; i < parametr.Length; ++i)
						{
							parametr[i] = SerializeNode(conNode.Parameters[i]);
						}
					}
					else
					{
						conValue.ConstructorFullName = String.Empty;
					}
				}
				else
				{
					conValue.ConstructorFullName = constructor.ToString();
					
					conValue.ParametrRef = new CommandRef[conNode.Parameters.Count];
					var parametr = conValue.ParametrRef;
					for (int i = 0; i < parametr.Length; ++i)
					{
						parametr[i] = SerializeNode(conNode.Parameters[i]);
					}
				}
				break;
			case RefType.Variable:
				var varNode = node as VariableNode;
				var varValue = new VariableValue();
				varValue.ReturnType = varNode.ReturnType.AssemblyQualifiedName;
				// A variable node stores only its name and IsSet flag; the assigned expression is
				// written only when IsSet is true.
				newRef.Index = VariableRecords.Count;
				varValue.Index = newRef.Index;
				VariableRecords.Add(varValue);
				varValue.Name = varNode.Name;
				varValue.IsSet = varNode.IsSet;
				if (varValue.IsSet)
				{
					varValue.ValueToSetRef = SerializeNode(varNode.ValueToSet);
				}
				break;
			}
			return newRef;

		}

		/// <summary>
		/// Writes one statement node and its subtree and returns its ref; a NodeType outside the
		/// four handled kinds throws InvalidDataException.
		/// </summary>
		private StatementRef SerializeNode(StatementNode node)
		{
			StatementRef newRef = new StatementRef();
			newRef.Type = node.NodeType;
			switch (newRef.Type)
			{
			case StatementType.Action:
				var actNode = node as ActionNode;
				var actValue = new ActionValue();
				newRef.Index = ActionRecords.Count;
				actValue.Index = newRef.Index;
				ActionRecords.Add(actValue);
				actValue.Action = SerializeNode(actNode.Action);
				break;
			case StatementType.Operation:
				var opNode = node as OperationNode;
				var opValue = new OperationValue();
				newRef.Index = OperationRecords.Count;
				opValue.Index = newRef.Index;
				OperationRecords.Add(opValue);
				opValue.Type = opNode.Operation;
				// If, WhileLoop and DoWhile store a condition and a body; IfElse adds an else
				// body; ForEach also keeps the loop item's name. Any other operation kind stores
				// only its Type.
				switch (opNode.Operation)
				{
				case OperationType.If:
				case OperationType.WhileLoop:
				case OperationType.DoWhile:
					opValue.Condition = SerializeNode(opNode.Condition);
					opValue.Actions = SerializeNode(opNode.Actions);
					break;
				case OperationType.IfElse:
					opValue.Condition = SerializeNode(opNode.Condition);
					opValue.Actions = SerializeNode(opNode.Actions);
					opValue.ElseActions = SerializeNode(opNode.ElseActions);
					break;
				case OperationType.ForEach:
					opValue.ForeachItemName = opNode.ForeachItemName;
					opValue.Condition = SerializeNode(opNode.Condition);
					opValue.Actions = SerializeNode(opNode.Actions);
					break;
				case OperationType.Switch:
					opValue.Condition = SerializeNode(opNode.Condition);
					// The switch entries go into the array in the enumeration order of
					// SwitchItems, and i tracks the slot for each one.
					int i = 0;
					opValue.SwitchItems = new SwitchItemValue[opNode.SwitchItems.Count];
					foreach(var switchItem in opNode.SwitchItems)
					{
						var switchItemValue = new SwitchItemValue();
						opValue.SwitchItems[i] = switchItemValue;
						switchItemValue.Key = switchItem.Key;
						switchItemValue.Actions = SerializeNode(switchItem.Value);
						++i;
					}
					break;
				default:
					break;
				}
				break;
			case StatementType.StatementList:
				var staListNode = node as StatementListNode;
				var staListValue = new StatementListValue();
				newRef.Index = StatementListRecords.Count;
				staListValue.Index = newRef.Index;
				StatementListRecords.Add(staListValue);
				staListValue.Actions = new StatementRef[staListNode.Statements.Count];
				for (int i = 0; i < staListValue.Actions.Length; ++i)
				{
					staListValue.Actions[i] = SerializeNode(staListNode.Statements[i]);
				}
				break;
			case StatementType.Control:
				var ctrlNode = node as ControlNode;
				var ctrlValue = new ControlValue();
				newRef.Index = ControlRecords.Count;
				ctrlValue.Index = newRef.Index;
				ControlRecords.Add(ctrlValue);
				// A control statement carries no children, only its Type.
				ctrlValue.Type = ctrlNode.Type;
				break;
			default:
				throw new InvalidDataException("Invalid node type on SerializeNode()");
			}
			return newRef;
		}

		/// <summary>
		/// Rebuilds an expression node from the table chosen by val.Type at val.Index, recursing
		/// through child refs. Every node is created with this component as its owner, and
		/// SerializeIndex records which entry it came from.
		/// </summary>
		private CommandNode DeserializeNode(CommandRef val)
		{
			CommandNode node = null;
			switch (val.Type)
			{
			case RefType.Data:
				DataNode dataNode = new DataNode(this);
				var dataValue = DataRecords[val.Index];
				dataNode.DataType = dataValue.DataType;
				if(dataValue.DataType == DataType.IList)
				{
					// StrValue is parsed back into the ListRecords index; Int32.Parse throws if
					// the text is not a number.
					var list = ListRecords[Int32.Parse(dataValue.StrValue)];
					for (int i = 0; i < list.List.Length; ++i)
					{
						dataNode.List.Add(DeserializeNode(list.List[i]));
					}
					// Only list nodes restore ReturnType here; SystemObject nodes rebuild a
					// default instance of the stored type, and every other kind takes its stored
					// Value.
					dataNode.ReturnType = Type.GetType(dataValue.ReturnType);
				}
				else if(dataValue.DataType == DataType.SystemObject)
				{
					dataNode.DefaultSystemObject(Type.GetType(dataValue.ReturnType));
				} else
				{
					dataNode.SetValueOnDeserialize(dataValue.Value);
				}
				node = dataNode;
				break;
			case RefType.Operator:
				OperatorNode opNode = new OperatorNode(this);
				var opValue = OperatorRecords[val.Index];
				// Operator is assigned first because IsTwoParam and ParamCount are read right
				// after it to decide which items to restore; SelfValidate runs once all items are
				// in place.
				opNode.Operator = opValue.Operator;
			    opNode.Item1 = DeserializeNode(opValue.Item1);
				if(opNode.IsTwoParam)
					opNode.Item2 = DeserializeNode(opValue.Item2);
				if (opNode.ParamCount == 3)
					opNode.Item3 = DeserializeNode(opValue.Item3);
				opNode.SelfValidate(true);
				node = opNode;
				break;
			case RefType.Method:
				MethodNode methodNode = new MethodNode(this);
				var methodValue = MethodRecords[val.Index];
				// The target object is restored before Bind, and Bind resolves the stored full
				// name; if the method is generic, its type arguments are added and MakeGeneric is
				// run before Method is read again.
				methodNode.Object = DeserializeNode(methodValue.ObjectRef);
				methodNode.Bind(methodValue.MethodFullName);
				var method = methodNode.Method;
				if (method != null)
				{
					if(method.IsGenericMethod)
					{
						for (int i = 0; i < methodValue.GenericTypes.Length; ++i)
						{
							methodNode.GenericTypes.Add(Type.GetType(methodValue.GenericTypes[i]));
						}
						methodNode.MakeGeneric();
						method = methodNode.Method;
					}

					// Parameters are added only after any generic closing, so they attach to the
					// final method.
					for (int i = 0; i < methodValue.ParametrRef.Length; ++i)
					{
						methodNode.Parameters.Add(DeserializeNode(methodValue.ParametrRef[i]));
					}
				}
				else
				{
					if(methodNode.Missing)
					{
						for (int i = 0; i < methodValue.GenericTypes.Length; ++i)
						{
							methodNode.GenericTypes.Add(Type.GetType(methodValue.GenericTypes[i]));
						}
						for (int i = 0; i < methodValue.ParametrRef.Length; ++i)
						{
							methodNode.Parameters.Add(DeserializeNode(methodValue.ParametrRef[i]));
						}
					}
				}
				// Construct runs in every case, including when the method stayed unbound and not
				// Missing, which leaves it with no parameters.
				methodNode.Construct();
				node = methodNode;
				break;
			case RefType.Constructor:
				ConstructorNode conNode = new ConstructorNode(this);
				var conValue = ConstructorRecords[val.Index];
				conNode.Type = Type.GetType(conValue.Type);
				// A generic type is closed from its stored arguments by MakeGeneric; a plain type
				// becomes the node's ReturnType directly. Bind runs only after this.
				if(conNode.Type.IsGenericType)
				{
					for (int i = 0; i < conValue.GenericTypes.Length; ++i)
					{
						conNode.GenericTypes.Add(Type.GetType(conValue.GenericTypes[i]));
					}
					conNode.MakeGeneric();
				}
				else
				{
					conNode.ReturnType = conNode.Type;
				}
				conNode.Bind(conValue.ConstructorFullName);
				var constructor = conNode.Constructor;
				if (constructor != null)
				{
					for (int i = 0; i < conValue.ParametrRef.Length; ++i)
					{
						conNode.Parameters.Add(DeserializeNode(conValue.ParametrRef[i]));
					}
				}
				else
				{
					if(conNode.Missing)
					{
						for (int i = 0; i < conValue.ParametrRef.Length; ++i)
						{
							conNode.Parameters.Add(DeserializeNode(conValue.ParametrRef[i]));
						}
					}
				}
				conNode.Construct();
				node = conNode;
				break;
			case RefType.Variable:
				VariableNode varNode = new VariableNode(this);
				var varValue = VariableRecords[val.Index];
				varNode.Name = varValue.Name;
				varNode.IsSet = varValue.IsSet;
				if(varNode.IsSet)
				{
					varNode.ValueToSet = DeserializeNode(varValue.ValueToSetRef);
				}
				node = varNode;
				break;
			}
			node.SerializeIndex = val.Index;
			return node;
		}

		/// <summary>
		/// Rebuilds a statement node from its table by ref, mirroring SerializeNode(StatementNode);
		/// an unknown Type throws InvalidDataException.
		/// </summary>
		private StatementNode DeserializeNode(StatementRef val)
		{
			StatementNode node = null;
			switch (val.Type)
			{
			case StatementType.Action:
				ActionNode actNode = new ActionNode(this);
				var actVal = ActionRecords[val.Index];
				actNode.Action = DeserializeNode(actVal.Action);
				node = actNode;
				break;
			case StatementType.Operation:
				OperationNode opNode = new OperationNode(this);
				var opVal = OperationRecords[val.Index];
				opNode.Operation = opVal.Type;
				switch (opNode.Operation)
				{
				case OperationType.If:
				case OperationType.WhileLoop:
				case OperationType.DoWhile:
					opNode.Condition = DeserializeNode(opVal.Condition);
					opNode.Actions = DeserializeNode(opVal.Actions);
					break;
				case OperationType.IfElse:
					opNode.Condition = DeserializeNode(opVal.Condition);
					opNode.Actions = DeserializeNode(opVal.Actions);
					opNode.ElseActions = DeserializeNode(opVal.ElseActions);
					break;
				case OperationType.ForEach:
					opNode.ForeachItemName = opVal.ForeachItemName;
					opNode.Condition = DeserializeNode(opVal.Condition);
					opNode.Actions = DeserializeNode(opVal.Actions);
					break;
				case OperationType.Switch:
					opNode.Condition = DeserializeNode(opVal.Condition);
					for (int i = 0; i < opVal.SwitchItems.Length; ++i)
					{
						// Switch branches are stored back through the key indexer, so if a key
						// appears twice, the later entry replaces the earlier one.
						opNode.SwitchItems[opVal.SwitchItems[i].Key] = DeserializeNode(opVal.SwitchItems[i].Actions);
					}
					break;
				default:
					break;
				}
				node = opNode;
				break;
			case StatementType.StatementList:
				StatementListNode staListNode = new StatementListNode(this);
				var staListVal = StatementListRecords[val.Index];
				for (int i = 0; i < staListVal.Actions.Length; ++i)
				{
					staListNode.Statements.Add(DeserializeNode(staListVal.Actions[i]));
				}
				node = staListNode;
				break;
			case StatementType.Control:
				var ctrlNode = new ControlNode(this);
				var ctrlValue = ControlRecords[val.Index];
				ctrlNode.Type = ctrlValue.Type;
				node = ctrlNode;
				break;
			default:
				throw new InvalidDataException("Invalid node type on DeserializeNode()");
			}
			node.SerializeIndex = val.Index;
			return node;
		}

		/// <summary>
		/// Live program tree: rebuilt from RootID after deserialization, created as a default
		/// ActionNode before serialization if it is null, and run by every Invoke.
		/// </summary>
		public StatementNode Root;
		/// <summary>
		/// Named program variables, persisted through VariableItemRecords; most accessors below
		/// look names up here and return a default when a name is missing.
		/// </summary>
		public Dictionary<string, DataNode> Variables;

		/// <summary>
		/// A stack of values per name, used for nested scopes; it is created only in Init, so
		/// PushLocal, PopLocal, GetLocal and ClearLocalVariableCache need Init to have run first.
		/// </summary>
		private Dictionary<string, Stack> LocalVariables;

		#region BelteMex.PropertyDrawerLib.IAnotherNameComponent implementation

		/// <summary>
		/// Inspector label, for example "ObjectCommand(Door)" when CommandName is "Door".
		/// </summary>
		public string AnotherName
		{
			get
			{
				if(string.IsNullOrEmpty(CommandName))
				{
					return "ObjectCommand";
				}
				else
				{
					return "ObjectCommand(" + CommandName + ")";
				}
			}
		}

		#endregion

		#region ISerializationCallbackReceiver implementation
		/// <summary>
		/// Passed by ref so that a null list field can be replaced by a new empty list that later
		/// Add calls can use.
		/// </summary>
		private void clearRecords<T>(ref List<T> list)
		{
			if (list == null)
				list = new List<T>();
			list.Clear();
		}
		/// <summary>
		/// Variables are restored before Root; Dictionary.Add throws if two records share a name,
		/// and a record that does not rebuild as a DataNode is stored as null.
		/// </summary>
		public void OnAfterDeserialize()
		{
			if (Variables == null)
				Variables = new Dictionary<string, DataNode>();
			Variables.Clear();
			foreach (var item in VariableItemRecords)
			{
				Variables.Add(item.Name, DeserializeNode(item.Data) as DataNode);
			}
			Root = DeserializeNode(RootID);
		}

		/// <summary>
		/// Each call rebuilds every record list from scratch, so the tables hold only nodes
		/// reachable from Variables and Root.
		/// </summary>
		public void OnBeforeSerialize()
		{
			if (Root == null)
				Root = new ActionNode(this).Default();

			if (Variables == null)
				Variables = new Dictionary<string, DataNode>();

			this.clearRecords(ref MethodRecords);
			this.clearRecords(ref DataRecords);
			this.clearRecords(ref ListRecords);
			this.clearRecords(ref OperatorRecords);
			this.clearRecords(ref VariableRecords);
			this.clearRecords(ref StatementListRecords);
			this.clearRecords(ref ActionRecords);
			this.clearRecords(ref OperationRecords);
			this.clearRecords(ref VariableItemRecords);
			this.clearRecords(ref ControlRecords);
			this.clearRecords(ref ConstructorRecords);

			// Variables are serialized before Root, so their nodes take the lowest indexes in each
			// table.
			foreach (var item in Variables)
			{
				VariableItemRecords.Add(new VariableItem()
				{
					Name = item.Key,
					Data = SerializeNode(item.Value)
				});
			}

			RootID = SerializeNode(Root);
		}
		#endregion

		#region IVariableCollection implementation

		/// <summary>
		/// Casts the innermost value; a missing name gives null, which throws when T is a value
		/// type.
		/// </summary>
		public T GetLocal<T>(string name)
		{ return (T)GetLocal(name); }

		[DoToLua]
		public object GetLocal(string name)
		{
			Stack stack;
			if(LocalVariables.TryGetValue(name, out stack) && stack.Count > 0)
			{
				return stack.Peek();
			}
			return null;
		}

		[DoToLua]
		public void PushLocal(string name, object value)
		{
			Stack stack;
			if (LocalVariables.TryGetValue(name, out stack))
			{
				stack.Push(value);
			}
			else
			{
				stack = new Stack();
				stack.Push(value);
				LocalVariables.Add(name, stack);
			}
		}
		[DoToLua]
		public object PopLocal(string name)
		{
			Stack stack;
			object ret = null;
			if (LocalVariables.TryGetValue(name, out stack) && stack.Count > 0)
			{
				ret = stack.Pop();
			}
			return ret;
		}

		[DoToLua]
		public void AddVariable(string name, DataType type)
		{
			var val = new DataNode(this).Default(type);
			Variables.Add(name, val);
		}

		/// <summary>
		/// Picks a storage form from DataValue.GetDataType: null becomes an Empty node, list types
		/// are copied element by element, Unknown types are wrapped as a system object, and any
		/// other type is stored directly. A duplicate name throws.
		/// </summary>
		public void AddVariable(string name, object value)
		{
			var val = new DataNode(this);
			var dataType = value == null ? DataType.Empty : DataValue.GetDataType(value.GetType());
			if (dataType == DataType.IList)
			{
				val.DefaultList(value.GetType());
				AddListToVar(val, value as IEnumerable);
			}
			else if (dataType == DataType.Unknown)
				val.DefaultSystemObject(value);
			else
				val.SetValueUnsafe(dataType, value);
			Variables.Add(name, val);
		}

		[DoToLua]
		public bool HasVariable(string name)
		{
			return Variables.ContainsKey(name);
		}

		/// <summary>
		/// These typed getters unbox the result of GetVariable directly: a missing name yields
		/// null, which throws for value types, and a type mismatch, such as an Integer variable
		/// read through GetFloat, throws InvalidCastException.
		/// </summary>
		public bool GetBool(string name)
		{
			return (bool)GetVariable(name);
		}

		public int GetInt(string name)
		{
			return (int)GetVariable(name);
		}

		public string GetString(string name)
		{
			return (string)GetVariable(name);
		}

		public UnityEngine.Object GetUnityObject(string name)
		{
			return (UnityEngine.Object)GetVariable(name);
		}

		public GameObject GetGameObject(string name)
		{
			return (GameObject)GetVariable(name);
		}

		public Transform GetTransform(string name)
		{
			return (Transform)GetVariable(name);
		}

		public float GetFloat(string name)
		{
			return (float)GetVariable(name);
		}

		public double GetDouble(string name)
		{
			return (double)GetVariable(name);
		}

		public Vector2 GetVector2(string name)
		{
			return (Vector2)GetVariable(name);
		}

		public Vector3 GetVector3(string name)
		{
			return (Vector3)GetVariable(name);
		}

		public Vector4 GetVector4(string name)
		{
			return (Vector4)GetVariable(name);
		}

		public Color GetColor(string name)
		{
			return (Color)GetVariable(name);
		}

		/// <summary>
		/// Returns null when the variable does not exist; indexing is handled by the DataNode.
		/// </summary>
		[DoToLua]
		public object GetIndexOfArray(string name, int index)
		{
			DataNode val;
			if (Variables.TryGetValue(name, out val))
				return val.GetIndexOfArray(index);
			else
				return null;
		}

		[DoToLua]
		public int GetArrayCount(string name)
		{
			DataNode val;
			if (Variables.TryGetValue(name, out val))
				return val.GetArrayCount();
			else
				return 0;
		}

		public T GetIndexOfArray<T>(string name, int index)
		{
			return (T)GetIndexOfArray(name, index);
		}

		[DoToLua]
		public void SetIndexOfArray(string name, int index, object value)
		{
			DataNode val;
			if(Variables.TryGetValue(name, out val))
			{
				val.SetIndexOfArray(index, value);
			}
		}
		#endregion

		#region Simple return type access

		#region Default accessor

		/// <summary>
		/// Return the string variable "value"
		/// </summary>
		/// <returns>The default string variable.</returns>
		public string GetDefaultStringVariable()
		{
			// Every default accessor first checks a variable named "invoke": if its Value is a
			// boxed true, the whole program runs so that "value" is current. "value" is then
			// returned only if its DataType matches; otherwise the type's default is returned.
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.String)
				return (string)val.Value;
			else
				return null;
		}

		/// <summary>
		/// Return the float variable "value"
		/// </summary>
		/// <returns>The default float variable.</returns>
		public float GetDefaultFloatVariable()
		{
			
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			// An Integer "value" of 3 does not match Float here, so this returns 0.0f rather than
			// 3.
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Float)
				return (float)val.Value;
			else
				return 0.0f;
		}

		/// <summary>
		/// Return the double variable "value"
		/// </summary>
		/// <returns>The default double variable.</returns>
		public double GetDefaultDoubleVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Double)
				return (double)val.Value;
			else
				return 0.0;
		}

		/// <summary>
		/// Return the int variable "value"
		/// </summary>
		/// <returns>The default int variable.</returns>
		public int GetDefaultIntVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Integer)
				return (int)val.Value;
			else
				return 0;
		}

		/// <summary>
		/// Return the bool variable "value"
		/// </summary>
		/// <returns>The default bool variable.</returns>
		public bool GetDefaultBoolVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Boolean)
				return (bool)val.Value;
			else
				return false;
		}

		/// <summary>
		/// Return the Unity Object variable "value"
		/// </summary>
		/// <returns>The default Unity Object variable.</returns>
		public UnityEngine.Object GetDefaultObjectVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Object)
				return (UnityEngine.Object)val.Value;
			else
				return null;
		}

		/// <summary>
		/// Return the variable "value"
		/// </summary>
		/// <returns>The default  variable.</returns>
		public object GetDefaultVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			// The one default accessor with no DataType check; it returns whatever "value" holds.
			if (Variables.TryGetValue("value", out val))
				return val.Value;
			else
				return null;
		}

		/// <summary>
		/// Return the Vector2 variable "value"
		/// </summary>
		/// <returns>The default Vector2 variable.</returns>
		public Vector2 GetDefaultVector2Variable()
		{
			DataNode val;
            if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Vector2)
				return (Vector2)val.Value;
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Return the Vector3 variable "value"
		/// </summary>
		/// <returns>The default Vector3 variable.</returns>
		public Vector3 GetDefaultVector3Variable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Vector3)
				return (Vector3)val.Value;
			else
				return Vector3.zero;
		}

		/// <summary>
		/// Return the Vector4 variable "value"
		/// </summary>
		/// <returns>The default Vector4 variable.</returns>
		public Vector4 GetDefaultVector4Variable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Vector4)
				return (Vector4)val.Value;
			else
				return Vector4.zero;
		}

		/// <summary>
		/// Return the Color variable "value"
		/// </summary>
		/// <returns>The default color variable.</returns>
		public Color GetDefaultColorVariable()
		{
			DataNode val;
			if (Variables.TryGetValue("invoke", out val))
			{
				if (true.Equals(val.Value))
					Invoke();
			}
			// new Color() is all zeros, that is, transparent black.
			if (Variables.TryGetValue("value", out val) && val.DataType == DataType.Color)
				return (Color)val.Value;
			else
				return new Color();
		}
		#endregion

		#endregion

		/// <summary>
		/// Return the variable's value as the <see cref="T"/>'s type, but you may got a cast exception 
		/// </summary>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <param name="name">Name.</param>
		[DoNotToLua]
		public T GetValue<T>(string name)
		{
			// Throws on a wrong cast rather than returning a default; a missing name gives
			// default(T).
			DataNode val;
			if (Variables.TryGetValue(name, out val))
			{
				// List variables are evaluated with Invoke and copied into an array of T's element
				// type, so a three-item list read as int[] gives an int[3]. If any element cannot
				// be stored as that type, ToArray throws.
				if (val.DataType == DataType.IList && typeof(T).IsArray)
				{
					return (T)(object)(TypedArray(val.Invoke(), typeof(T).GetElementType()));
				}
				else
				{
					return (T)val.Value;
				}
			}
			else
				return default(T);
		}

		/// <summary>
		/// Get the variable value, it will return an Object, so cannot get the enum value definitly
		/// </summary>
		/// <returns>The variable.</returns>
		/// <param name="name">Name.</param>
		[DoToLua]
		public object GetVariable(string name)
		{
			// List variables are evaluated through Invoke instead of returning the raw Value; a
			// missing name returns null.
			DataNode val;
			if (Variables.TryGetValue(name, out val))
			{
				if(val.DataType == DataType.IList)
				{
					return val.Invoke();
				}
				return val.Value;
			}
			else
				return null;
		}

		/// <summary>
		/// Gets the variable type.
		/// </summary>
		/// <returns>The variable type.</returns>
		/// <param name="name">Name.</param>
		[DoToLua]
		public DataType GetVariableType (string name)
		{
			// A missing name reports DataType.Unknown, so callers cannot tell it apart from a
			// variable whose type is unknown.
			DataNode val;
			if (Variables.TryGetValue(name, out val))
			{
				return val.DataType;
			}
			else
				return DataType.Unknown;
		}

		/// <summary>
		/// Gets the variable system type.
		/// </summary>
		/// <returns>The variable system type.</returns>
		/// <param name="name">Name.</param>
		public Type GetVariableSystemType(string name)
		{
			// A missing name reports typeof(object).
			DataNode val;
			if (Variables.TryGetValue(name, out val))
				return val.ReturnType;
			else
				return typeof(object);
		}

		/// <summary>
		/// Replaces the node's elements with a DataNode for each item of l. Null items become Empty
		/// nodes, items that are themselves lists recurse into a nested list node, Unknown types
		/// are wrapped as system objects, and all other items are stored directly.
		/// </summary>
		private void AddListToVar(DataNode data, IEnumerable l)
		{
			data.List.Clear();
			foreach(var li in l)
			{
				if(li == null)
				{
					data.List.Add(new DataNode(this).Default(DataType.Empty));
				}
				else
				{
					var valType = li.GetType();
					var currentDataType = DataValue.GetDataType(valType);
					if(currentDataType != DataType.Unknown)
					{
						var subData = new DataNode(this);
						if(currentDataType == DataType.IList)
						{
							subData.DefaultList(valType);
							AddListToVar(subData, li as IEnumerable);
						}
						else
						{
							subData.SetValueUnsafe(currentDataType, li);
						}
						data.List.Add(subData);
					}
					else
					{
						data.List.Add(new DataNode(this).DefaultSystemObject(li));
					}

				}
				
			}
		}

		/// <summary>
		/// Writes only when the variable exists and is of Object type; otherwise the call does
		/// nothing.
		/// </summary>
		[DoToLua]
		public void SetObject (string name, UnityEngine.Object val)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef) && varRef.DataType == DataType.Object)
				varRef.SetValueWithoutCheck(val);
		}

		/// <summary>
		/// Converts to whichever numeric kind the variable has: the int cast truncates toward zero,
		/// so 2.9 gives 2 and -2.9 gives -2. Variables of any other type are left unchanged.
		/// </summary>
		[DoToLua]
		public void SetNumber(string name, double num)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef))
			{
				if (varRef.DataType == DataType.Float)
					varRef.SetValueWithoutCheck((float)num);
				else if (varRef.DataType == DataType.Integer)
					varRef.SetValueWithoutCheck((int)num);
				else if(varRef.DataType == DataType.Double)
					varRef.SetValueWithoutCheck(num);
			}
		}

		[DoToLua]
		public void SetString (string name, string obj)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef) && varRef.DataType == DataType.String)
				varRef.SetValueWithoutCheck(obj);
		}

		[DoToLua]
		public void SetBool(string name, bool val)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef) && varRef.DataType == DataType.Boolean)
				varRef.SetValueWithoutCheck(val);
		}

		/// <summary>
		/// Lists are refilled from an enumerable, and a non-enumerable argument leaves them
		/// untouched. Other kinds go through SetValueAndCastType, whereas SetVariable below uses
		/// SetValueWithoutCheck.
		/// </summary>
		[DoToLua]
		public void TypeCastSetVariable(string name, object obj)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef))
			{
				if (varRef.DataType == DataType.IList)
				{
					var il = obj as IEnumerable;
					if(il != null)
					{
						AddListToVar(varRef, il);
					}
				}
				else
				{
					varRef.SetValueAndCastType(obj);
				}
			}
		}

		[DoToLua]
		public void SetVariable(string name, object obj)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef))
			{
				if(varRef.DataType == DataType.IList)
				{
					var il = obj as IEnumerable;
					if(il != null)
					{
						AddListToVar(varRef, il);
					}
				}
				else
				{
					varRef.SetValueWithoutCheck(obj);
				}
			}
		}

		/// <summary>
		/// These typed overloads write only when the variable's DataType matches exactly; for
		/// example, an int is not stored into a Float variable.
		/// </summary>
		public void SetVariable(string name, float val)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef) && varRef.DataType == DataType.Float)
			{
				varRef.SetValueWithoutCheck(val);
			}
		}

		public void SetVariable(string name, int val)
		{
			DataNode varRef;
			if (Variables.TryGetValue(name, out varRef) && varRef.DataType == DataType.Integer)
			{
				varRef.SetValueWithoutCheck(val);
			}
		}

		/// <summary>
		/// Gets all variables' name.
		/// </summary>
		/// <returns>All variables' name.</returns>
		[DoToLua]
		public string[] GetAllVariables()
		{
			// Returns a copied array in dictionary enumeration order, so later changes to
			// Variables do not affect it.
			Dictionary<string, DataNode>.KeyCollection keys = Variables.Keys;
			string[] keyStrings = new string[keys.Count];
			keys.CopyTo(keyStrings, 0);
			return keyStrings;
		}

		/// <summary>
		/// Initializes all check vold and variables' value types
		/// </summary>
		[DoToLua]
		public void Init()
		{
			// Runs only once per instance. It validates only list and Object variables, then Root.
			// Invoke runs Root only when ValidChecked and IsValid are set, so without this call
			// nothing executes.
			if (!inited)
			{
				LocalVariables = new Dictionary<string, Stack>();
				foreach (var item in Variables)
				{
					if (item.Value.DataType == DataType.IList || item.Value.DataType == DataType.Object)
					{
						item.Value.ResetValidCheck();
						item.Value.Validate();
					}
				}
				Root.ResetValidCheck();
				Root.Validate();
				inited = true;
			}
		}

		private bool inited = false;


		/// <summary>
		/// Control-flow flags set by the node code through Break, Leave and Continue and read back
		/// through the properties below. Every Invoke clears all three at entry, and the Resume
		/// methods clear them one at a time.
		/// </summary>
		private bool m_breaking, m_leaving, m_continuing;
		public void Break () { m_breaking = true; }
		public void ResumeBreak () { m_breaking = false; }
		public void Leave () { m_leaving = true; }
		public void ResumeLeave () { m_leaving = false; }
		public void Continue () { m_continuing = true; }
		public void ResumeContinue () { m_continuing = false; }
		public bool IsBreaking { get { return m_breaking; } }
		public bool IsLeaving { get { return m_leaving; } }
		public bool IsContinuing { get { return m_continuing; } }
		/// <summary>
		/// Continue is left out here, so code testing this property goes on past a continue
		/// request.
		/// </summary>
		public bool LeavingOrBreaking { get { return m_breaking || m_leaving; } }
		public bool LeavingOrBreakingOrContinuing { get { return m_continuing || m_breaking || m_leaving; } }

		/// <summary>
		/// Current update mode.
		/// </summary>
		private UpdateMode currentUpdateMode = UpdateMode.None;

		#region AnimationWork
		/// <summary>
		/// Serialized so that an animation clip can drive it; after animated properties are
		/// applied, the value is passed to Invoke(float), which writes "t".
		/// </summary>
		[SerializeField]
		private float animationValue;

		private void OnDidApplyAnimationProperties()
		{
			Invoke(animationValue);
		}
		#endregion

		/// <summary>
		/// Called on Awake()
		/// </summary>
		private void Awake ()
		{
			// The component runs in edit mode as well, so Init also runs in the editor.
			Init ();
		}

		/// <summary>
		/// Called on Start()
		/// </summary>
		private void Start ()
		{
			// currentUpdateMode is set before Invoke and is never reset, so the IsOn queries
			// report the last lifecycle phase that ran, even during later manual invokes.
			if ((UpdateMode&UpdateMode.Start) != 0)
			{
				currentUpdateMode = UpdateMode.Start;
				Invoke();
			}
		}

		/// <summary>
		/// Called on Update()
		/// </summary>
		private void Update ()
		{
			if ((UpdateMode & UpdateMode.Update) != 0)
			{
				currentUpdateMode = UpdateMode.Update;
				Invoke();
			}
		}

		/// <summary>
		/// Called on FixedUpdate()
		/// </summary>
		private void FixedUpdate ()
		{
			if ((UpdateMode & UpdateMode.FixedUpdate) != 0)
			{
				currentUpdateMode = UpdateMode.FixedUpdate;
				Invoke();
			}
		}

		/// <summary>
		/// Called on LateUpdate()
		/// </summary>
		private void LateUpdate ()
		{
			if ((UpdateMode & UpdateMode.LateUpdate) != 0)
			{
				currentUpdateMode = UpdateMode.LateUpdate;
				Invoke();
			}
		}

		/// <summary>
		/// You can use this function in lua as a native method to check the current update mode.
		/// </summary>
		/// <returns>True if it's on start.</returns>
		public bool IsOnStart()
		{
			// Stays false until Start has invoked with the Start bit set, since the mode starts as
			// None.
			return currentUpdateMode == UpdateMode.Start;
		}

		/// <summary>
		/// You can use this function in lua as a native method to check the current update mode.
		/// </summary>
		/// <returns>True if it's on update.</returns>
		public bool IsOnUpdate()
		{
			return currentUpdateMode == UpdateMode.Update;
		}

		/// <summary>
		/// You can use this function in lua as a native method to check the current update mode.
		/// </summary>
		/// <returns>True if it's on fixed update.</returns>
		public bool IsOnFixedUpdate()
		{
			return currentUpdateMode == UpdateMode.FixedUpdate;
		}

		/// <summary>
		/// You can use this function in lua as a native method to check the current update mode.
		/// </summary>
		/// <returns>True if it's on late update.</returns>
		public bool IsOnLateUpdate()
		{
			return currentUpdateMode == UpdateMode.LateUpdate;
		}
		
		/// <summary>
		/// Returns null as an object.
		/// </summary>
		public static object Null()
		{
			return null;
		}
		#region Commands Invoking

		/// <summary>
		/// Reads "t" only if it is a Float and returns 0 otherwise; setting the property runs the
		/// program with that value, through Invoke(float).
		/// </summary>
		public float AnimationValue
		{
			get
			{
				if (GetVariableType("t") == DataType.Float)
					return (float)GetVariable("t");
				return 0f;
			}
			set { Invoke(value); }
		}

		/// <summary>
		/// "state" is written only after "t" exists as a Float, and only if "state" is an Enum of
		/// RunState. If "t" is missing or of another type, neither variable is written and Root
		/// does not run.
		/// </summary>
		[DoToLua]
		public void Invoke(float t, RunState state)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("t", out val) && val.DataType == DataType.Float)
			{
				val.SetValueWithoutCheck(t);
				if (Variables.TryGetValue("state", out val) && val.DataType == DataType.Enum && val.ReturnType == typeof(RunState))
				{
					val.SetValueWithoutCheck(state);
				}
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		/// <summary>
		/// Each typed Invoke follows one pattern: clear the flags, write the argument into its
		/// fixed variable name, and run Root only if that variable exists with the matching
		/// DataType and Root has been validated.
		/// </summary>
		[DoToLua]
		public void Invoke(string s)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("s", out val) && val.DataType == DataType.String)
			{
				val.SetValueWithoutCheck(s);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void Invoke(bool b)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("b", out val) && val.DataType == DataType.Boolean)
			{
				val.SetValueWithoutCheck(b);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		/// <summary>
		/// Like the other overloads, an absent or non-Integer "i" means nothing is written and Root
		/// does not run.
		/// </summary>
		public void Invoke(int i)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("i", out val) && val.DataType == DataType.Integer)
			{
				val.SetValueWithoutCheck(i);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void InvokeTarget(UnityEngine.Object Target)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("Target", out val) && val.DataType == DataType.Object)
			{
				val.SetValueWithoutCheck(Target);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		public void Invoke(float t)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("t", out val) && val.DataType == DataType.Float)
			{
				val.SetValueWithoutCheck(t);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		/// <summary>
		/// Prefers "t" as a Float and falls back to "i" as an Integer; with only an Integer "i",
		/// 0.75 is stored as 0. If neither exists, the method returns before running Root.
		/// </summary>
		[DoToLua]
		public void Invoke(double num)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode val;
			if (Variables.TryGetValue("t", out val) && val.DataType == DataType.Float)
				val.SetValueWithoutCheck((float)num);
			else if (Variables.TryGetValue("i", out val) && val.DataType == DataType.Integer)
				val.SetValueWithoutCheck((int)num);
			else
				return;
			if (Root.ValidChecked && Root.IsValid)
			{
				Root.Invoke();
			}
		}

		/// <summary>
		/// The "val" overloads check only that the variable exists; SetValueAndCastType handles the
		/// conversion, with no DataType gate.
		/// </summary>
		[DoToLua]
		public void InvokeV2(Vector2 val)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode varref;
			if(Variables.TryGetValue("val", out varref))
			{
                varref.SetValueAndCastType(val);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void InvokeV3(Vector3 val)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode varref;
			if (Variables.TryGetValue("val", out varref))
			{
                varref.SetValueAndCastType(val);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void InvokeV4(Vector4 val)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode varref;
			if (Variables.TryGetValue("val", out varref))
			{
                varref.SetValueAndCastType(val);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void InvokeBaseEventData(UnityEngine.EventSystems.BaseEventData val)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode varref;
			if (Variables.TryGetValue("val", out varref))
			{
				varref.SetValueAndCastType(val);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void InvokeValue(object val)
		{
			m_leaving = m_breaking = m_continuing = false;
			DataNode varref;
			if (Variables.TryGetValue("val", out varref))
			{
                varref.SetValueAndCastType(val);
				if (Root.ValidChecked && Root.IsValid)
				{
					Root.Invoke();
				}
			}
		}

		[DoToLua]
		public void ClearLocalVariableCache()
		{
			LocalVariables.Clear();
		}
		/// <summary>
		/// obj is visible to the nodes as the local "obj" only while Root runs; nested calls push
		/// on top, so the innermost call's value is the one seen, and the pop afterward restores
		/// the outer one.
		/// </summary>
		[DoToLua]
		public void InvokeObject(object obj)
		{
			m_leaving = m_breaking = m_continuing = false;
			PushLocal("obj", obj);
			if (Root.ValidChecked && Root.IsValid)
			{
				Root.Invoke();
			}
			PopLocal("obj");
		}
		/// <summary>
		/// Named wrappers that forward to the matching Invoke overload.
		/// </summary>
		public void InvokeBool(bool b)
		{
			Invoke(b);
		}

		public void InvokeStr(string s)
		{
			Invoke(s);
		}

		public void InvokeInt(int i)
		{
			Invoke(i);
		}

		public void InvokeDouble(double t)
		{
			Invoke(t);
		}

		public void InvokeFloat(float t)
		{
			Invoke(t);
		}

		public void InvokeSimple()
		{
			Invoke();
		}

		[DoToLua]
		public void Invoke()
		{
            m_leaving = m_breaking = m_continuing = false;
			if (Root.ValidChecked && Root.IsValid)
			{
				Root.Invoke();
			}
		}
        #endregion

        /// <summary>
        /// Enumerates list into an ArrayList and copies it into an array of elementType; ToArray
        /// throws InvalidCastException if an item cannot be stored as that type.
        /// </summary>
        [DoNotToLua]
        public static System.Array TypedArray(object list, Type elementType)
		{
			ArrayList al = new ArrayList();
			foreach (object item in list as System.Collections.IEnumerable)
			{
				al.Add(item);
			}
			return al.ToArray(elementType);
		}

        /// <summary>
        /// Array.Copy from object[] unboxes each element into the typed array; the length equals
        /// list.Length, and a mismatched element throws.
        /// </summary>
        [DoNotToLua]
        public static System.Array TypedArray(object[] list, Type elementType)
        {
            System.Array objArr = Array.CreateInstance(elementType, list.Length);
            Array.Copy(list, objArr, objArr.Length);
            return objArr;
        }
        /// <summary>
        /// Casts each element explicitly, so the first element that is not a T throws
        /// InvalidCastException.
        /// </summary>
        [DoNotToLua]
        public static T[] CastAsArray<T>(object list)
		{
			List<T> tl = new List<T>();
			foreach (var item in list as System.Collections.IEnumerable)
			{
				tl.Add((T)item);
			}
			return tl.ToArray();
		}

        /// <summary>
        /// Same as the element-wise cast above, but for an object[] it goes through Array.Copy,
        /// which unboxes or casts each element into the typed array.
        /// </summary>
        [DoNotToLua]
        public static T[] CastAsArray<T>(object[] list)
        {
            T[] objArr = new T[list.Length];
            Array.Copy(list, objArr, objArr.Length);
            return objArr;
        }

        /// <summary>
        /// Copies through a temporary T[] and then into a new list, so the result does not share
        /// storage with the input.
        /// </summary>
        [DoNotToLua]
        public static List<T> CastAsList<T>(object[] list)
        {
            List<T> l = new List<T>();
            T[] objArr = new T[list.Length];
            Array.Copy(list, objArr, objArr.Length);
            l.AddRange(objArr);
            return l;
        }
        /// <summary>
        /// The result is a T[] returned as IEnumerable&lt;T&gt;, so callers can cast it back to an
        /// array.
        /// </summary>
        [DoNotToLua]
        public static IEnumerable<T> CastAsIEnumerable<T>(object[] list)
        {
            T[] objArr = new T[list.Length];
            Array.Copy(list, objArr, objArr.Length);
            return objArr;
        }

        /// <summary>
        /// Copies any enumerable into a new object[], with items left uncast.
        /// </summary>
        [DoNotToLua]
        public static object[] CastAsObjectArray(object list)
		{
			List<object> tl = new List<object>();
			foreach (var item in list as System.Collections.IEnumerable)
			{
				tl.Add(item);
			}
			return tl.ToArray();
		}

	}
}
