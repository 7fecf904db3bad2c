/*
 * A plain C# class hierarchy, not components: HandState declares an abstract Update that each of
 * six subclasses overrides, plus a shared non-virtual Initialize that takes AnimationDetails.
 */
using UnityEngine;

public abstract class HandState
{
    public abstract void Update();

    public void Initialize(AnimationDetails anims)
    {

    }
}

public class UnarmedState : HandState
{
    public override void Update()
    {

    }
}

public class MeleeCombatState : HandState
{
    public override void Update()
    {

    }
}

public class ChargeRangedCombatState : HandState
{
    public override void Update()
    {

    }
}

public class InstantRangedCombatState : HandState
{
    public override void Update()
    {

    }
}

public class UseItemCombatState : HandState
{
    public override void Update()
    {

    }
}

public class ConsumableState : HandState
{
    public override void Update()
    {

    }
}
