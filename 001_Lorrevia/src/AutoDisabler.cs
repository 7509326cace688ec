using UnityEngine;

#region using Lorrevia

using System.Collections.Generic;
using Lorrevia.Network;
using Lorrevia.Utils;

#endregion

/// <summary>
/// Automatically enables and disables registered behaviours that implement the IAutoDisable interface
/// </summary>
public class AutoDisabler : MonoBehaviour
{
    #region Fields and Properties

    /// <summary>
    /// The object around which behaviours are enabled
    /// </summary>
    public Transform RefTransform;

    /// <summary>
    /// Real time is used so the check rate is not affected by time scale.
    /// </summary>
    private float lastUpdate;
    private Int2 lastMinHash;
    private Int2 lastMaxHash;

    /// <summary>
    /// The distance between centers of each cell in the grid
    /// </summary>
    public int GridSize = 10;

    /// <summary>
    /// The distance away from the reference object until the behaviours should be enabled
    /// </summary>
    public float EnableRadius = 50f;

    /// <summary>
    /// Lists of each behavior at each cell in the grid
    /// </summary>
    private Dictionary<Int2, List<IAutoDisable>> hashList = new Dictionary<Int2, List<IAutoDisable>>(25);
    private List<Int2> activeHashes = new List<Int2>();

    /// <summary>
    /// How many times to update the cells to check behaviors
    /// </summary>
    public float UpdateRate = 60f;

    /// <summary>
    /// How many activations/deactivations to do per frame
    /// </summary>
    public int MaxActivationsPerFrame = 100;

    /// <summary>
    /// A queue of behaviors to activate/deactivate
    /// </summary>
    private List<QueueItem> pendingUpdates = new List<QueueItem>(100);

    private struct QueueItem
    {
        public IAutoDisable Item;
        public bool Enable;
        public QueueItem(IAutoDisable item, bool enable)
        {
            Item = item;
            Enable = enable;
        }
    }
    #endregion

    #region Unity Methods

    void Start()
    {
        // Min greater than max marks an empty region, so the first Update treats every cell as new
        // and nothing starts disabled.
        lastMinHash = Int2.One;
        lastMaxHash = Int2.Zero;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds a behaviour to the list at a certain position and initialize its enabled value
    /// </summary>
    public void AddItem(Vector3 position, IAutoDisable behaviour)
    {
        // Items are bucketed on X and Z only; height is ignored.
        Int2 hash = GetHash(position);
        this.GetList(hash).Add(behaviour);

        //don't wait for update
        if (GameMath.InsideBounds(lastMinHash, lastMaxHash, hash))
        {
            behaviour.SetEnabled(true);
        }
        else
        {
            behaviour.SetEnabled(false);
        }
    }

    /// <summary>
    /// Removes a behaviour from the list and from the pending enqueue.
    /// </summary>
    public void RemoveItem(Vector3 position, IAutoDisable behavior)
    {
        Int2 hash = GetHash(position);

        var list = this.GetList(hash);
        list.Remove(behavior);

        // Empty cells are dropped so the dictionary does not grow with every visited cell.
        if (list.Count == 0)
        {
            hashList.Remove(hash);
        }

        // Removes any queued change so a removed item is not toggled later.
        Dequeue(behavior);
    }

    /// <summary>
    /// The previous position must be the one used when the item was added, otherwise it is removed
    /// from the wrong cell.
    /// </summary>
    public void MoveItem(Vector3 prevPosition, Vector3 newPosition, IAutoDisable behavior)
    {
        var hash = GetHash(prevPosition);
        this.RemoveItem(prevPosition, behavior);
        this.AddItem(newPosition,  behavior);
    }
    #endregion

    #region Utility Methods

    /// <summary>
    /// Creates the behaviour list if it doesn't already exist
    /// </summary>
    private List<IAutoDisable> GetList(Int2 hash)
    {
        List<IAutoDisable> list;
        if (!hashList.TryGetValue(hash, out list))
        {
            list = new List<IAutoDisable>(8);
            hashList.Add(hash, list);
        }
        return list;
    }

    /// <summary>
    /// Returns an identifier of the position only
    /// </summary>
    private Int2 GetHash(Vector3 position)
    {
        var gridPosition = position;

        // FloorToInt keeps negatives in the right cell: with GridSize 10, x = -3 goes to cell -1,
        // not 0.
        var result = new Int2(
            Mathf.FloorToInt(gridPosition.x / GridSize),
            Mathf.FloorToInt(gridPosition.z / GridSize));

        return result;
    }

    public Vector2 LastMinPosition
    {
        get
        {
            // Cell indices are converted back to world units; the max corner adds one cell so the
            // whole last cell is covered.
            return (Vector2)(lastMinHash * GridSize);
        }
    }

    public Vector2 LastMaxPosition
    {
        get
        {
            return (Vector2)((lastMaxHash + Int2.One) * GridSize);
        }
    }

    #endregion


    /// <summary>
    /// The position with cell hash, and enables/disables items
    /// </summary>
    public void Update()
    {
        var realtimeNow = Time.realtimeSinceStartup;
        // With UpdateRate 60 the region is checked at most every 1/60 s of real time.
        if (realtimeNow - lastUpdate >= 1f / (this.UpdateRate))
        {
            lastUpdate = realtimeNow;
            var worldPos = RefTransform.position;

            // The active region is the square of cells touched by the reference point plus or
            // minus EnableRadius on X and Z.
            var minHash = this.GetHash(worldPos + new Vector3(-EnableRadius, 0f, -EnableRadius));
            var maxHash = this.GetHash(worldPos + new Vector3(EnableRadius, 0f, EnableRadius));

            if (minHash != lastMinHash || maxHash != lastMaxHash)
            {
                // Cells leaving the region are disabled immediately and removed from the queue, so
                // a pending enable cannot switch them back on.
                for (int x = lastMinHash.x; x <= lastMaxHash.x; x++)
                {
                    for (int y = lastMinHash.y; y <= lastMaxHash.y; y++)
                    {
                        var hash = new Int2(x, y);
                        if (!GameMath.InsideBounds(minHash, maxHash, hash))
                        {
                            //enabled value changed and no longer enabled
                            List<IAutoDisable> list;
                            if (hashList.TryGetValue(hash, out list))
                            {
                                foreach (var elem in list)
                        {
                            elem.SetEnabled(false);

                                    //remove from queue if listed there
                                    Dequeue(elem);
                                }
                            }
                        }
                    }
                }

                // Cells entering the region are queued instead of enabled at once to spread the
                // cost across frames.
                for (int x = minHash.x; x <= maxHash.x; x++)
                {
                    for (int y = minHash.y; y <= maxHash.y; y++)
                    {
                        var hash = new Int2(x, y);
                        //newly added region
                        if (!GameMath.InsideBounds(lastMinHash, lastMaxHash, hash))
                        {
                            List<IAutoDisable> list;
                            if (hashList.TryGetValue(hash, out list))
                            {
                                foreach (var elem in list)
                                {
                                    Enqueue(elem, enable: true);
                                }
                            }

                        }
                    }
                }

                // Stored only after both passes, because both compare against the previous region.
                lastMinHash = minHash;
                lastMaxHash = maxHash;
            }
        }

        //dequeue
        var updateItr = System.Math.Min(MaxActivationsPerFrame, pendingUpdates.Count);
        for (var i = 0; i < updateItr; i++)
        {
            var item = pendingUpdates[i];
            if (item.Item == null) continue;
            item.Item.SetEnabled(item.Enable);
        }

        // Processed entries are removed in one call after the loop so indices stay valid during
        // it.
        pendingUpdates.RemoveRange(0, updateItr);
    }

    /// <summary>
    /// Removes a behavior from the queue if it's on it
    /// </summary>
    /// <param name="mb"></param>
    private void Dequeue(IAutoDisable mb)
    {
        var itr = pendingUpdates.Count;
        for (int i = 0; i < itr; i++)
        {
            if (pendingUpdates[i].Item == mb)
            {
                pendingUpdates.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Adds this behavior to the queue if it's not already added. if it was already added it overrides
    /// the enable value
    /// </summary>
    /// <param name="mb"></param>
    /// <param name="enable"></param>
    private void Enqueue(IAutoDisable mb, bool enable)
    {
        var itr = pendingUpdates.Count;
        for (int i = 0; i < itr; i++)
        {
            var item = pendingUpdates[i];
            if (item.Item == mb)
            {
                // QueueItem is a struct, so the changed copy must be written back to the list.
                item.Enable = enable;
                pendingUpdates[i] = item;
                return;
            }
        }

        pendingUpdates.Add(new QueueItem(mb, enable));
    }

    public interface IAutoDisable
    {
        void SetEnabled(bool value);
    }
}
