/*
 * Concrete Vuforia background-plane behaviour that adds nothing to its abstract base.
 */
using UnityEngine;

namespace Vuforia
{
    public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour
    {
    }
}
