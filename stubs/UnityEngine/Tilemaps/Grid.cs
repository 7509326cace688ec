// Stand-in for UnityEngine.GridLayout and Grid: the cell layout that tilemaps sit on (holds its cell size).
namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
    }

    public class Grid : GridLayout
    {
        public Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);
    }
}
