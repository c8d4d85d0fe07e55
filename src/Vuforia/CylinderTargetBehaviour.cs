/*
 * Concrete Vuforia cylinder-target behaviour that adds nothing to its abstract base.
 */
using UnityEngine;

namespace Vuforia
{
    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }
}
