/*
 * Keeps the audio listener above the ground-plane point at the centre of the world camera's view,
 * and moves it back along the view ray as the camera zooms out. Start reads the field-of-view
 * range from CameraControl. LateUpdate moves the listener only when the field of view has changed
 * by more than 0.1 since the last move. The height scales with the prefab's audio max distance.
 */
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class AudioListenerControl : MonoBehaviour
{
    public Camera worldCam;
    public AudioSource audioObjectPrefab;

    private AudioListener audioListener;

    private Plane ground = new Plane(Vector3.up, Vector3.zero);

    float minFOV;
    float maxFOV;
    float distanceFromGround;
    public float distancePadding;
    /// <summary>
    /// Starts far from any real field of view, so the check in the first LateUpdate passes and the
    /// listener gets placed.
    /// </summary>
    float lastFOV = 99999;



    void Start()
    {
        if (audioListener == null)
            audioListener = GetComponent<AudioListener>();
        minFOV = CameraControl.Instance.m_minFOV;
        maxFOV = CameraControl.Instance.m_maxFOV;
    }


    bool CamFOVChangedEnough()
    {
        if( Mathf.Abs(worldCam.fieldOfView - lastFOV) > 0.1f )
        {
            lastFOV = worldCam.fieldOfView;
            return true;
        }
        return false;
    }

    void LateUpdate()
    {
        if(CamFOVChangedEnough())
        {
            Vector2 center = new Vector2(Screen.width/2, Screen.height/2);
            Ray r = worldCam.ScreenPointToRay(center);
            float distance_to_groundPos = 0;
            ground.Raycast(r,out distance_to_groundPos);
            Vector3 groundLocation = r.origin + r.direction*distance_to_groundPos;
            
            // For example, a range of 20 to 60 at a field of view of 40 gives 0.5. With
            // maxDistance 100 and padding 5, the listener sits 55 units back from the ground
            // point.
            float distPercent = Mathf.Clamp((lastFOV-minFOV)/(maxFOV-minFOV),0,1);
            distanceFromGround = distPercent*audioObjectPrefab.maxDistance + distancePadding;

            Vector3 shift = r.direction * -1f;

            transform.position = groundLocation + shift*distanceFromGround;
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(transform.position,1);
    }
}
