// Stand-in for TextMeshPro's TMP_Dropdown: only held in fields by the game, so it has no members of its own.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable { }
}
