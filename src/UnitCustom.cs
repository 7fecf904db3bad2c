// Holder of the custom unit record the menu edits, saves and spawns.
public class UnitCustom
{
    /// <summary>
    /// Marked Serializable so Unity can store it as a field of other objects. The Army and
    /// ProjectileSettings fields hold references to components, not copies of their settings.
    /// </summary>
    [System.Serializable]
    public class CustomStats
    {
        public string CustomUnitName;
        public string CustomCategory;
        public Army ArmyOfficial;
        public int ArmyIndex;
        public string ArmyUnitName;
        public string ArmyUnitCat;
        public int Health;
        public int Damage;
        public float AttackSpeedMult;
        public float AttackRange;
        public float ImpaceForce;
        public int SplashDamage;
        public int SplashRadius;
        public float Accuracy;
        public bool IsRanged;
        public ProjectileSettings Projectile;
    }
}
