/*
 * Serializable record of a timer for a numbered vat: its creation and finish times and two
 * slot-named integers. TimerStartsHolder keeps these records in a list that is serialized as one
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimerStarts
{
    [SerializeField]
    public int VatNum;
    [SerializeField]
    public DateTime DateTimeCreated;
    [SerializeField]
    public DateTime DateTimeFinished;
    [SerializeField]
    public int Slot1Inv;
    [SerializeField]
    public int Slot2Inv;
    [SerializeField]
    public TimerStarts(int vatNum, DateTime dateTimeCreated, DateTime dateTimeFinished, int slot1Inv, int slot2Inv)
    {
        this.VatNum = vatNum;
        this.DateTimeCreated = dateTimeCreated;
        this.DateTimeFinished = dateTimeFinished;
        this.Slot1Inv = slot1Inv;
        this.Slot2Inv = slot2Inv;
    }
}

[Serializable]
public class TimerStartsHolder
{
    public List<TimerStarts> TimerStartsList = new List<TimerStarts>();
}
