/*
 * An empty MonoBehaviour that declares no fields, methods or callbacks.
 */
using UnityEngine;

namespace Assets.Scripts.States.Helper
{
    public class AmbientSpawnerCoroutineHandler : MonoBehaviour
    {

    }
}
