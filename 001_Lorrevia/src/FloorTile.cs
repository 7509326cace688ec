/*
 * Component with no members; it only marks an object as carrying it.
 */
using UnityEngine;

class FloorTile : MonoBehaviour
{

}
