/*
 * Opens the player's bench inventory when used, and destroys this component once its object is
 * disabled.
 */
using UnityEngine;

public class WorkBench : MonoBehaviour, IInteractable
{
	public void Init(PlayerController controller)
	{
		this.controllerRef = controller;
	}

	public bool Interact(ItemBase item)
	{
		controllerRef.OpenInventoryFromBench();
		return false;
	}

	private void OnDisable()
	{
		Destroy(this);
	}

	private PlayerController controllerRef;
}
