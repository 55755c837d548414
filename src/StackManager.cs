/*
 * Runs a three-slot split inventory in which slot 0 takes a stack for a custom-size split, slot 1
 * takes a stack to halve, and slot 2 is the shared output. Each inventory change shows a slot's
 * placeholder text only while that slot is empty. It also restarts a 0.1-second timer, so a burst
 * of updates leads to one Splits run. Splits runs SplitCustom and then SplitHalf. Both move items
 * into slot 2, and they first use emptyOutput to send any overflow, or an output of a different
 * item, into the main inventory.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class StackManager : MonoBehaviour
{
    [SerializeField]
    private InventoryScript inventoryScript;
    [SerializeField]
    private Text splitAmountText;
    [SerializeField]
    private InventoryScript mainInventory;
    [SerializeField]
    private Text customSplitText;
    [SerializeField]
    private Text halfSplitText;
    [SerializeField]
    private Text outputText;

    [SerializeField]
    private int splitAmount = 1;

    private void Start()
    {
        // Links the split inventory to this manager and to the PlayerController found on the main
        // inventory's object.
        inventoryScript.SetupSplitInv(this, mainInventory.GetComponent<PlayerController>());
    }

    public void InventoryUpdated()
    {
        if(inventoryScript.items[0].itemID != -1)
        {
            customSplitText.enabled = false;
        }
        else
        {
            customSplitText.enabled = true;
        }
        if (inventoryScript.items[1].itemID != -1)
        {
            halfSplitText.enabled = false;
        }
        else
        {
            halfSplitText.enabled = true;
        }
        if (inventoryScript.items[2].itemID != -1)
        {
            outputText.enabled = false;
        }
        else
        {
            outputText.enabled = true;
        }

        // Cancelling the pending call before scheduling a new one keeps only one delayed Splits in
        // flight.
        CancelInvoke("Splits");
        Invoke("Splits", 0.1f);
    }

    private void Splits()
    {
        SplitCustom();
        SplitHalf();
    }

    public void IncreaseSplitAmount()
    {
        // The increment stops once splitAmount reaches 63.
        if (splitAmount < 64 - 1) //increased to 64
        {
            splitAmount++;
            splitAmountText.text = splitAmount.ToString();
            SplitCustom();
        }
    }
    public void DecreaseSplitAmount()
    {
        if (splitAmount > 1)
        {
            splitAmount--;
            splitAmountText.text = splitAmount.ToString();
            SplitCustom();
        }
    }

    private void SplitCustom()
    {
        // Stacks of one are never split.
        if (inventoryScript.items[0].itemID != -1 && inventoryScript.itemDatas[0].Amount > 1)
        {
            // The icon in slot 0 is updated alongside itemDatas[0]: both its Amount and the label
            // in its first child.
            ItemData slotData = inventoryScript.slots[0].transform.GetChild(0).GetComponent<ItemData>();

            if (inventoryScript.items[2].itemID != -1)
            {
                if (inventoryScript.items[0].itemID == inventoryScript.items[2].itemID)
                {
                    // Example: with a limit of 64, 60 in the output and a split of 8, the sum is
                    // 68, so 4 go back to the main inventory.
                    if (inventoryScript.itemDatas[2].Amount + splitAmount > inventoryScript.items[2].stackLimit)
                    {
                        int removeAmount = (inventoryScript.itemDatas[2].Amount + splitAmount) - inventoryScript.items[2].stackLimit;
                        emptyOutput(removeAmount);
                    }


                    // Each call moves one unit between input and output toward splitAmount. For
                    // example, a split of 5 with 3 in the output takes one from the input and adds
                    // one to the output.
                    if(splitAmount > inventoryScript.itemDatas[2].Amount)
                    {
                        //take away from input
                        slotData.Amount--;
                        inventoryScript.itemDatas[0].Amount = slotData.Amount;
                        slotData.transform.GetChild(0).GetComponent<Text>().text = slotData.Amount.ToString();

                        //add to output
                        inventoryScript.AddItem(inventoryScript.items[0].itemID, -1, inventoryScript.itemDatas[0].metaData);
                        return;
                    }
                    else if (splitAmount < inventoryScript.itemDatas[2].Amount)
                    {
                        //take away from output
                        slotData.Amount++;
                        inventoryScript.itemDatas[0].Amount = slotData.Amount;
                        slotData.transform.GetChild(0).GetComponent<Text>().text = slotData.Amount.ToString();

                        // From here on slotData refers to the output icon, which loses the unit
                        // the input gained.
                        slotData = inventoryScript.slots[2].transform.GetChild(0).GetComponent<ItemData>();

                        slotData.Amount--;
                        inventoryScript.itemDatas[2].Amount = slotData.Amount;
                        slotData.transform.GetChild(0).GetComponent<Text>().text = slotData.Amount.ToString();

                        //add to input
                        //internally done through the outputslot.
                        return;
                    }
                    // The output already holds splitAmount: nothing more to split.
                    return;
                }
                else
                {
                    // An output holding a different item is sent whole to the main inventory, and
                    // the fresh split below then fills slot 2.
                    emptyOutput(-1);
                }
            }


            // Example: 10 in the input with a split of 3 leaves 7, and 3 go to slot 2. If the
            // input holds exactly splitAmount or fewer, nothing moves.
            int amountLeft = inventoryScript.itemDatas[0].Amount - splitAmount;
            if(amountLeft > 0) //splitamount is green so 1 item cannot run this
            {
                slotData.Amount = inventoryScript.itemDatas[0].Amount - splitAmount;
                inventoryScript.itemDatas[0].Amount = slotData.Amount;
                slotData.transform.GetChild(0).GetComponent<Text>().text = slotData.Amount.ToString();

                inventoryScript.AddMultipleItems(inventoryScript.items[0].itemID, 2, splitAmount);

                outputText.enabled = false;
            }
        }
    }

    /// <summary>
    /// With -1 the whole output stack goes to the main inventory. A removeAmount larger than the
    /// output is reduced to the whole stack, so 9 with 5 in the output moves 5.
    /// </summary>
    private void emptyOutput(int removeAmount) //-1 means dump all

    {
        if (inventoryScript.items[2].itemID != -1)
        {
            if (removeAmount != -1)
            {
                if (removeAmount <= inventoryScript.itemDatas[2].Amount)
                {
                    mainInventory.AddMultipleItems(inventoryScript.items[2].itemID, -1, removeAmount);
                    inventoryScript.RemoveItemStack(inventoryScript.items[2].itemID, removeAmount);
                }
                else
                {
                    mainInventory.AddMultipleItems(inventoryScript.items[2].itemID, -1, inventoryScript.itemDatas[2].Amount);
                    inventoryScript.RemoveItemStack(inventoryScript.items[2].itemID, inventoryScript.itemDatas[2].Amount);
                }
            }
            else
            {
                mainInventory.AddMultipleItems(inventoryScript.items[2].itemID, -1, inventoryScript.itemDatas[2].Amount);
                inventoryScript.RemoveItemStack(inventoryScript.items[2].itemID, inventoryScript.itemDatas[2].Amount);
            }
        }
    }


    private void SplitHalf()
    {
        if (inventoryScript.items[1].itemID != -1 && inventoryScript.itemDatas[1].Amount > 1)
        {
            ItemData slotData = inventoryScript.slots[1].transform.GetChild(0).GetComponent<ItemData>();
            // An odd stack's extra unit goes to the output. For example, 7 leaves 3 in slot 1 and
            // sends 4 to slot 2.
            int remainder = inventoryScript.itemDatas[1].Amount % 2;

            slotData.Amount = inventoryScript.itemDatas[1].Amount / 2;
            if (inventoryScript.items[2].itemID != -1)
            {
                if (inventoryScript.items[1].itemID == inventoryScript.items[2].itemID)
                {
                    // The overflow test counts the half plus the remainder, since that is what
                    // AddMultipleItems will add to slot 2.
                    if (inventoryScript.itemDatas[2].Amount + slotData.Amount + remainder > inventoryScript.items[2].stackLimit)
                    {
                        int removeAmount = (inventoryScript.itemDatas[2].Amount + slotData.Amount + remainder) - inventoryScript.items[2].stackLimit;
                        emptyOutput(removeAmount);
                    }
                    
                }
                else
                {
                    // A different item in the output is sent whole to the main inventory before
                    // the half is added.
                    emptyOutput(-1);
                }
            }

            inventoryScript.itemDatas[1].Amount = slotData.Amount;
            slotData.transform.GetChild(0).GetComponent<Text>().text = slotData.Amount.ToString();

            inventoryScript.AddMultipleItems(inventoryScript.items[1].itemID, 2, slotData.Amount + remainder);

            outputText.enabled = false;
        }
    }
}
