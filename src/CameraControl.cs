/*
 * Moves and zooms a camera over the ground plane y = 0 from mouse and touch input. One finger
 * drags the view. Two fingers pan, change the orthographic size with their spread, and change the
 * field of view with the angle they make as seen from the camera. Each LateUpdate first eases
 * toward any zoom or look target set by SetZoom, SetFOV or LookAtPosition, then reads input and
 * moves the camera by how far the grab point has shifted from the anchor stored when the gesture
 * began. After release, leftover velocity decays by m_damping, and static flags let other code
 * lock the camera or limit one-finger drag.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;


public class CameraControl : MonoBehaviour
{
    public event Action OnZoomChanged;

    public float m_minSize = 7;
    public float m_maxSize = 27;
    public float m_minFOV = 4;
    public float m_maxFOV = 15;

    /// <summary>
    /// These replace m_maxSize and m_maxFOV once pixelWidth drops below 500, and the original
    /// limits are not restored.
    /// </summary>
    public float m_badMaxSize = 16;
    public float m_badMaxFOV = 10;

    private Plane ground = new Plane(Vector3.up, Vector3.zero);
    /// <summary>
    /// Ground-plane points under up to two fingers, or under the mouse, refreshed each frame.
    /// </summary>
    private Vector3[] touches = new Vector3[2];
    private int touchCount = 0;
    private bool dragging = false;
    public float m_damping = 0.9f;
    private bool moving = true;
    private bool blockUntilRelease = false;

    private float m_zoomSetSpeed = 1f;
    private float m_lookSetSpeed = 2f;
    private float? zoomTarget = null;
    private float? zoomTargetOrtho = null;
    private Vector3? lookTarget = null;

    /// <summary>
    /// Gesture anchor, saved only when the finger count changes; each frame the camera moves and
    /// zooms by the difference between the live values and these.
    /// </summary>
    private float handleScale = 1;
    private float handleAngle = 1;
    private Vector3 handleCenter = Vector3.zero;
    private Vector3 velocity = Vector3.zero;

    private Camera guiCamera;

    private static bool m_allowDrag = true;

    public static bool AllowDrag { get { return m_allowDrag; } set { m_allowDrag = value; } }

	private static bool m_TemporaryLock = false;

	public static bool TemporaryLock { get { return m_TemporaryLock; } set { m_TemporaryLock = value; } }

    public void SetZoom( float factor, float speed = 1f)
    {
        m_zoomSetSpeed = speed;
        // Maps factor linearly onto both ranges, so with the defaults a factor of 0.5 gives FOV 4
        // + 11 * 0.5 = 9.5 and size 7 + 20 * 0.5 = 17.
        zoomTarget = this.m_minFOV + (m_maxFOV - m_minFOV) * factor;
        zoomTargetOrtho = this.m_minSize + (m_maxSize - m_minSize) * factor;
        if (OnZoomChanged != null) OnZoomChanged();
    }

    public void SetFOV ( float f, float speed = 1f )
    {
        m_zoomSetSpeed = speed;
        // Only the perspective target is set here; any pending orthographic target is left as it
        // is.
        zoomTarget = f;
        if (OnZoomChanged != null) OnZoomChanged();
    }

    /// <summary>
    /// Returns the pending target if there is one, so callers see where the zoom is heading rather
    /// than where it is.
    /// </summary>
    public float GetFOV ()
    {
        if (zoomTarget != null)
            return (float) zoomTarget;
        else
            return camera.fov;
    }

    public void LookAtPosition( Vector3 pos, float speed = 2f )
    {
        m_lookSetSpeed = speed;
        // The camera eases to a point offset by (100, 100, -100) from pos, not to pos itself.
        lookTarget = pos + new Vector3(100, 100, -100);
    }

	static CameraControl instance;

	public static CameraControl Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
        camera.transparencySortMode = TransparencySortMode.Orthographic;
    }
	
	void LateUpdate()
    {
    	
		if (m_TemporaryLock)
			return;
		
        // Dividing by timeScale makes camera motion follow real time during slow motion; when
        // paused it is 0, which skips dragging and velocity decay.
        float deltaTime = (Time.timeScale > 0) ? Time.deltaTime / Time.timeScale : 0.0f;

        float zoom = camera.fov;

        // Hack to adjust zoom for smaller screens
        if (camera.pixelWidth < 500)
        {
            m_maxSize = m_badMaxSize;
            m_maxFOV = m_badMaxFOV;
        }

        if (zoomTarget != null)
        {
            // Each frame closes deltaTime * speed of the remaining gap, about 1/60 at 60 fps and
            // speed 1, so the approach slows as it nears the target.
            zoom += (((float)zoomTarget) - camera.fov) * deltaTime * m_zoomSetSpeed;
			if ( Mathf.Approximately( (zoomTarget.Value - zoom), 0 ) )
				zoomTarget = null;
        }

        if (zoomTargetOrtho != null)
        {
            camera.orthographicSize += (((float) zoomTargetOrtho) - camera.orthographicSize) * deltaTime * m_zoomSetSpeed;
			if ( Mathf.Approximately( (zoomTargetOrtho.Value - camera.orthographicSize), 0 ) )
				zoomTargetOrtho = null;
        }

        if (lookTarget != null)
        {
            transform.position += (((Vector3)lookTarget) - transform.position) * deltaTime * m_lookSetSpeed;
			if ( Mathf.Approximately( Vector3.SqrMagnitude( (lookTarget.Value - transform.position) ), 0 ) )
				lookTarget = null;
        }
        
        // Compares this frame's finger count, with a held mouse counting as one, against last
        // frame's stored count; a change means a new gesture whose anchor must be re-saved.
        bool neededReset = (touchCount != ((Input.touchCount == 0 && Input.GetMouseButton(0)) ? 1 : Input.touchCount));
        touchCount = Input.touchCount;
        if (touchCount > 2) touchCount = 2; // Ignore more than 2 fingers
        bool hitButton = false;
        if (Input.touchCount == 0 && Input.GetMouseButton(0))
        {
            touchCount = 1;
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            float rayDistance;
            ground.Raycast(ray, out rayDistance);
            Vector3 pos = ray.origin + ray.direction * rayDistance;
            touches[0] = pos;
        }
        // A press that begins over a GUI collider sets blockUntilRelease, which keeps touchCount
        // at 0 until the mouse button comes up.
        hitButton = IsScreenPosOnGUI(Input.mousePosition);
        if (hitButton)
        {
            touchCount = 0;
            if (Input.GetMouseButtonDown(0))
            {
                blockUntilRelease = true;
            }
        }
        // With AllowDrag off, one finger does nothing; a two-finger gesture turns it back on.
        if (blockUntilRelease || (!m_allowDrag && touchCount == 1))
        {
            //Hack to block drag with one finger
            touchCount = 0;
        }
        // Starting a new gesture cancels any scripted zoom or look so the user takes control at
        // once.
        if (neededReset && touchCount > 0)
        {
            lookTarget = null;
            zoomTarget = null;
            zoomTargetOrtho = null;
        }
        if (Input.GetMouseButtonUp(0))
        {
            blockUntilRelease = false;
        }
        // Cache world position of finger positions
        for (int i = 0; i < Input.touchCount && i < touchCount; i ++)
        {
            Touch touch = Input.touches[i];

            Ray ray = camera.ScreenPointToRay(touch.position);
            float rayDistance;
            ground.Raycast(ray, out rayDistance);
            Vector3 pos = ray.origin + ray.direction * rayDistance;
            touches[i] = pos;
        }

        // These locals shadow the anchor fields and hold this frame's live values; the fields
        // change only on reset.
        Vector3 handleCenter = this.handleCenter;
        float handleScale = this.handleScale;
        float handleAngle = 1;

        switch (touchCount)
        {
            case 0:
                dragging = false;
                break;
            case 1:
                dragging = true;

                handleCenter = touches[0];
                if (neededReset)
                {
                    this.handleCenter = handleCenter;
                    this.handleScale = handleScale;
                    this.handleAngle = handleAngle;
                }
                break;
            case 2:
                dragging = true;
                m_allowDrag = true;

                handleCenter = (touches[0] + touches[1]) * 0.5f;
                
                // Half the angle, in degrees, between the camera-to-finger directions; 360 / (2π)
                // converts from radians.
                handleAngle = 360.0f / (Mathf.PI * 2.0f) * Mathf.Acos( Vector3.Dot( Vector3.Normalize( touches[0] - transform.position), Vector3.Normalize(touches[1] - transform.position) ) ) * 0.5f;
                

                handleScale = Vector3.Distance(touches[0], touches[1]);

                if (neededReset)
                {
                    this.handleCenter = handleCenter;
                    this.handleScale = handleScale;
                    this.handleAngle = handleAngle;
                }
                break;
        }
        if (deltaTime > 0)
        {
            if (dragging)
            {
                // Moving the camera opposite to the grab point's shift puts the grabbed ground
                // point back under the finger, so the anchor can stay fixed for the whole drag.
                transform.position -= (handleCenter - this.handleCenter);
                this.velocity = (handleCenter - this.handleCenter) / deltaTime;


                // Spreading the fingers two units farther apart lowers the orthographic size by
                // one.
                camera.orthographicSize -= (handleScale - this.handleScale) * 0.5f;

                // Wider fingers give a larger angle and so a lower FOV; with one finger both
                // angles are 1 and this adds nothing.
                zoom -= (handleAngle - this.handleAngle) * 2; // pinch to zoom maps to turn
            }
            else
            {
                transform.position -= this.velocity * deltaTime;
            }
        }

        if (Application.isEditor)
        {
			// The scroll wheel zooms only in the editor and cancels scripted targets just as a
			// touch gesture does.
			float zoomAxis = Input.GetAxis("Mouse ScrollWheel");
			if ( !Mathf.Approximately( zoomAxis, 0 ) ) 
			{
				lookTarget = null;
				zoomTarget = null;
				zoomTargetOrtho = null;
			}
			
            camera.orthographicSize -= zoomAxis;
            zoom -= zoomAxis * 0.5f;
        }

        camera.orthographicSize = Mathf.Clamp(camera.orthographicSize, m_minSize, m_maxSize);
        zoom = Mathf.Clamp(zoom, m_minFOV, m_maxFOV);

        // The event fires only on an actual FOV change, so orthographic-only changes do not raise
        // it.
        if (zoom != camera.fov)
        {
            camera.fov = zoom;
            if (OnZoomChanged != null) OnZoomChanged();
        }

        if (m_damping > 0 && deltaTime > 0)
        {
            // With damping 0.9 at 60 fps, velocity loses about 1.5% per frame.
            this.velocity = Vector3.Lerp(this.velocity, Vector3.zero, deltaTime * m_damping);
        }
        else
        {
            this.velocity = Vector3.zero;
        }

        // The frame rate is 60 while velocity exceeds 0.1 units per second and 30 otherwise, and
        // it is set only when that state flips.
        bool isMoving = this.velocity.sqrMagnitude > 0.01f;
        if (moving != isMoving)
        {
            Application.targetFrameRate = isMoving ? 60 : 30;
        }
        moving = isMoving;
    }

    /// <summary>
    /// Caches the last camera named GUICamera, then hits only colliders on the "ngui 2D" layer.
    /// </summary>
    bool IsScreenPosOnGUI( Vector2 pos )
    {
        if (guiCamera == null)
        {
            foreach (Camera c in Camera.allCameras)
            {
                if (c.name == "GUICamera")
                {
                    guiCamera = c;
                }
            }

            if (guiCamera == null)
            {
                Warning.Log("GUICamera not found!");
                return false;
            }
        }

        return Physics.Raycast(guiCamera.ScreenPointToRay(pos), float.MaxValue, 1 << LayerMask.NameToLayer("ngui 2D"));
    }

    void OnDrawGizmos()
    {
        for (int i = 0; i < touchCount; i ++)
        {
            Gizmos.DrawWireSphere(touches[i], 1.0f);
        }
        if (dragging)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere (handleCenter, 1.5f);
        }
    }
}
