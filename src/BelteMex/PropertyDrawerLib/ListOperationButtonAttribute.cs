/*
 * A field-only Unity property attribute that holds, as strings, the names of methods that a drawer
 * looks up, plus optional settings. Only the two method names are fixed by a constructor.
 * FinalMethod, EmptyHeight, InsertGroupType and CheckGroupMethod are given as named arguments
 * where the attribute is used.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    //當與ArrayOperation結合使用時，先執行此attribute繪製，再執行到ArrayOperation (自己定義的attribute的order在之後，其它property可以在之後輸出)
    //當一個target，有兩個ListOperationButtonAttribute時，先輸出在上方的 GetArrayPropertyMethod
    [AttributeUsage(AttributeTargets.Field)]
    public class ListOperationButtonAttribute : PropertyAttribute
    {
        //此method存在於target同層且不是array的變數中，用於回傳target的Parent的SerializedProperty
        public readonly string GetArrayPropertyMethod;

        //此method存在於target同層且不是array的變數中，用於回傳SerializedProperty (只要local不是null即可)
        public readonly string ModifyElementMethod;

        //可添加一輸出，此輸出會在最後一個挿入物件 和 下一個pre之間
        public string FinalMethod;

        public float EmptyHeight = -2f;

        //insert一個物件會根據傳入的type決定要建立的物件
        //此參數若沒有設，insert是array的第一個element中的最後一個element
        public Type InsertGroupType;
        //需手動填寫，並且可回傳true或false，能決定输出按钮與否
        public string CheckGroupMethod;

        public ListOperationButtonAttribute(string getArrayPropertyMethod)
        {
            GetArrayPropertyMethod = getArrayPropertyMethod;
            // With the one-argument constructor the modify method name is the empty string, never
            // null, so string.IsNullOrEmpty is the right test for it.
            ModifyElementMethod = string.Empty;
        }

        public ListOperationButtonAttribute(string getArrayPropertyMethod, string modifyElementMethod)
        {
            GetArrayPropertyMethod = getArrayPropertyMethod;
            ModifyElementMethod = modifyElementMethod;
        }
    }
}
