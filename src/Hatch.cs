/*
 * Places and restores a two-state hatch block whose facing side and open state are saved in
 * per-layer dictionaries keyed by world position. Init creates new entries and faces the hatch
 * toward the player, and InitFromFile reads the saved values back. Interact either flips the
 * facing or toggles the hatch open or closed. Opening disables the collider and passes the light
 * controller a fully transparent block description, and closing restores both. SetFacingDirection
 * applies the sprite and rotation and writes the facing back to the save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Hatch : MonoBehaviour, IInteractable
{
    private DecorativeBase decoBase;
    private bool shutdown;
    [SerializeField]
    private SpriteRenderer spriteRend;

    //Setup bools
    private bool hatchOpen;
    //End of setup bools
    private FacingDirect facingDirect;
    /// <summary>
    /// Created for each instance with transparency 1.0 and given to the light controller in place
    /// of decoBase while the hatch is open.
    /// </summary>
    private BlockBase trasparent;
    
    private PolygonCollider2D hatchCollider;

    public void Init(DecorativeBase baseDeco, PlayerController playerController)
    {
        spriteRend = GetComponent<SpriteRenderer>();

        hatchCollider = GetComponent<PolygonCollider2D>();
        hatchCollider.offset = new Vector2(0, -0.41f);

        decoBase = baseDeco;
        trasparent = ScriptableObject.CreateInstance<BlockBase>();
        trasparent.transparency = 1.0f;

        // The layer minus BACK_BLOCK selects the per-layer dictionary. The facing stored here is
        // still the field default, and SetFacingDirection (reached through InitialFacingDirection)
        // overwrites it with the chosen side.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        // A new hatch is saved closed, because hatchOpen has not been set yet.
        GameManager.instance.savedList.savableBlocks.toggleBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, hatchOpen);

        InitialFacingDirection(playerController);

        LightController.instance.AddBlock(gameObject, baseDeco, false, gameObject.layer);
    }

    public void InitFromFile(DecorativeBase baseDeco)
    {
        spriteRend = GetComponent<SpriteRenderer>();

        hatchCollider = GetComponent<PolygonCollider2D>();
        hatchCollider.offset = new Vector2(0, -0.41f);

        decoBase = baseDeco;
        trasparent = ScriptableObject.CreateInstance<BlockBase>();
        trasparent.transparency = 1.0f;

        
        // The facing is read without a key check, so this path expects a saved entry at this
        // position; the open state is checked separately below.
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        if (GameManager.instance.LoadGame().savableBlocks.toggleBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(transform.position))
        {
            hatchOpen = GameManager.instance.LoadGame().savableBlocks.toggleBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
            if (hatchOpen)
            {
                hatchCollider.enabled = false;
                LightController.instance.AddBlock(gameObject, trasparent, false, gameObject.layer);
            }
            else
            {
                hatchCollider.enabled = true;
                LightController.instance.AddBlock(gameObject, decoBase, false, gameObject.layer);
            }
        }
        else
        {
            // With no saved open state, hatchOpen stays false and the hatch is lit as the closed
            // decorative block.
            LightController.instance.AddBlock(gameObject, baseDeco, false, gameObject.layer);
        }

        SetFacingDirection();
    }

    //Initialization of facing direction
    private void InitialFacingDirection(PlayerController playerController)
    {
        Vector3 playerPos = playerController.transform.position;

        // A hatch to the left of the player faces RIGHT; equal x positions fall to LEFT.
        if (transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
        }
        else
        {
            facingDirect = FacingDirect.LEFT;
        }
        SetFacingDirection();
    }
    //End of initialization of rotation

    public bool Interact(ItemBase item)
    {
        // Item 161 only flips the facing side and leaves the open state, collider and saved toggle
        // untouched.
        if (item.itemID == 161)
        {
            if (facingDirect == FacingDirect.LEFT)
            {
                facingDirect = FacingDirect.RIGHT;
            }
            else
            {
                facingDirect = FacingDirect.LEFT;
            }
            SetFacingDirection();
            return false;
        }

        // Any other item toggles the hatch; the collider and the light entry switch together so
        // lighting matches what blocks movement.
        hatchOpen = !hatchOpen;

        if (hatchOpen)
        {
            hatchCollider.enabled = false;
            LightController.instance.AddBlock(this.gameObject, trasparent, false, gameObject.layer);
        }
        else
        {
            hatchCollider.enabled = true;
            LightController.instance.AddBlock(this.gameObject, decoBase, false, gameObject.layer);
        }

        GameManager.instance.savedList.savableBlocks.toggleBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = hatchOpen;
        SetFacingDirection();
        return false;
    }

    //Setting the visuals
    private void SetFacingDirection()
    {
        float yRotation = 0;
        switch (facingDirect)
        {
            case FacingDirect.LEFT:
                // LEFT is drawn by rotating 180 degrees about y; RIGHT uses the unrotated sprite.
                yRotation = 180.0F;
                break;
            case FacingDirect.RIGHT:
            default:
                break;
        }

        if (hatchOpen)
        {
            // sprites[1] is the open image and sprites[0] the closed one, chosen from hatchOpen.
            spriteRend.sprite = decoBase.sprites[1];
        }
        else
        {
            spriteRend.sprite = decoBase.sprites[0];
        }
        transform.rotation = Quaternion.Euler(0, yRotation, 0);
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;
    }
    //End of setting the visuals

    //Destroy-related methods
    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    /// <summary>
    /// Removes both save entries when the hatch is disabled, except during application quit, where
    /// the shutdown flag keeps the saved state.
    /// </summary>
    private void OnDisable()
    {
        if (!shutdown)
        {
            GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
            GameManager.instance.savedList.savableBlocks.toggleBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        }
    }
    //End of destroy-related methods
}
