/*
 * Turns the Outline on a recipe slot on and off. Awake takes the Outline from the same object,
 * replacing the serialized reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RecipeSlot : MonoBehaviour
{
    public int slotNum;

    [SerializeField]
    private Outline outline;

    private void Awake()
    {
        outline = gameObject.GetComponent<Outline>();
    }

    public void OutlineOff()
    {
        outline.enabled = false;
    }

    public void OutlineOn()
    {
        outline.enabled = true;
    }
}
