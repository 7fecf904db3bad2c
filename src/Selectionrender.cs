using UnityEngine;

// Owns the buffer the unit selection kernel writes, one int per unit, grown to the number of units.
public class Selectionrender : MonoBehaviour
{
    public static ComputeBuffer IdBuff;

    private int capacity;

    private void Awake()
    {
        Grow(1);
    }

    private void Update()
    {
        if (Army.GlobalTotalAi > capacity)
        {
            Grow(Army.GlobalTotalAi);
        }
    }

    private void Grow(int count)
    {
        if (IdBuff != null)
        {
            IdBuff.Release();
        }
        IdBuff = new ComputeBuffer(count, 4);
        capacity = count;
    }

    private void OnDestroy()
    {
        if (IdBuff != null)
        {
            IdBuff.Release();
            IdBuff = null;
        }
    }
}
