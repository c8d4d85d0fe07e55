using UnityEngine;

namespace Vuforia
{
    // This class handles the Cloud Reco functionality.
    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour { }
}
