/*
 * Orients a stairs block in one of four directions and keeps that direction in the per-layer
 * rotatable-block save dictionary, keyed by world position. A new block faces the player along
 * whichever axis the player is farther away on. A loaded block takes its saved direction, and
 * interacting with item 161 steps to another direction. Each change goes through
 * SetFacingDirection, which rotates the block and writes the save entry. Disabling removes the
 * entry unless the application is quitting.
 */
using System.Collections.Generic;
using UnityEngine;

public class Stairs : MonoBehaviour, IInteractable
{
    [SerializeField]
    private FacingDirect facingDirect;

    private bool shutdown;

    public void Init(BlockBase blockBase, PlayerController playerController)
    {
        // Registers the entry with the serialized facing; SetFacingDirection then replaces it with
        // the direction chosen from the player's position.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        InitialFacingDirection(playerController);
    }

    public void InitFromFile(BlockBase blockBase)
    {
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        SetFacingDirection();
    }
    //Initialization of facing direction
    private void InitialFacingDirection(PlayerController playerController)
    {
        Vector3 playerPos = playerController.transform.position;
        float distance = 0.0f;

        if (transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
            distance = playerPos.x - transform.position.x;
        }
        else
        {
            facingDirect = FacingDirect.LEFT;
            distance = transform.position.x - playerPos.x;
        }

        // The vertical axis replaces the horizontal choice only when it is strictly farther. With
        // the stairs at (0,0) and the player at (2,5), the horizontal pass gives RIGHT at distance
        // 2, then UP wins because 5 > 2. With the player at (4,1), the stairs stay RIGHT.
        if (transform.position.y < playerPos.y)
        {
            if ((playerPos.y - transform.position.y) > distance)
            {
                facingDirect = FacingDirect.UP;
                distance = playerPos.y - transform.position.y;
            }
        }
        else
        {
            if ((transform.position.y - playerPos.y) > distance)
            {
                facingDirect = FacingDirect.DOWN;
                distance = transform.position.y - playerPos.y;
            }
        }

        SetFacingDirection();
    }
    //End of initialization of rotation

    //Setting the new facing direction
    private void SetFacingDirection()
    {
        float yRotation = 0;
        float zRotation = 0;
        switch (facingDirect)
        {
            case FacingDirect.LEFT:
                break;
            case FacingDirect.RIGHT:
                yRotation = 180.0F;
                break;
            case FacingDirect.UP:
                zRotation = 180.0F;
                break;
            case FacingDirect.DOWN:
                zRotation = 180.0F;
                yRotation = 180.0F;
                break;
            default:
                break;
        }

        transform.rotation = Quaternion.Euler(0, yRotation, zRotation);
        // The first child is reset to the world identity rotation so it is not flipped along with
        // the stairs.
        transform.GetChild(0).rotation = Quaternion.identity;
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;
    }
    //End of setting the new facing direction

    
    //Destroy related methods

    private void OnDisable()
    {
        if (!shutdown)
        {
            onDeactivate();
        }
    }

    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    private void onDeactivate()
    {
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }
    //End of destroy related methods

    public bool Interact(ItemBase item)
    {
        if(item.itemID == 161)
        {
            // Enum values of 3 or more go to DOWN; smaller values advance to the next enum value.
            if((int)facingDirect >= 3)
            {
                facingDirect = FacingDirect.DOWN;
            }
            else
            {
                facingDirect = facingDirect + 1;
            }
            SetFacingDirection();
            return false;
        }
        return false;
    }
}
