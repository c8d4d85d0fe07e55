/*
 * Serializable pairing of components and a method name, turned into a typed delegate through
 * AppUtility.MakeDelegate.
 */
using UnityEngine;
using SLua;

namespace BelteMex
{
	[System.Serializable]
	public class DelegateInformation
	{
		public  Component Notify;
		public  Component TargetBehaviour;
		public  string TargetMethod;

		public TDelegate DelegateMethod<TDelegate>() where TDelegate : class
		{
			return AppUtility.MakeDelegate<TDelegate>(TargetBehaviour, TargetMethod);
		}
	}
}
