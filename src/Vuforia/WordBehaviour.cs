/*
 * Gives WordAbstractBehaviour a concrete type that adds no members of its own.
 */
namespace Vuforia
{ 
    public class WordBehaviour : WordAbstractBehaviour
    {
    }
}
