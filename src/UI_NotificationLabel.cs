/*
 * Holds references to a label and its background sprite, nothing else.
 */
using UnityEngine;

public class UI_NotificationLabel : MonoBehaviour {
    public UILabel label;
    public UISprite background;
}
