using UnityEngine;

// An order target on the map. Once NavGrid has its target list the target registers there, which
// gives it a search slot and its order id (Team); the newest id is LatestTarg, the order that the
// free camera publishes. It takes the team that is selected and the centre of the selection as the
// point the formation comes from.
public class Target : MonoBehaviour
{
    public static int LatestTarg;

    public bool Active = true;
    public int RangeSearchAmount = 100;
    public int FormationLength = 10;
    public bool AvoidEnemies;
    [HideInInspector] public int SearchGrid = -1;
    [HideInInspector] public int Team;
    [HideInInspector] public int TargetsTeam;
    [HideInInspector] public Vector3 LastPosition;

    private bool registered;

    private void Update()
    {
        if (!registered && NavGrid.TargetList != null)
        {
            registered = true;
            TargetsTeam = FlyCam.currentTeamSelect;
            LastPosition = FlyCam.SelectCenter;
            NavGrid.AddTarget(this);
            LatestTarg = Team;
        }
    }
}
