/*
 * Steps a UISprite through numbered frames at fps by renaming the sprite each LateUpdate, starting
 * from frame 1 on Start; without loop it halts on the last frame, and with loop it wraps from
 * numFrames back to 1. A SpriteScale on the object, if present, is refitted after every frame
 * change.
 */
using UnityEngine;

public class SpriteAnimation : UISprite
{
    public int  numFrames   = 1;
    public bool loop        = false;
    public float  fps       = 5;

    private int    curFrame = 1;         // current frame

    private float   animTick;            // animation tick 

    private SpriteScale spriteScale;

    private void Start()
    {
        spriteScale = gameObject.GetComponent<SpriteScale>();
        ResetAnimation();
    }

    private void LateUpdate()
    {
        UpdateAnimation();
    }

    private void ResetAnimation()
    {
        SetFrame(1);
        animTick = Time.time + (1f/fps);
    }

    private void UpdateAnimation()
    {
        if (numFrames <= 1)
            return;

        if (curFrame < numFrames || loop)
        {
            if (Time.time >= animTick)
            {
                ++curFrame;
                if (loop && curFrame > numFrames)
                    curFrame = 1;
                SetFrame(curFrame);
                animTick = Time.time + (1f/fps);
            }
        }
    }

    private void SetFrame(int frame)
    {
        spriteName = GetSpriteName(frame);
        if (spriteScale != null)
        {
            SpriteScale.FixScale(spriteScale);
        }
    }

    private string GetSpriteName(int frame)
    {
        if (numFrames <= 1)
            return spriteName;
        // Replaces the single last character of the current name with the frame number, so "fire1"
        // at frame 3 becomes "fire3".
        return spriteName.Substring(0, spriteName.Length - 1) + frame;
    }
}
