using UnityEngine;

// An order target on the map, placed by the free camera's right-click order. It registers with
// NavGrid, which gives it a search slot and its order id (Team); the newest id is LatestTarg, the
// order the camera publishes. The formation comes from the centre of the selection, for the team
// that is selected.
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

    private void Start()
    {
        TargetsTeam = FlyCam.currentTeamSelect;
        LastPosition = FlyCam.SelectCenter;
        NavGrid.AddTarget(this);
        LatestTarg = Team;
    }
}
