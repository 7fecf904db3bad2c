using UnityEngine;

// Marks a renderer of a character prefab for LOD switching; CharacterRenderer3 strips it from the
// player avatar.
public class LODSwitcher : MonoBehaviour
{
}
