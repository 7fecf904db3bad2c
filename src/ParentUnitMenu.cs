using UnityEngine;
using UnityEngine.UI;

// The controls of one army row in the menu; BattleMenu reads and wires them.
public class ParentUnitMenu : MonoBehaviour
{
    public InputField Space;
    public InputField Rank;
    public InputField Amount;
    public RectTransform ArmyUi;
    public Dropdown Orders;
    public Dropdown Category;
    public Dropdown Unit;
    public Dropdown Team;
}
