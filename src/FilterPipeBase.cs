/*
 * Extends the item transfer asset with a per-filter slot count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FilterPipe_Name", menuName = "New Item/New Machine/New FilterPipe")]
public class FilterPipeBase : ItemTransferBase
{
    public int slotsPerFilter;
}
