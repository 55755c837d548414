/*
 * Plain value types pair a liquid strength with the position of its source and attach that pair to
 * a zone position, and a class holds such zones in a linked list.
 */
using System.Collections.Generic;
using UnityEngine;
public struct LiquidData
{
    public int liquidStrength;
    public Vector2 sourcePos;

    public LiquidData(int liquidStrength, Vector2 sourcePos)
    {
        this.liquidStrength = liquidStrength;
        this.sourcePos = sourcePos;
    }
}

public struct LiquidZone
{
    public Vector2 pos;
    public LiquidData liquidData;

    public LiquidZone(LiquidData liquidData, Vector2 pos)
    {
        this.liquidData = liquidData;
        this.pos = pos;
    }
}

public class LiquidZonesQueue
{
    public LinkedList<LiquidZone> liquidZones = new LinkedList<LiquidZone> ();
}
