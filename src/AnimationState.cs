// Global on purpose: it must win over UnityEngine's legacy AnimationState wherever `using UnityEngine;` is in scope.
public enum AnimationState
{
    Idle,
    IdleCombat,
    Walk,
    Jog,
    Run,
    StrafeLeft,
    StrafeRight,
    StrafeBack,
    Attack,
    ChargeAttack,
    Block,
    Death,
    Falling,
}
