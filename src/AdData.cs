/*
 * Shows one item and its amount as a tile in the ads panel. Pressing the tile clears any earlier
 * selection, selects this item together with its parent object in AdsUI, and opens the tooltip on
 * it. Init must run first, because the press handler needs adsUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdData : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public void Init(AdsUI adsUI, ItemAndAmount item)
	{
		this.item = item;
		this.adsUI = adsUI;
		// The item's sprite goes on this object's Image, and its amount goes on the Text of the
		// first child.
		base.GetComponent<Image>().sprite = item.item.itemSprite;
		base.transform.GetChild(0).GetComponent<Text>().text = item.amount.ToString();
	}

	private void DeselectItem()
	{
		this.adsUI.ItemDeselected();
		Tooltip.instance.Deactivate();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Deselecting first means only the newly pressed tile stays selected and its tooltip
		// replaces any open one.
		this.DeselectItem();
		this.adsUI.ItemSelected(this.item, base.transform.parent.gameObject);
		Tooltip.instance.Activate(base.gameObject);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	}

	public ItemAndAmount item;

	private AdsUI adsUI;
}
