/*
 * Debug keys for game speed. F9 drops Time.timeScale to its 0.0001 floor, F10 and F11 lower or
 * raise it by 0.1 within 0.0001 to 2, and F12 restores 1.
 */
using UnityEngine;

public class TimeControl : MonoBehaviour {

    void Update()
    {
        bool up = Input.GetKeyDown(KeyCode.F9);
        bool down = Input.GetKeyDown(KeyCode.F10);
        bool left = Input.GetKeyDown(KeyCode.F11);
        bool right = Input.GetKeyDown(KeyCode.F12);

        if (up) { DecreaseTimeScale(1000); }
        if (down) { DecreaseTimeScale(0.1f); }
        if (left) { IncreaseTimeScale(0.1f); }
        if (right) { Time.timeScale = 1f; }
    }

    void DecreaseTimeScale(float step)
    {
        Time.timeScale = Mathf.Max(Time.timeScale - step, 0.0001f);
    }

    void IncreaseTimeScale(float step)
    {
        Time.timeScale = Mathf.Min(Time.timeScale + step, 2f);
    }
}
