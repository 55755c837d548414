/*
 * Machine asset extension adding water storage capacity and water used per operation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WaterMachine_NAME", menuName = "New Item/New Machine/New WaterMachine")]
public class WaterMachineBase : MachineBase
{
    public float maxWaterStorage;
    public float waterUsedPerOperation;
}
