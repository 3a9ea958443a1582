/*
 * Loads the bootstrap scene when no object named _bootLoader exists yet.
 */
using UnityEngine;

public class LoadBootstrap : MonoBehaviour
{
    private void Awake()
    {
        if ( !GameObject.Find ( "_bootLoader" ) )
        {
            Application.LoadLevel("bootstrap");
        }
    }
}
