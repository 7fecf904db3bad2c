/*
 * Turns a unit's attack request into either a projectile shot aimed along the camera or a melee
 * ray cast, using stats copied from its Army in Initialize. StartAttack arms a one-shot flag and
 * the next Attack call consumes it. For ranged aim, the camera position and forward must be
 * supplied through CombatCameraUpdate beforehand.
 */
using UnityEngine;

public class CombatController : MonoBehaviour {

    Army myArmy;

    int myID;
    int team;
    int damage;
    int fireAmount;

    float range;
    float projSpeed;
    float projSpawnHeight;
    float accuracy;
    float burstRate;

    ProjectileSettings projectile;

    Transform headTransform;

    Vector3 characterForward, camPosition, camForward;

    LayerMask attackLayers;

    bool ranged;
    bool attacking = false;

    public void Initialize(Transform headTransform, Army army, int unitID, LayerMask attLayers)
    {
        myArmy = army;

        this.headTransform = headTransform;

        damage = myArmy.Damage;
        range = myArmy.AttackRange;
        projSpeed = myArmy.ProjectileVelocity;
        team = myArmy.Team;
        myID = unitID;
        attackLayers = attLayers;

        // A non-null Projectile makes the unit ranged, and only then are the burst, accuracy and
        // spawn-height settings read.
        if (myArmy.Projectile != null)
        {
            ranged = true;
            projectile = myArmy.Projectile;
            projSpawnHeight = myArmy.ProjectileSpawnHeight;
            accuracy = myArmy.Accuracy;
            fireAmount = myArmy.BurstCount;
            burstRate = myArmy.BurstDelay;
        }
    }

    public void CombatUpdate(Vector3 forward)
    {
        characterForward = forward;
    }

    public void CombatCameraUpdate(Vector3 camPos, Vector3 camForward)
    {
        camPosition = camPos;
        this.camForward = camForward;
    }

    public void StartAttack()
    {
        attacking = true;
    }

    public void Attack(Vector3 attackDirection)
    {
        if (attacking)
        {
            attacking = false;

            if (ranged)
            {
                Vector3 aimDirection;
                RaycastHit rHit;

                // Aims at whatever the camera ray hits within 100 units on attackLayers, measured
                // from the projectile spawn point so the shot heads toward that hit point. With no
                // hit, the camera forward is used unchanged.
                if (Physics.Raycast(camPosition, camForward, out rHit, 100, attackLayers))
                {
                    aimDirection = Vector3.Normalize((rHit.point) - (transform.position + Vector3.up * projSpawnHeight));
                }
                else
                {
                    aimDirection = camForward;
                }

                projectile.FireProjectileCpu(transform.position + Vector3.up * projSpawnHeight, aimDirection, damage, projSpeed, accuracy, fireAmount, burstRate, myID);
            }
            else
            {
                // Melee casts from one unit above the character's origin along attackDirection,
                // limited to range, then sets the army's PlayerSplash.
                ThreadManager.GpuRayCastGlobal(transform.position + Vector3.up * 1, attackDirection, range, damage, team);

                myArmy.PlayerSplash = true;
            }
        }
    }
}
