// Stand-in for TextMesh Pro's TMP_TextUtilities: nothing is drawn, so no link is ever under the pointer.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }
}
