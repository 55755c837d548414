/*
 * Asset holding a single editable list of strings for item tracking.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemTracker", menuName = "New Item/ItemTracker")]
public class ItemIdTrackerBase : ScriptableObject
{
    public List<string> itemTrackerList = new List<string>();
}
