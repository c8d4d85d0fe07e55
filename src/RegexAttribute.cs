using UnityEngine;

/// <summary>
/// Add this attribute to a string field if you want Unity to check it against a pattern when the value changes.
/// </summary>
/// <remarks>If you want this to work in the Editor, you also need to implement <code>PropertyDrawer</code> with exactly one <code>RegexAttribute</code>.</remarks>
public class RegexAttribute : PropertyAttribute
{
    /// <summary>
    /// Defines the format for the string.
    /// </summary>
    /// 
	/// <remarks>The Regex expression used to evaluate the that
    ///   will be applied to the decorated string property.</remarks>
    public readonly string pattern;

    /// <summary>
    /// Defines a help-message that can be displayed in the Editor to teach the user what the format should be.
    /// </summary>
    public readonly string helpMessage;

    /// <summary>
    /// Initializes the class
    /// </summary>
    /// <param name="pattern">Defines the format for the string</param>
    /// <param name="helpMessage">Defines a help-message that can be displayed in the Editor to teach the user what the format should be</param>    
    /// <remarks>If you want to use ^ or $ in <code>pattern</code> then you want to use <code>\A</code> instead of <code>^</code> (unless you use Singleline) and <code>\z</code> or <code>\Z</code> instead of <code>$</code> (without Singleline).</remarks>
    /// <see cref="System.Text.RegularExpressions.Regex.Match(string)"/>
    public RegexAttribute(string pattern, string helpMessage)
    {
        this.pattern = pattern;
        this.helpMessage = helpMessage;
    }
}
