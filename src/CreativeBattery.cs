/*
 * A battery that starts full: after the base setup, stored power is set to capacity.
 */
using UnityEngine;

public class CreativeBattery : BasicBattery
{
    public override void Init(ElectricBase electricBase, PlayerController playerController)
    {
        base.Init(electricBase, playerController);
        powerStored = maxPowerStorage;
    }
}
