/*
 * Opens and closes a mission display by sliding its animated child in or out along a 250-unit
 * vertical offset. When it closes, the object is deactivated only after the slide-out animation
 * reports that it has finished.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class UI_SmallShoutOut : MissionDisplayController 
{
    public float animationTime = 0.3f;
    public GameObject animationParent;
    
    public override void Show( bool show )
    {
        if(show)
        {
            // The object must be active first, because AnimateIn does nothing on an inactive
            // object.
            gameObject.SetActive(true);
            AnimateIn();
        }
        else
        {
            // If the object is already inactive, no animation starts, so the completion callback
            // never runs.
            AnimateOut();
        }

    }

    private void AnimateIn()
    {
        if(gameObject.activeSelf == true)
        {
            EffectsUIController.SlideInFrom(animationParent, animationTime, new Vector3(0f, 250f, 0f));
        }
    }

    private void AnimateOut()
    {
        if(gameObject.activeSelf == true)
        {
            EffectsUIController.SlideOutTo(animationParent, animationTime, new Vector3(0f, 250f, 0f), OnCloseAnimationFinished);
        }
    }
    

    private void OnCloseAnimationFinished(GameObject obj)
    {
        gameObject.SetActive(false);
    }
}
