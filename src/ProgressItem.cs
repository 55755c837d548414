/*
 * Asset holding a title, info text, an image and an event name.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "ProgressItem", menuName = "New Item/ProgressItem")]
public class ProgressItem : ScriptableObject
{
    public string title;
    public string info;
    public Sprite image;
    public string eventName;
}
